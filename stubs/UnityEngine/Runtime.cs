// Stands in for the Unity engine: Time, Debug, Application, Screen, Input, Resources, layers and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Time
	{
		internal const float step = 1f / 60f;
		static double elapsed;

		public static float timeScale = 1f;
		public static float deltaTime { get { return step * timeScale; } }
		public static float time { get { return (float)elapsed; } }
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			elapsed += deltaTime;
		}

		internal static void Reset()
		{
			elapsed = 0;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		static string persistent_data_path = Directory.GetCurrentDirectory();

		internal static bool quit_requested;

		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; } }
		// Reports the device online: the only services reached are the stand-ins here.
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		// The folder of the save data; the host sets it.
		public static string persistentDataPath { get { return persistent_data_path; } set { persistent_data_path = value; } }
		// The game's own folder, beside the save data.
		public static string dataPath { get { return Path.Combine(persistent_data_path, "Assets"); } }

		// The stand-in has no browser: the address is logged.
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		// Sends OnApplicationQuit; the host stops running frames.
		public static void Quit()
		{
			if(quit_requested) return;
			quit_requested = true;
			Engine.Quit();
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 750;
		public static int height { get; } = 1334;
	}

	public enum KeyCode { Escape = 27, JoystickButton1 = 331 }

	// The host sets the mouse; a press or release shows as Down/Up through the next frame. No key is ever pressed.
	public static class Input
	{
		static bool mouse_held, mouse_down, mouse_up;

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButtonDown(int button) { return button == 0 && mouse_down; }
		public static bool GetMouseButton(int button) { return button == 0 && mouse_held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouse_up; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }

		public static void SetMouse(Vector3 screen_position, bool pressed)
		{
			mousePosition = screen_position;
			if(pressed && !mouse_held) mouse_down = true;
			if(!pressed && mouse_held) mouse_up = true;
			mouse_held = pressed;
		}

		internal static void EndFrame()
		{
			mouse_down = mouse_up = false;
		}

		internal static void Reset()
		{
			EndFrame();
			mouse_held = false;
			mousePosition = Vector3.zero;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
	}

	// Unity's built-in layers, then the project's own from 8 in the order first asked.
	public struct LayerMask
	{
		static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string name)
		{
			int layer = names.IndexOf(name);
			if(layer >= 0) return layer;
			names.Add(name);
			return names.Count - 1;
		}

		int mask;
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { mask = mask }; }
	}

	// Sorting layers by name; "Default" is 0, the others get ids in the order first asked.
	public static class SortingLayer
	{
		static List<string> names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			int id = names.IndexOf(name);
			if(id >= 0) return id;
			names.Add(name);
			return names.Count - 1;
		}
	}

	// The stand-in holds no assets. Art comes back as a blank placeholder named after its path's last part (one per path);
	// a prefab is engine content and comes back null, as Unity does for a missing asset.
	public static class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// Untyped: Unity returns what lies at the path; the game keeps prefabs under Prefab/, animations under Animations/.
		public static Object Load(string path)
		{
			Type type = !path.StartsWith("Animations/") ? typeof(GameObject) : path.EndsWith("Controller") ? typeof(RuntimeAnimatorController) : typeof(AnimationClip);
			return Load(path, type);
		}

		static Object Load(string path, Type type)
		{
			if(type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type)) {
				Debug.LogWarning("Resources.Load: no asset at '" + path + "'");
				return null;
			}
			string key = type.FullName + ":" + path;
			Object found;
			if(!cache.TryGetValue(key, out found)) {
				found = (Object)Activator.CreateInstance(type, true);
				found.name = Path.GetFileName(path);
				cache[key] = found;
			}
			return found;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type type) { m_Type0 = type; }
	}
}
