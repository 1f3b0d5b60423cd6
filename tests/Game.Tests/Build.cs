using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Builds from plain objects what the fields' code looks up (their prefabs are engine content).
static class FieldBuild
{
	public static Data Data() {
		Data data = global::Data.Init();
		data.LoadData();
		data.SetRestrict();
		Sound.Init(data);
		SpriteCommon.Init();
		return data;
	}

	// the next start of the game, from the save file
	public static Data Restart() {
		Engine.Reset();
		return Data();
	}

	public static Manager Manager(Data data) {
		GameObject root = new GameObject("wagon_0");
		root.SetActive(false);
		Manager m = root.AddComponent<Manager>();
		m.data = data;
		m.area = data.main_area;
		return m;
	}

	public static Transform Node(Transform parent, string path) {
		foreach(string name in path.Split('/')) {
			Transform child = parent.Find(name);
			if(child == null) {
				child = new GameObject(name).transform;
				child.SetParent(parent, false);
			}
			parent = child;
		}
		return parent;
	}

	public static T Child<T>(Transform parent, string path) where T : Component {
		return Node(parent, path).gameObject.AddComponent<T>();
	}

	public static ButtonObject Button(Transform parent, string path) {
		Transform t = Node(parent, path);
		t.gameObject.AddComponent<TouchEvent>();
		t.gameObject.AddComponent<BoxCollider2D>();
		ButtonObject button = t.gameObject.AddComponent<ButtonObject>();
		button.sr = t.gameObject.AddComponent<SpriteRenderer>();
		return button;
	}

	public static T Territory<T>(Manager m, global::Territory.Type type, int id) where T : global::Territory {
		T territory = Child<T>(m.transform, type.ToString());
		territory.type = type;
		territory.id = id;
		Child<TerritoryRect>(territory.transform, "outline").available = TerritoryRect.Available.Outline;
		m.territories.Add(territory);
		m.after_move_territory.Add(territory);
		return territory;
	}

	// a piece of furniture as Furniture.Create makes it: a parent part with a child, and a shadow
	public static Furniture Furniture(Manager m, global::Furniture.Type type, int id) {
		Furniture furniture = new GameObject(type + "_" + id).AddComponent<Furniture>();
		furniture.transform.SetParent(m.transform, false);
		FurnitureParts parent = Child<FurnitureParts>(furniture.transform, "parts_1");
		parent.gameObject.AddComponent<SpriteRenderer>().sortingOrder = 2;
		parent.type = FurnitureParts.SortType.Parent;
		Child<FurnitureParts>(parent.transform, "child").gameObject.AddComponent<SpriteRenderer>().sortingOrder = 1;
		FurnitureParts shadow = Child<FurnitureParts>(furniture.transform, "shadow_1");
		shadow.gameObject.AddComponent<SpriteRenderer>();
		shadow.type = FurnitureParts.SortType.Shadow;
		furniture.Init(m, type, id);
		furniture.SetSortList();
		return furniture;
	}

	public static void Set(object target, string name, object value) {
		FieldInfo f = null;
		for(Type t = target.GetType(); f == null; t = t.BaseType) f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		f.SetValue(target, value);
	}

	// a field as Field.Open makes it (its prefab) and Init gives it the scene's manager
	public static T Field<T>(Manager m, global::Field.Type type) where T : global::Field {
		T field = new GameObject(type.ToString()).AddComponent<T>();
		field.type = type;
		typeof(global::Field).GetMethod("SetProperty", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { m });
		return field;
	}

	// runs code whose next step needs a prefab; it must get that far
	public static void UntilPrefab(Action action) {
		Exception e = Record.Exception(action);
		Assert.True(e != null && (e.Message.Contains("instantiate is null") || e.StackTrace.Contains("PrefabData.")), "stopped before a prefab: " + e);
	}
}
