/*
 * Glides the main camera toward one of a few fixed 2D targets. Init caches this component from the
 * main camera and Move picks a target. Each frame, Update steps up to 0.03 units toward the
 * target, then snaps onto it and clears it once within 0.01.
 */
using UnityEngine;

public class CameraObject : MonoBehaviour {

	private static CameraObject instance;

	public enum Placing {
		None = -1,
		Default,
		Flyer,
		Pool,

		Max,
	}

	public static readonly Vector2[] TargetPos = new Vector2[(int)Placing.Max] {
		new Vector2(0f, 0f),

		new Vector2(0f, -0.8f),

		new Vector2(0f, 0f),
	};

	private Placing placing = Placing.None;

	public static void Init() {
		instance = UnityEngine.Camera.main.GetComponent<CameraObject>();
	}

	public static void Move(Placing _placing) {
		if(instance != null) {
			instance.placing = _placing;
		}
	}

	void Update() {
		if(placing != Placing.None) {
			Utils.SetPosition(
				transform,
				Vector2.MoveTowards(
					transform.localPosition,
					TargetPos[(int)placing],
					0.03f
				)
			);

			if(Vector2.Distance(transform.position, TargetPos[(int)placing]) < 0.01f) {
				Utils.SetPosition(
					transform,
					TargetPos[(int)placing]
				);
				placing = Placing.None;
			}
		}
	}
}
