/*
 * Runs scene changes through an additive loading scene, as a state machine held in static fields.
 * Next loads the loading scene and records the target scene. Whenever the tile animation has
 * stopped, Update unloads the current scene, waits for the optional help pages to be dismissed,
 * loads the target additively, plays the reverse animation and unloads itself. UnloadCompleted
 * restores touch mode and ambient light, returns to None, and replays a change requested after the
 * previous one had passed unloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour {

	public enum Scene {
		None = -1,
		Startup,
		Opening,
		Loading,
		Wagon,
		Villa,
		Puzzle,
		Dig,
		Max,
	}

	public enum State {
		None = -1,
		TimeLag,	// 待機･時間差有り
		Show,		// 表示中

		Running,

		Unloading,

		Hide,		// 非表示に

		Finished,	// loading.scene アンロード済み
	}

	private Animation anim;

	public Animation ring;
	public Transform help;

	/// <summary>
	/// Scene unloaded when a change starts; it is set only through Init, so Init must name the
	/// scene that is actually loaded.
	/// </summary>
	private static Scene current = Scene.None;
	private static int current_id = (int)-1;
	protected static Scene scene = Scene.None;
	protected static int scene_id = (int)-1;

	protected static AsyncOperation operation = null;
	private static readonly string LoadingTile = "LoadingTile";
	private static readonly string LoadingTileReverse = "LoadingTileReverse";
	public static State state = State.None;
	public static float Limit = 5f;
	/// <summary>
	/// Ambient light read just before the loading scene unloads, and reapplied in UnloadCompleted.
	/// </summary>
	private static Color recover_color;

	private static float elapsed_time = 0f;
	private static float LoadTimeLag = -1f;

	/// <summary>
	/// Set when Next arrives during Running, Hide or Finished; UnloadCompleted then replays Next
	/// with the last recorded target.
	/// </summary>
	private static bool requestReload = false;
	/// <summary>
	/// While true, the Unloading step holds before loading the target. Next clears it, so
	/// SetTrigger must be called after Next, and Fire clears it again once help is closed.
	/// </summary>
	private static bool unloading_trigger = false;
	private static Data data = null;

	public class Help {

		public const int Max = 8;

		public enum ButtonType {
			Next = 0,
			Prev,
			OK,
			Max,
		};

		public Transform root = null;

		private ButtonObject[] buttons = new ButtonObject[3];

		private SpriteRenderer image;

		private SpriteRenderer text_bg = null;
		private SpriteRenderer text = null;

		private int current;

		/// <summary>
		/// Finds next_button, prev_button and ok_button under the root by lower-cased ButtonType
		/// name and disables all three. It then enables Next and dims Prev to 0.4, so the first
		/// page can only move forward.
		/// </summary>
		public Help(Transform _root) {
			root = _root;
			root.gameObject.SetActive(true);

			for(int i = 0; i < (int)ButtonType.Max; i++) {
				buttons[i] = root.Find(((ButtonType)i).ToString().ToLower() + "_button").GetComponent<ButtonObject>();
				Field.ButtonDisabled(buttons[i], 0f, true);
			}
			Field.ButtonEnabled(buttons[(int)ButtonType.Next]);
			Field.ButtonDisabled(buttons[(int)ButtonType.Prev], 0.4f, false);

			image = root.transform.Find("image/sprite").GetComponent<SpriteRenderer>();

			text_bg = root.transform.Find("text_bg").GetComponent<SpriteRenderer>();
			text = text_bg.transform.Find("text").GetComponent<SpriteRenderer>();

			current = 0;
			Set((int)current);
		}

		private static readonly Vector2[] ImagePos = new Vector2[] {
			new Vector2(0.07f,  0.03f),
			new Vector2(0.14f,  0.02f),
			new Vector2(0.06f,  0.02f),
			new Vector2(-0.02f, 0.02f),
			new Vector2(0.18f,  0.06f),
			new Vector2(0.16f,  0.06f),
			new Vector2(0.03f,  0.03f),
			new Vector2(0.07f,  0.04f),
		};

		private static readonly float[ , ] TextBgPosX = new float[11, 8] {
			{ -0.44f, -0.34f, -0.33f, -0.4f, -0.30f, -0.42f, -0.39f, -0.28f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.34f, -0.29f, -0.52f },
			{ -0.39f, -0.42f, -0.27f, -0.48f, -0.24f, -0.39f, -0.29f, -0.52f },
		};	// [language][index]

		private static readonly float[ , ] TextBgSizeX = new float[11, 8] {
			{ 0.83f, 0.63f, 0.63f, 0.76f, 0.56f, 0.82f, 0.76f, 0.49f },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
			{ 0.74f, 0.8f , 0.47f, 0.9f , 0.46f, 0.63f, 0.55f, 1f    },
		};	// [language][index]

		/// <summary>
		/// The text background is the text sprite's width plus 0.14, placed so its right edge sits
		/// 0.02 left of the parent origin. For example, a 0.6-wide sprite gives width 0.74 and x
		/// -(0.37 + 0.02) = -0.39. The language comes from Loading.data, so SetTrigger must have
		/// stored data first.
		/// </summary>
		private void Set(int index) {

			Utils.SetPosition(image.transform, ImagePos[index]);
			image.sprite = SpriteCommon.GetHelp(index);

			text.sprite = SpriteCommon.GetHelpText(Loading.data.lang, index);
			text_bg.size = new Vector2(text.sprite.bounds.size.x + 0.14f, text_bg.size.y);
			Utils.SetPosition(text_bg.transform, new Vector2(-(text_bg.size.x / 2f + 0.02f), text_bg.transform.localPosition.y));
		}

		public void Pushed(ButtonObject button) {

			// Button ids are expected to equal ButtonType values; OK is handled by
			// Loading.PushedHelp, not here.
			if(button.id == (int)ButtonType.Next) {
				Next();
			} else if(button.id == (int)ButtonType.Prev) {
				Prev();
			}
		}

		private void Next() {
			if(current + 1 < Help.Max) {
				current++;
				Set((int)current);
				Field.ButtonEnabled(buttons[(int)ButtonType.Prev]);
				// On the last page (index 7), Next is disabled and OK enabled, so help can only
				// close after every page has been reached; Prev disables OK again.
				if(current == Help.Max -1) {
					Field.ButtonDisabled(buttons[(int)ButtonType.Next], 0f, false);
					Field.ButtonEnabled(buttons[(int)ButtonType.OK]);
				}
			}
		}

		private void Prev() {
			if(current > 0) {
				current--;
				Set((int)current);
				Field.ButtonDisabled(buttons[(int)ButtonType.OK], 0f, false);
				Field.ButtonEnabled(buttons[(int)ButtonType.Next]);
				if(current == 0) {
					Field.ButtonDisabled(buttons[(int)ButtonType.Prev], 0.4f, false);
				}
			}
		}

		public void Remove() {
			UnityEngine.Object.Destroy(root.gameObject);
		}
	};

	/// <summary>
	/// When a time lag is pending, the tile animation is started with 0 instead of 1, and Update
	/// starts it again with 1 once the lag has elapsed.
	/// </summary>
	private void Awake() {
		anim = GetComponent<Animation>();
		if(state != State.TimeLag) {
			Utils.Play(anim, LoadingTile, 1f, 0f);
		} else {
			Utils.Play(anim, LoadingTile, 0f, 0f);
		}
	}

	public static void Init(Scene _scene, int _scene_id = -1) {
		current = _scene;
		current_id = _scene_id;
	}

	/// <summary>
	/// Only None starts a change. During TimeLag, Show or Unloading the request is dropped before
	/// the target is stored, while later states store it and set requestReload. elapsed_time and
	/// LoadTimeLag are reset even for dropped requests.
	/// </summary>
	public static void Next(Scene next, int id, float time_lag = -1f) {

		elapsed_time = 0f;

		LoadTimeLag = time_lag;

		if(state == State.None) {
			Utils.Log("Loading: state is None. go next scene (" + next + ", " + id + ")");
			SceneManager.LoadSceneAsync(Scene.Loading.ToString().ToLower(), LoadSceneMode.Additive);
			if(LoadTimeLag >= 0f) {
				SetState(State.TimeLag);
			} else {
				SetState(State.Show);
			}
		} else if(state == State.TimeLag || state == State.Show || state == State.Unloading) {
			Utils.Log("Loading: " + state + " not loading next Scene yet.  .. do return");
			return;
		} else {
			Utils.Log("Loading: " + state + " already loaded next Scene. so request [Reload]");
			requestReload = true;
		}

		scene = next;
		scene_id = id;
		unloading_trigger = false;
	}

	public static void SetTrigger(Data _data) {
		data = _data;
		unloading_trigger = true;
	}

	public static void Fire() {
		unloading_trigger = false;
	}

	void Update() {
		if(state == State.TimeLag) {
			elapsed_time += Time.deltaTime;
			if(elapsed_time >= LoadTimeLag) {
				Utils.Play(anim, LoadingTile, 1f, 0f);
				SetState(State.Show);
			}
		} else {
			if(!anim.isPlaying) {
				if(state == State.Show) {
					// With a trigger set, help pages open and touch input switches to the occupied
					// mode while the old scene unloads.
					if(unloading_trigger) {
						help_controller = new Help(help);
						TouchManager tm = GetComponent<TouchManager>();
						tm.Init();
						tm.SetMode(TouchManager.OccupiedMode);
					}
					operation = SceneManager.UnloadSceneAsync(SceneName(current, (int)current_id));
					SetState(State.Unloading);

				} else if(state == State.Unloading) {
					// Holds until the old scene is gone and Fire has cleared the trigger.
					if(operation.isDone && !unloading_trigger) {
						operation = SceneManager.LoadSceneAsync(SceneName(scene, (int)scene_id), LoadSceneMode.Additive);
						SetState(State.Running);
					}
				} else if(state == State.Running) {

					if(operation.isDone) {
						Utils.Play(anim, LoadingTileReverse, 1f, 0f);
						SetState(State.Hide);
					}
					
				} else if(state == State.Hide) {
					recover_color = RenderSettings.ambientLight;
					operation = SceneManager.UnloadSceneAsync(Scene.Loading.ToString().ToLower());
					// State reaches None only in this callback, so Next calls made before the
					// unload completes set requestReload instead of starting a change.
					operation.completed += UnloadCompleted;	
					SetState(State.Finished);
				}
			}
		}
	}

	private static void UnloadCompleted(AsyncOperation ope) {
		if(!Manager.IsWagonAppearance()) {
			Manager.GetSceneManager().tm.SetMode(TouchManager.MainMode);
		}
		DateManager.SetAmbientLight(recover_color);
		SetState(State.None);

		if(requestReload) {
			Utils.Log("Reload: current("
				+ current
				+ ", " + current_id
				+ ") next("
				+ scene
				+ ", " + scene_id
				+ ")"
			);
			// State is already None here, so Next starts a fresh change to the stored target, with
			// no time lag.
			Next(scene, scene_id, -1f);
			requestReload = false;
		}
	}

	/// <summary>
	/// Lower-cased enum name, with the id appended only for Wagon: (Wagon, 3) gives wagon_3, and
	/// (Villa, any id) gives villa.
	/// </summary>
	protected static string SceneName(Scene _scene, int _scene_id) {
		return _scene.ToString().ToLower() + (_scene == Scene.Wagon ? "_" + _scene_id : "");
	}

	protected static void SetState(State _state) {
		state = _state;
	}

	private static Help help_controller = null;

	/// <summary>
	/// OK removes the help pages and calls Fire, which lets the Unloading step load the target; any
	/// other button pages through help.
	/// </summary>
	public static void PushedHelp(ButtonObject button) {
		if(button.id == (int)Help.ButtonType.OK) {
			help_controller.Remove();
			help_controller = null;
			Fire();
			Sound.PlayOneShotBgm(Sound.BgmType.Loading);
		} else {
			help_controller.Pushed(button);
		}
	}

	public static bool IsHelpShow() {
		if(help_controller == null) {
			return false;
		}
		return help_controller.root.gameObject.activeSelf;
	}
}
