// Stands in for the Unity engine: the frame loop and the script lifecycle, driven by the host (the start and the tests).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// Called when a scene finishes loading, with its name, so the host can build it.
		public static Action<string> scene_loader;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Component> tickers = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> destroy_queue = new List<KeyValuePair<Object, float>>();
		internal static List<AsyncOperation> operations = new List<AsyncOperation>();
		internal static List<string> scenes = new List<string>();
		internal static string loading_scene;
		internal static int building;
		static Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

		// Runs one frame: Start for new scripts, Update, coroutines, animation and sound, LateUpdate, end-of-frame destruction.
		public static void Frame()
		{
			// Only Start, Update and LateUpdate are sent by this loop, whereas Unity also calls
			// FixedUpdate and OnGUI during its frame.
			Time.Advance();
			foreach(AsyncOperation op in operations.ToArray()) {
				operations.Remove(op);
				op.Complete();
			}
			MonoBehaviour[] list = behaviours.ToArray();
			foreach(MonoBehaviour m in list) {
				if(!m.started && Runs(m)) {
					m.started = true;
					m.Send("Start");
				}
			}
			foreach(MonoBehaviour m in list) if(m.started && Runs(m)) m.Send("Update");
			StepCoroutines(false);
			foreach(Component c in tickers.ToArray()) {
				if(!c.destroyed && c.game_object.activeInHierarchy) ((ITick)c).Tick(Time.deltaTime);
			}
			foreach(MonoBehaviour m in list) if(m.started && Runs(m)) m.Send("LateUpdate");
			StepCoroutines(true);
			foreach(var pair in destroy_queue.ToArray()) {
				if(pair.Value <= Time.time + 1E-04f) {
					destroy_queue.Remove(pair);
					DestroyNow(pair.Key);
				}
			}
			Input.EndFrame();
		}

		public static void Run(int frames)
		{
			for(int i = 0; i < frames && !Application.quit_requested; i++) Frame();
		}

		public static void Quit()
		{
			foreach(MonoBehaviour m in behaviours.ToArray()) if(m.awoken && !m.destroyed) m.Send("OnApplicationQuit");
		}

		public static void Pause(bool pause)
		{
			foreach(MonoBehaviour m in behaviours.ToArray()) if(m.awoken && !m.destroyed) m.Send("OnApplicationPause", pause);
		}

		// Destroys every object and starts the clock again (for tests).
		public static void Reset()
		{
			foreach(GameObject go in objects.ToArray()) if(go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			tickers.Clear();
			coroutines.Clear();
			destroy_queue.Clear();
			operations.Clear();
			scenes.Clear();
			loading_scene = null;
			Time.Reset();
			Input.Reset();
			Application.quit_requested = false;
		}

		static bool Runs(MonoBehaviour m) { return !m.destroyed && m.awoken && m.enabled_flag && m.game_object.activeInHierarchy; }

		static void StepCoroutines(bool end_of_frame)
		{
			foreach(Coroutine c in coroutines.ToArray()) {
				if(c.done || c.owner.destroyed) {
					coroutines.Remove(c);
				} else if(c.Ready(end_of_frame)) {
					c.Step();
				}
			}
		}

		internal static MethodInfo Message(Type type, string name, int arg_count)
		{
			var key = (type, name, arg_count);
			MethodInfo found;
			if(messages.TryGetValue(key, out found)) return found;
			for(Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(m.Name == name && m.GetParameters().Length == arg_count) { found = m; break; }
				}
			}
			messages[key] = found;
			return found;
		}

		internal static void Register(Component c)
		{
			if(c is MonoBehaviour m) behaviours.Add(m);
			if(c is ITick) tickers.Add(c);
		}

		// Awake once, then OnEnable if enabled, while the object is active.
		internal static void Wake(MonoBehaviour m)
		{
			if(!m.game_object.activeInHierarchy) return;
			if(!m.awoken) {
				m.awoken = true;
				m.Send("Awake");
			}
			if(!m.destroyed && !m.live && m.enabled_flag && m.game_object.activeInHierarchy) {
				m.live = true;
				m.Send("OnEnable");
			}
		}

		internal static void Disable(MonoBehaviour m)
		{
			if(!m.live) return;
			m.live = false;
			m.Send("OnDisable");
		}

		// The object has become active in the hierarchy.
		internal static void Activate(GameObject go)
		{
			foreach(Component c in go.components.ToArray()) if(c is MonoBehaviour m && !m.destroyed) Wake(m);
			foreach(Transform child in go.transform.children.ToArray()) if(child.gameObject.active_self) Activate(child.gameObject);
		}

		// The object is no longer active in the hierarchy: OnDisable, and its coroutines stop.
		internal static void Deactivate(GameObject go)
		{
			foreach(Component c in go.components.ToArray()) {
				if(c is MonoBehaviour m) {
					Disable(m);
					m.StopAllCoroutines();
				}
			}
			foreach(Transform child in go.transform.children.ToArray()) if(child.gameObject.active_self) Deactivate(child.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if((object)obj == null || obj.destroyed) return;
			if(obj is GameObject go) {
				go.transform.Attach(null);
				DestroyTree(go);
			} else if(obj is Component c) {
				DestroyComponent(c);
				c.game_object.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach(Component c in go.components.ToArray()) DestroyComponent(c);
			foreach(Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if(c is MonoBehaviour m) {
				Disable(m);
				m.StopAllCoroutines();
				if(m.awoken) m.Send("OnDestroy");
				behaviours.Remove(m);
			}
			tickers.Remove(c);
			c.destroyed = true;
		}

		// New root objects belong to the scene being loaded, else to the active (first loaded) one.
		internal static string CreationScene()
		{
			return loading_scene ?? (scenes.Count > 0 ? scenes[0] : "");
		}

		internal static AsyncOperation LoadScene(string name, bool additive)
		{
			var op = new AsyncOperation();
			op.work = () => {
				if(!additive) {
					foreach(GameObject go in objects.ToArray()) {
						if(go.transform.parent == null && !go.dont_destroy) DestroyNow(go);
					}
					scenes.Clear();
				}
				scenes.Add(name);
				loading_scene = name;
				try {
					scene_loader?.Invoke(name);
				} finally {
					loading_scene = null;
				}
			};
			operations.Add(op);
			return op;
		}

		internal static AsyncOperation UnloadScene(string name)
		{
			if(!scenes.Contains(name)) {
				Debug.LogError("Scene to unload is invalid: " + name);
				return null;
			}
			var op = new AsyncOperation();
			op.work = () => {
				scenes.Remove(name);
				foreach(GameObject go in objects.ToArray()) {
					if(go.transform.parent == null && go.scene_name == name) DestroyNow(go);
				}
			};
			operations.Add(op);
			return op;
		}
	}
}
