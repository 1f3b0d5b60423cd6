// The start: does Unity's part for a scene of the game on the engine stand-in, and no more.
// Usage: Host <wagon|villa|puzzle|dig> <save-data folder> <frames>
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args) {
		if (args.Length < 3) {
			Console.Error.WriteLine("usage: Host <wagon|villa|puzzle|dig> <save-data folder> <frames>");
			return 2;
		}
		Directory.CreateDirectory(args[1]);
		Application.persistentDataPath = Path.GetFullPath(args[1]);
		Engine.scene_loader = Load;
		SceneManager.LoadSceneAsync(args[0] == "wagon" ? "wagon_0" : args[0]);
		Engine.Run(int.Parse(args[2]));
		Engine.Quit();
		Debug.Log("[Host] quit after " + args[2] + " frames");
		return 0;
	}

	// What loading a scene does in Unity: its root object with its manager and the components the manager looks up.
	public static void Load(string scene) {
		Debug.Log("[Host] load scene " + scene);
		GameObject root = new GameObject(scene);
		root.SetActive(false);
		root.AddComponent<TouchManager>();
		string[] name = scene.Split('_');
		switch (name[0]) {
		case "loading":
			root.AddComponent<Animation>();
			root.AddComponent<Loading>();
			break;
		case "wagon":
			root.AddComponent<FixUI>();
			root.AddComponent<Tutorial>();
			Manager wagon = root.AddComponent<Manager>();
			wagon.scene_type = Manager.SceneType.Store;
			wagon.area = (Data.AreaData.eArea)int.Parse(name[1]);
			break;
		case "villa":
			root.AddComponent<FixUI>();
			root.AddComponent<Tutorial>();
			root.AddComponent<VillaManager>().scene_type = Manager.SceneType.Villa;
			break;
		case "puzzle":
			root.AddComponent<FixUI>();
			root.AddComponent<PuzzleManager>().scene_type = Manager.SceneType.Puzzle;
			break;
		case "dig":
			root.AddComponent<FixUI>();
			root.AddComponent<Animation>();
			root.AddComponent<DigManager>().scene_type = Manager.SceneType.Dig;
			break;
		default:
			Debug.LogError("[Host] no such scene: " + scene);
			return;
		}
		root.SetActive(true);
	}
}
