/*
 * Loads one shared set of materials from a Resources prefab, instantiated on first use and kept
 * across scene loads while playing. SetMaterial and IsThis call Init themselves, then assign or
 * compare the renderer's shared material by Type index.
 */
using UnityEngine;

public class MaterialData : MonoBehaviour {

	public enum Type {
		None = -1,
		Character,
		Overlay,
		Blur,
		CharacterOutline,
		UI,
		UIOutline,
		CharacterNoLighting,
		UIOutlineRed,
		Uniform,
		BlurNoLighting,
		UIOutlineMax,

		Max,
	}

	private static MaterialData instance = null;

	public Material[] materials = new Material[(int)Type.Max];

	public static void Init() {
		if(instance == null) {
			GameObject prefab = (GameObject)Resources.Load("Prefab/Data/MaterialData");
			instance = GameObject.Instantiate(prefab).GetComponent<MaterialData>();
			instance.name = prefab.name;

			if(Application.isPlaying) {
				DontDestroyOnLoad(instance.gameObject);
			}
		}
	}

	/// <summary>
	/// Acts only outside play mode, so an instance made while playing persists.
	/// </summary>
	public static void Destroy() {
		if(!Application.isPlaying && instance != null) {
			DestroyImmediate(instance.gameObject);
			instance = null;
		}
	}
   
	public static void SetMaterial(Type type, Renderer renderer) {
		Init();
		renderer.sharedMaterial = instance.materials[(int)type];
	}

	public static bool IsThis(Type type, Renderer renderer) {
		Init();
		return renderer.sharedMaterial == instance.materials[(int)type];
	}
}
