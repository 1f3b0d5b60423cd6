// Stands in for the Unity engine: rendering, animation, audio, camera and 2D physics components. They keep the state the code sets and reads, and draw or play nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Components the frame loop advances (animation time, sound time).
	internal interface ITick { void Tick(float dt); }

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public enum TextureFormat { RGB24 = 3 }
	public enum FilterMode { Point, Bilinear }

	public class Texture2D : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
		Color[] pixels;

		/// <summary>
		/// Width, height, format and mip_chain are all ignored in this stub, whereas Unity's
		/// Texture2D keeps its width and height.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mip_chain) { }

		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// Does nothing here, whereas in Unity Apply uploads the pixels set so far to the graphics
		/// card.
		/// </summary>
		public void Apply() { }
	}

	public class Sprite : Object
	{
		// A placeholder is 100 pixels square at 100 pixels a unit, pivot in the middle.
		public Rect rect = new Rect(0f, 0f, 100f, 100f);
		Vector2 pivot = new Vector2(50f, 50f);
		float pixels_per_unit = 100f;

		public Bounds bounds { get { return new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixels_per_unit, (rect.height * 0.5f - pivot.y) / pixels_per_unit, 0f), new Vector3(rect.width / pixels_per_unit, rect.height / pixels_per_unit, 0f)); } }

		// The pivot is given as a fraction of the rect, as in Unity.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixels_per_unit)
		{
			return new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixels_per_unit = pixels_per_unit, name = texture.name };
		}
	}

	public class Material : Object { }

	public enum SpriteMaskInteraction { None, VisibleInsideMask }
	public enum SpriteDrawMode { Simple, Sliced }

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public int sortingLayerID;
		public Material sharedMaterial;

		/// <summary>
		/// Write-only in this stub, whereas Unity's sortingLayerName can also be read.
		/// </summary>
		public string sortingLayerName { set { sortingLayerID = SortingLayer.NameToID(value); } }

		// The world box of what is drawn, from its local box.
		public Bounds bounds
		{
			get {
				Bounds local = LocalBounds();
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1f;
				for(int i = 0; i < 4; i++) {
					Vector3 p = transform.TransformPoint(local.center + Vector3.Scale(local.size * 0.5f, new Vector3(i % 2 == 0 ? -1f : 1f, i < 2 ? -1f : 1f, 0f)));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
	}

	public class SpriteMask : Renderer
	{
		public Sprite sprite;
		public int frontSortingLayerID, backSortingLayerID, frontSortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public bool flipX, flipY;
		public SpriteDrawMode drawMode;
		public SpriteMaskInteraction maskInteraction;
		// The size drawn by a sliced sprite; a simple one takes its sprite's size.
		public Vector2 size = new Vector2(1f, 1f);
		Sprite current_sprite;

		public Sprite sprite
		{
			get { return current_sprite; }
			set {
				current_sprite = value;
				if(drawMode == SpriteDrawMode.Simple && value != null) size = value.bounds.size;
			}
		}

		internal override Bounds LocalBounds()
		{
			if(current_sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
			return drawMode == SpriteDrawMode.Simple ? current_sprite.bounds : new Bounds(Vector3.zero, size);
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float speed = 1f;
		public float time;
		[NonSerialized] public bool enabled;

		public float normalizedTime { get { return time / clip.length; } set { time = value * clip.length; } }
	}

	public class Animation : Behaviour, ITick, IEnumerable
	{
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();

		// The stand-in holds no animation content: a clip it lacks comes as a one-second blank placeholder.
		public AnimationState this[string name]
		{
			get {
				foreach(AnimationState s in states) if(s.name == name) return s;
				AddClip(new AnimationClip { name = name }, name);
				return states[states.Count - 1];
			}
		}

		public bool isPlaying { get { return enabled_flag && states.Exists(s => s.enabled); } }

		public AnimationClip GetClip(string name)
		{
			AnimationState s = states.Find(x => x.name == name);
			return s == null ? null : s.clip;
		}
		public int GetClipCount() { return states.Count; }

		public void AddClip(AnimationClip clip, string name)
		{
			states.RemoveAll(s => s.name == name);
			states.Add(new AnimationState { clip = clip, name = name });
		}

		public bool Play(string name)
		{
			AnimationState target = this[name];
			foreach(AnimationState s in states) if(s != target) { s.enabled = false; s.time = 0f; }
			target.enabled = true;
			// Always true here, even for a name that had no clip, whereas Unity's Play returns
			// false when the animation cannot be played.
			return true;
		}

		public void Stop()
		{
			foreach(AnimationState s in states) { s.enabled = false; s.time = 0f; }
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity's Sample applies the current state of every
		/// playing clip to the object at once.
		/// </summary>
		public void Sample() { }

		// A clip plays once: it stops at its end (or its start, played backwards).
		void ITick.Tick(float dt)
		{
			if(!enabled_flag) return;
			foreach(AnimationState s in states) {
				if(!s.enabled) continue;
				s.time += dt * s.speed;
				if(s.time >= s.clip.length || s.time < 0f) {
					s.enabled = false;
					s.time = 0f;
				}
			}
		}

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string state_name;
		public float normalizedTime;
	}

	// Plays states of a one-second length; its parameters are kept.
	public class Animator : Behaviour, ITick
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		[NonSerialized] AnimatorStateInfo state;
		[NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();

		public void Play(string state_name, int layer = -1, float normalized_time = 0f)
		{
			state.state_name = state_name;
			state.normalizedTime = normalized_time;
		}
		/// <summary>
		/// The layer argument is ignored here, as it is in Play, whereas Unity keeps one state per
		/// layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return state; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
		public void Rebind() { state = new AnimatorStateInfo(); }

		void ITick.Tick(float dt)
		{
			if(enabled_flag && state.state_name != null) state.normalizedTime += dt * speed;
		}
	}

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour, ITick
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop, mute, playOnAwake = true;
		[NonSerialized] public float time;
		[NonSerialized] bool playing, paused;
		[NonSerialized] float one_shot_left;

		public bool isPlaying { get { return playing && !paused || one_shot_left > 0f; } }

		public void Play() { playing = clip != null; paused = false; time = 0f; }
		public void PlayOneShot(AudioClip clip) { if(clip != null) one_shot_left = Math.Max(one_shot_left, clip.length); }
		public void Stop() { playing = paused = false; time = 0f; one_shot_left = 0f; }
		public void Pause() { paused = playing; }
		public void UnPause() { paused = false; }

		void ITick.Tick(float dt)
		{
			if(!enabled_flag) return;
			float step = dt * Math.Abs(pitch);
			one_shot_left = Math.Max(0f, one_shot_left - step);
			if(!playing || paused) return;
			time += step;
			if(time >= clip.length) {
				if(loop) time = Mathf.Repeat(time, clip.length);
				else { playing = false; time = 0f; }
			}
		}
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool playing;

		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;

		// The first enabled camera tagged MainCamera, else the first camera.
		public static Camera main
		{
			get {
				Camera first = null;
				foreach(GameObject go in Engine.objects) {
					if(!go.activeInHierarchy) continue;
					foreach(Camera c in go.GetComponents<Camera>()) {
						if(!c.enabled_flag) continue;
						if(go.tag == "MainCamera") return c;
						if(first == null) first = c;
					}
				}
				// Unity returns null when no enabled camera is tagged MainCamera, so falling back
				// to another camera is this stub's own behaviour.
				return first;
			}
		}

		float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }

		// Screen pixels to world, for an orthographic camera; z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float u = UnitsPerPixel;
			return transform.position + transform.rotation * new Vector3((p.x - Screen.width * 0.5f) * u, (p.y - Screen.height * 0.5f) * u, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float u = UnitsPerPixel;
			return new Vector3(v.x / u + Screen.width * 0.5f, v.y / u + Screen.height * 0.5f, v.z);
		}
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;

		/// <summary>
		/// Only BoxCollider2D answers overlap tests here, so any other Collider2D never contains a
		/// point, unlike Unity, where every 2D collider shape is tested.
		/// </summary>
		internal virtual bool Contains(Vector2 point) { return false; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		internal override bool Contains(Vector2 point)
		{
			Vector3 p = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return Math.Abs(p.x - offset.x) <= size.x * 0.5f && Math.Abs(p.y - offset.y) <= size.y * 0.5f;
		}
	}

	public enum RigidbodyType2D { Kinematic = 1 }

	public class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType;
		public bool simulated = true;
	}

	public static class Physics2D
	{
		// The active, enabled colliders at a point, in the order of increasing z.
		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			var found = new List<Collider2D>();
			foreach(GameObject go in Engine.objects) {
				if(!go.activeInHierarchy) continue;
				foreach(Collider2D c in go.GetComponents<Collider2D>()) if(c.enabled_flag && c.Contains(point)) found.Add(c);
			}
			return found.OrderBy(c => c.transform.position.z).ToArray();
		}
	}
}
