using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The save data and a scene's manager and fields as the game's own code sets them up (their prefabs are engine content).
static class FieldBuild
{
	public static Data Data() {
		Data data = global::Data.Init();
		data.LoadData();
		data.SetRestrict();
		// Sound.Init takes the data, so it comes after LoadData and SetRestrict have settled the
		// loaded values.
		Sound.Init(data);
		SpriteCommon.Init();
		return data;
	}

	// the next start of the game, from the save file: the old Data object is gone with the engine's objects
	public static Data Restart() {
		Engine.Reset();
		// proves the Data() below builds a fresh object from the save file instead of reusing the
		// one from before
		Assert.False(global::Data.IsInitialized());
		return Data();
	}

	public static Manager Manager(Data data) {
		GameObject root = new GameObject("wagon_0");
		// deactivated before AddComponent so that, as in Unity, the Manager's Awake and Start do
		// not run; the test sets data and area by hand
		root.SetActive(false);
		Manager m = root.AddComponent<Manager>();
		m.data = data;
		m.area = data.main_area;
		return m;
	}

	// as Init instantiates its prefab: the instance, named as the prefab, kept across scenes
	public static T Install<T>() where T : MonoBehaviour {
		T c = new GameObject(typeof(T).Name).AddComponent<T>();
		Set(typeof(T), "instance", c);
		UnityEngine.Object.DontDestroyOnLoad(c.gameObject);
		return c;
	}

	// a field of the target, or a static field when the target is a type
	public static void Set(object target, string name, object value) {
		FieldInfo f = null;
		// DeclaredOnly with the walk up BaseType finds private fields declared on a base class; a
		// name found nowhere ends in a NullReferenceException once t runs past object
		for(Type t = target as Type ?? target.GetType(); f == null; t = t.BaseType) f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		f.SetValue(target is Type ? null : target, value);
	}

	// a field on a bare object (its prefab is engine content), given the scene's manager as Field.Init does
	public static T Field<T>(Manager m, global::Field.Type type) where T : global::Field {
		T field = new GameObject(type.ToString()).AddComponent<T>();
		field.type = type;
		typeof(global::Field).GetMethod("SetProperty", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { m });
		return field;
	}

	// runs code whose next step needs a prefab; it must get that far
	public static void UntilPrefab(Action action) {
		Exception e = Record.Exception(action);
		// passes only when the action throws, from a null instantiate or inside PrefabData;
		// returning normally fails too
		Assert.True(e != null && (e.Message.Contains("instantiate is null") || e.StackTrace.Contains("PrefabData.")), "stopped before a prefab: " + e);
	}
}
