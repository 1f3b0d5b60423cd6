// Stands in for the Unity engine: Object, GameObject, Component, Behaviour and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int next_id;
		internal int instance_id = ++next_id;
		internal bool destroyed;
		string object_name = "";

		public virtual string name { get { return object_name; } set { object_name = value; } }

		public int GetInstanceID() { return instance_id; }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return instance_id; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool a_null = (object)a == null || a.destroyed, b_null = (object)b == null || b.destroyed;
			if(a_null || b_null) return a_null && b_null;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool world_position_stays) where T : Object { return (T)Clone(original, parent, world_position_stays); }

		public static void Destroy(Object obj) { if((object)obj != null) Engine.destroy_queue.Add(new KeyValuePair<Object, float>(obj, Time.time)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		// The object's root moves to the scene that is never unloaded.
		public static void DontDestroyOnLoad(Object target)
		{
			// A child given here marks its whole root, whereas Unity applies DontDestroyOnLoad
			// only to root objects and logs a warning otherwise.
			GameObject go = (target as GameObject ?? (target as Component)?.gameObject).transform.root.gameObject;
			go.dont_destroy = true;
			go.scene_name = "DontDestroyOnLoad";
		}

		static Object Clone(Object original, Transform parent, bool world_stays)
		{
			if((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if(source == null) {
				Object copy = (Object)original.MemberwiseClone();
				copy.instance_id = ++next_id;
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject go;
			Engine.building++;
			try {
				go = CloneTree(source, map);
				foreach(var pair in map) {
					if(pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
				}
			} finally {
				Engine.building--;
			}
			go.name = source.name + "(Clone)";
			Transform t = go.transform, s = source.transform;
			if(parent != null && !world_stays) {
				t.SetParent(parent, false);
			} else {
				// Placed where the original is in the world.
				t.localPosition = s.position;
				t.localRotation = s.rotation;
				if(parent != null) t.SetParent(parent, true);
			}
			if(go.activeInHierarchy) Engine.Activate(go);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name);
			go.active_self = source.active_self;
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			Transform s = source.transform;
			if(s is RectTransform) go.AddRaw(typeof(RectTransform));
			Transform t = go.transform;
			t.CopyLocal(s);
			map[s] = t;
			foreach(Component c in source.components) {
				if(!(c is Transform)) map[c] = go.AddRaw(c.GetType());
			}
			foreach(Transform child in s.children) {
				GameObject clone = CloneTree(child.gameObject, map);
				clone.transform.Attach(t);
			}
			return go;
		}

		// Copies what Unity serializes (engine components: all their state), pointing references inside the copied hierarchy to the copies.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for(Type type = src.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType) {
				bool engine = type.Assembly == typeof(Object).Assembly;
				foreach(FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if(!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if(t.IsArray) return Serializable(t.GetElementType());
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if(t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if(typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
			return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CloneValue(object value, Dictionary<object, object> map, int depth)
		{
			if(value == null || value is string || value is Delegate) return value;
			Type t = value.GetType();
			if(t.IsPrimitive || t.IsEnum) return value;
			object mapped;
			if(value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			if(depth > 10) return null;
			if(value is Array array) {
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for(int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t);
				foreach(object item in (IList)value) list.Add(CloneValue(item, map, depth + 1));
				return list;
			}
			if(!Serializable(t)) return value;
			object clone = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(value, clone, map, depth + 1);
			return clone;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active_self = true;
		internal bool dont_destroy;
		internal string scene_name;
		internal Transform transform_component;

		public int layer;
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when a tag is set that is not
		/// defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			scene_name = Engine.CreationScene();
			AddRaw(typeof(Transform));
			Engine.objects.Add(this);
		}

		public Transform transform { get { return transform_component; } }
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform_component.root.gameObject.scene_name); } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy { get { return active_self && (transform_component.parent_transform == null || transform_component.parent_transform.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if(active_self == value) return;
			bool was = activeInHierarchy;
			active_self = value;
			if(was && !value) Engine.Deactivate(this);
			else if(!was && activeInHierarchy) Engine.Activate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach(RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if(GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			}
			Component c = AddRaw(type);
			if(Engine.building == 0 && activeInHierarchy && c is MonoBehaviour m) Engine.Wake(m);
			return c;
		}

		// Adds the component without running its script callbacks.
		internal Component AddRaw(Type type)
		{
			var c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			c.game_object = this;
			type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			if(c is Transform t) {
				if(transform_component != null) {
					t.CopyLocal(transform_component);
					transform_component.ReplaceWith(t);
					components.Remove(transform_component);
				}
				transform_component = t;
				components.Insert(0, t);
			} else {
				components.Add(c);
			}
			Engine.Register(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach(Component c in components) if(type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach(Component c in components) if(c is T t) list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}
		// Active objects only.
		public T[] GetComponentsInChildren<T>()
		{
			var list = new List<T>();
			if(activeInHierarchy) Collect(list);
			return list.ToArray();
		}
		void Collect<T>(List<T> list)
		{
			foreach(Component c in components) if(c is T t) list.Add(t);
			foreach(Transform child in transform_component.children) {
				if(child.gameObject.active_self) child.gameObject.Collect(list);
			}
		}

		// Finds an active object by name, or by a path from a root ("a/b").
		public static GameObject Find(string name)
		{
			int slash = name.IndexOf('/');
			foreach(GameObject go in Engine.objects) {
				if(!go.activeInHierarchy) continue;
				if(slash < 0) {
					if(go.name == name) return go;
				} else if(go.transform.parent_transform == null && go.name == name.Substring(0, slash)) {
					Transform found = go.transform.Find(name.Substring(slash + 1));
					if(found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			return Engine.objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject game_object;

		public GameObject gameObject { get { return game_object; } }
		public Transform transform { get { return game_object.transform; } }
		public override string name { get { return game_object.name; } set { game_object.name = value; } }
		public string tag { get { return game_object.tag; } set { game_object.tag = value; } }

		public T GetComponent<T>() { return game_object.GetComponent<T>(); }
		public Component GetComponent(Type type) { return game_object.GetComponent(type); }
		public T GetComponentInChildren<T>() { return game_object.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return game_object.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool enabled_flag = true;

		public bool enabled
		{
			get { return enabled_flag; }
			set {
				if(enabled_flag == value) return;
				enabled_flag = value;
				if(this is MonoBehaviour m && game_object.activeInHierarchy) {
					if(value) Engine.Wake(m);
					else Engine.Disable(m);
				}
			}
		}

	}
}
