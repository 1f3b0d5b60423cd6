/*
 * Runs the bone-digging minigame scene. Init builds the scene objects and, from a 600-long wait
 * measured from data.dig_data.time, shows either a waiting screen or a ready Play button. StartDig
 * lays out a 5x5 panel grid, either random or a fixed tutorial layout, and enters Play. During
 * Play, DelCount spends one of ten stamps, AddCount refunds one, and GetBone and GetCoin react to
 * panel contents. When the taps run out, the Finished coroutine tallies completed bones, saves
 * them and animates the result, which a rewarded video can double. _getBone then flies the bones
 * to the UI box and reloads the scene. The state field gates most entry points, and the static
 * dig_instance lets nested classes and static callers reach the live manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DigManager : Manager
{
	/// <summary>
	/// MAX_VER and MAX_HOR make a 5x5 grid of 25 panels indexed 0 to 24. SetPanel computes index =
	/// i * MAX_VER + j, which is row by row only because both are 5.
	/// </summary>
	const int MAX_VER = 5;
	const int MAX_HOR = 5;
	/// <summary>
	/// Taps allowed per round and also the number of stamp objects Init builds; remind_tap counts
	/// down from it.
	/// </summary>
	const int BASE_TAP = 10;
	/// <summary>
	/// Bones awarded for completing the gold, silver and normal bone, so a round pays at most 6 + 3
	/// + 1 = 10.
	/// </summary>
	const int GET_GOLD = 6;
	const int GET_SILVER = 3;
	const int GET_NORMAL = 1;
	/// <summary>
	/// Hits needed to complete one bone. It is also the sprite count per ResultBone and the number
	/// of bone kinds Finished walks.
	/// </summary>
	const int HIT_MAX = 3;
	static readonly Vector2 PopupPos = new Vector2(0.05f, 0.11f);
	/// <summary>
	/// Tracks hits on one bone kind: each hit reveals the next of its three sprites, and once count
	/// reaches 3 the kind pays out max bones. Init creates instances in Normal, Silver, Gold order
	/// and GetBone indexes them by (int)type, so the enum values must follow that order.
	/// </summary>
	class ResultBone
	{
		public Transform root;
		public SpriteRenderer[] bones = new SpriteRenderer[HIT_MAX];
		public int max;
		public int count;
		public ResultBone(GameObject obj, int _max)
		{
			root = obj.transform;
			max = _max;
			for (int i = 0; i < bones.Length; i++)
			{
				// Child objects must be named product_1 to product_3, and all start hidden.
				bones[i] = obj.transform.Find("product_" + (i + 1)).GetComponent<SpriteRenderer>();
				bones[i].gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Enabling reveals sprite index with a halo and adds one to count. Disabling any sprite
		/// resets count to 0, which is how Cleanup and Finished clear progress. GetBone passes the
		/// current count as index, so hits fill sprites 0, 1 and 2 in order.
		/// </summary>
		public void SetEnabled(bool enabled, int index)
		{
			MaterialData.SetMaterial(MaterialData.Type.UIOutlineRed, bones[index]);
			bones[index].gameObject.SetActive(enabled);
			if (enabled)
			{
				GameObject halo = Utils.Load("Prefab/Common/halo", bones[index].transform);
				if (index == 1)
				{
					Utils.SetPosition(halo.transform, new Vector2(0.07f, 0.04f));
				}
				else
				{
					Utils.SetPosition(halo.transform, new Vector2(0.06f, 0.06f));
				}
				Utils.SetOrderInLayer(halo, bones[index].sortingOrder - 1);
				Utils.SetLayer(halo, LayerMask.NameToLayer("Field"));
				// ResultBone is not a MonoBehaviour, so the halo's timed removal runs as a
				// coroutine on the manager.
				dig_instance.StartCoroutine(DestroyHalo(halo));
				count++;
				if (count == 3)
				{
					Sound.PlaySe(Sound.SeType.Dog);
				}
			}
			else
			{
				count = 0;
			}
			// On completion all three sprites drop the red outline material set above and return
			// to the plain UI material.
			if (count >= 3)
			{
				MaterialData.SetMaterial(MaterialData.Type.UI, bones[0]);
				MaterialData.SetMaterial(MaterialData.Type.UI, bones[1]);
				MaterialData.SetMaterial(MaterialData.Type.UI, bones[2]);
			}
		}
		private IEnumerator DestroyHalo(GameObject halo)
		{
			yield return new WaitForSeconds(1);
			if (halo != null)
			{
				GameObject.Destroy(halo);
			}
		}
		public int ResultBoneCount()
		{
			// Partial progress pays nothing: two hits on gold give 0, three give 6.
			return count == 3 ? max : 0;
		}
		Common.CharacterArea popup;
		/// <summary>
		/// Shows the dog popup with a success or failure speech depending on whether this kind was
		/// completed, and returns the payout. Finished reads this value before it resets count.
		/// </summary>
		public int SetPopup()
		{
			popup = new Common.CharacterArea(Common.CharacterArea.Type.Popup, dig_instance, root, Character.Type.Dog, dig_instance.data.main_id, dig_instance.data.worker[dig_instance.data.main_id].clothes, CharacterUI.UIType.Status);
			if (count == 3)
			{
				Sound.PlaySe(Sound.SeType.Dog);
				popup.character.SetDigOKSpeech(true, 20000);
			}
			else
			{
				Sound.PlaySe(Sound.SeType.Beep);
				popup.character.SetDigOKSpeech(false, 20000);
			}
			popup.SetPosition(PopupPos);
			popup.character.SetSpeechMask(LayerMask.NameToLayer("UI"));
			popup.character.SetSpeechSortingLayer(SortingLayer.NameToID("CharacterArea"));
			popup.SetOrderInLayer(15000);
			popup.SetCustomRange(16000);
			popup.SetCustomSortingLayer("MissionArea");
			return ResultBoneCount();
		}
		/// <summary>
		/// Must follow SetPopup, because popup is only assigned there.
		/// </summary>
		public void RemovePopup()
		{
			popup.character.RemoveSpeech();
			popup.Remove();
		}
	}
	/// <summary>
	/// One stamina stamp; enabled means an unspent tap.
	/// </summary>
	class Stamp
	{
		SpriteRenderer sr;
		Animation anim;
		SpriteRenderer shadow;
		public Stamp(GameObject obj)
		{
			sr = obj.GetComponent<SpriteRenderer>();
			shadow = obj.transform.Find("shadow").GetComponent<SpriteRenderer>();
			anim = obj.GetComponent<Animation>();
		}
		public void SetEnabled(bool enabled)
		{
			Sprite spr = SpriteCommon.GetDigStamp(enabled ? 1 : 0);
			// The sprite comparison makes repeated calls with the same value do nothing, so the
			// animation plays only on an actual change.
			if (sr.sprite != spr)
			{
				sr.sprite = SpriteCommon.GetDigStamp(enabled ? 1 : 0);
				shadow.gameObject.SetActive(enabled);
				Utils.Play(anim, anim.clip.name, 1, 0);
			}
		}
	}
	/// <summary>
	/// None lasts until Init runs SetTitle. Stop means ready to play, Wait the waiting period, Play
	/// the round, Finish the result animation, and Result the screen awaiting OK or the video
	/// button.
	/// </summary>
	public enum State
	{
		None = -1,
		Stop = 0,
		Play = 1,
		Finish = 2,
		Result = 3,
		Wait = 4,
	}
	public State state = State.None;
	/// <summary>
	/// Taps left in the current round, from BASE_TAP down to 0.
	/// </summary>
	public int remind_tap;
	/// <summary>
	/// Static handle on the live scene manager, used by the nested classes and static entry points;
	/// IsDigMode reports whether it is set.
	/// </summary>
	private static DigManager dig_instance;
	Animation anim;
	const string DigStart = "DigStart";
	ButtonObject b_play;
	ButtonObject b_back;
	GameObject waiting;
	GameObject waiting_contents;
	Animation result_anim;
	Animation start_anim;
	ButtonObject b_result_ok;
	CustomText timer_text;
	CustomText video_timer_text;
	ButtonObject b_wait_video;
	ButtonObject b_double_video;
	List<DigPanel> panels = new List<DigPanel>();
	List<Stamp> stamps = new List<Stamp>();
	List<ResultBone> result_bones = new List<ResultBone>();
	SpriteRenderer stamp_bar;
	public bool play_video;

	/// <summary>
	/// Full width of the stamp bar sprite, reached when the wait has fully elapsed.
	/// </summary>
	const float BarMax = 1.28f;

	private void Awake()
	{
		Init();
	}

	private void Init()
	{
		Manager.instance = this;
		dig_instance = this;
		scene_type = SceneType.Dig;
		Loading.Init(Loading.Scene.Dig);
		// Checked before Data.Init so the one-time loaders below run only when the data was not
		// already initialized.
		bool init = Data.IsInitialized();
		data = Data.Init();
		if (!init)
		{
			data.LoadData();
			PrefabData.Init();
			WebMediator.Install(data.no_ads);
			MaterialData.Init();
			SpriteCharacter.Init();
			SpriteClothes.Init();
		}
		AdManager.Init(this);
		GetComponent<FixUI>().Init();
		UI.Init(this, scene_type);
		tm = transform.GetComponent<TouchManager>();
		tm.Init();
		tm.SetMode(TouchManager.SubMode);
		Sound.Init(data);
		SpriteCommon.Init();
		Services.Init(this);
		SetTerritory();
		anim = GetComponent<Animation>();
		Utils.Play(anim, DigStart, 0, 0);
		waiting = transform.Find("waiting").gameObject;
		b_play = transform.Find("b_play").GetComponent<ButtonObject>();
		b_play.Init();
		b_back = transform.Find("b_back").GetComponent<ButtonObject>();
		b_back.Init();
		PuzzleManager.SetWagon(data.main_area, this, b_back.transform.Find("contents/mark").GetComponent<SpriteRenderer>());
		start_anim = transform.Find("main/text_start").GetComponent<Animation>();
		GameObject obj = transform.Find("result").gameObject;
		result_anim = obj.GetComponent<Animation>();
		b_result_ok = result_anim.transform.Find("b_bone_get").GetComponent<ButtonObject>();
		b_result_ok.Init();
		Field.ButtonDisabled(b_result_ok, 0.4f);

		// Added in Normal, Silver, Gold order to match (int)DigPanel.eType as GetBone uses it.
		result_bones.Add(new ResultBone(obj.transform.Find("bone_normal").gameObject, GET_NORMAL));
		result_bones.Add(new ResultBone(obj.transform.Find("bone_silver").gameObject, GET_SILVER));
		result_bones.Add(new ResultBone(obj.transform.Find("bone_gold").gameObject, GET_GOLD));

		Utils.Play(result_anim, "DigResult", 0, 0);

		b_double_video = result_anim.transform.Find("b_video").GetComponent<ButtonObject>();
		b_double_video.Init();
		b_double_video.gameObject.SetActive(false);

		obj = transform.Find("stamina").gameObject;
		for (int i = 0; i < BASE_TAP; i++)
		{
			Stamp stamp = new Stamp(obj.transform.Find("stamp_" + (i + 1)).gameObject);
			// Stamps start full; SetTitle empties them if a wait is still running.
			stamp.SetEnabled(true);
			stamps.Add(stamp);
		}
		stamp_bar = obj.transform.Find("bar").GetComponent<SpriteRenderer>();
		stamp_bar.size = new Vector2(0, stamp_bar.size.y);

		// Time left of the 600-long waiting period counted from data.dig_data.time; zero or below
		// means play is allowed.
		int wait_time = Utils.ReminderTime(data.dig_data.time, 600);
		SetTitle(wait_time);
		Sound.PlayBgm(Sound.BgmType.Field_9, true);
		AdManager.LoadVideo();//one video is preloaded when starting Dig
	}

	private void Update()
	{
		UpdateVideoButton();
		UpdateTimer();
	}

	/// <summary>
	/// Updates the timer.
	/// </summary>
	private void UpdateTimer()
	{
		// Only the waiting screen has a timer. When SetTimerText reports the wait is over,
		// SetTitle switches to Stop and shows Play; otherwise the bar keeps growing.
		if (state == State.Wait)
		{
			int wait_time = Utils.ReminderTime(data.dig_data.time, 600);
			if (!SetTimerText(wait_time))
			{
				SetTimerStamp(wait_time);
			}
			else
			{
				SetTitle(wait_time);
			}
		}
	}

	/// <summary>
	/// Updates the video button.
	/// </summary>
	private void UpdateVideoButton()
	{
		// Video buttons appear only while an ad video is loaded, and this is re-checked every
		// frame.
		if (state == State.Result)
		{
			b_double_video.gameObject.SetActive(AdManager.IsVideoLoadCompleted());
		}
		else if (state == State.Wait)
		{
			waiting_contents.SetActive(AdManager.IsVideoLoadCompleted());
		}
	}

	/// <summary>
	/// Sets the title.
	/// </summary>
	/// <param name="wait_time">Wait time.</param>
	private void SetTitle(int wait_time)
	{
		// A zero or negative wait gives an empty bar, the Play button and full stamps. Otherwise
		// the waiting screen's objects are looked up here, which is why UpdateVideoButton uses
		// waiting_contents only in Wait.
		if (wait_time <= 0)
		{
			stamp_bar.size = new Vector2(0, stamp_bar.size.y);
			b_play.gameObject.SetActive(true);
			waiting.SetActive(false);
			state = State.Stop;
			foreach (var stamp in stamps)
			{
				stamp.SetEnabled(true);
			}
		}
		else
		{
			waiting.SetActive(true);
			waiting_contents = waiting.transform.Find("contents").gameObject;
			b_play.gameObject.SetActive(false);
			state = State.Wait;
			timer_text = waiting.transform.Find("timer/text").GetComponent<CustomText>();
			timer_text.Init();
			video_timer_text = waiting_contents.transform.Find("before/text").GetComponent<CustomText>();
			video_timer_text.Init();
			SetTimerText(wait_time);
			SetTimerStamp(wait_time);
			b_wait_video = waiting_contents.transform.Find("b_video").GetComponent<ButtonObject>();
			b_wait_video.Init();
			foreach (var stamp in stamps)
			{
				stamp.SetEnabled(false);
			}
		}
	}

	/// <summary>
	/// Sets the timer text.
	/// </summary>
	/// <returns><c>true</c>, if timer text was set, <c>false</c> otherwise.</returns>
	/// <param name="wait_time">Wait time.</param>
	private bool SetTimerText(int wait_time)
	{
		// The texts are updated before the check, so the last frame still shows the final value.
		timer_text.SetText("" + Utils.SecToMinute(wait_time));
		video_timer_text.SetText("" + Utils.SecToMinute(wait_time));
		return wait_time <= 0;
	}

	/// <summary>
	/// Sets the timer stamp.
	/// </summary>
	/// <param name="wait_time">Wait time.</param>
	private void SetTimerStamp(int wait_time)
	{
		// The bar widens as the wait shrinks: width = 1.28 * (1 - wait / 600), so 300 left gives
		// 0.64 and 600 left gives 0. The result then passes through Utils.Ceil3rd.
		float height = BarMax - (BarMax * (wait_time / 600.0f));
		stamp_bar.size = new Vector2(Utils.Ceil3rd(height), stamp_bar.size.y);
	}

	/// <summary>
	/// Sets the type of the panel.
	/// </summary>
	/// <returns><c>true</c>, if panel type was set, <c>false</c> otherwise.</returns>
	/// <param name="value">Value.</param>
	/// <param name="coef">Coef.</param>
	/// <param name="type">Type.</param>
	private bool SetPanelType(int value, int coef, DigPanel.eType type)
	{
		// Claims cells value, value + coef and value + 2 * coef only if all three are None;
		// nothing is written on failure. Claimed cells leave preference_points and unused_panel,
		// so later bones and options cannot overlap them.
		for (int i = 0; i < 3; i++)
		{
			int index = value + (i * coef);
			if (panel_type_list[index] != DigPanel.eType.None)
			{
				return false;
			}
		}
		for (int i = 0; i < 3; i++)
		{
			int index = value + (i * coef);
			preference_points.Remove(index);
			panel_type_list[index] = type;
			unused_panel.Remove(index);
		}
		return true;
	}

	/// <summary>
	/// Sets the panel col.
	/// </summary>
	/// <returns><c>true</c>, if panel col was set, <c>false</c> otherwise.</returns>
	/// <param name="value">Value.</param>
	/// <param name="type">Type.</param>
	private bool SetPanelCol(int value, DigPanel.eType type)
	{
		// Vertical run: a value below 15 keeps value + 10 inside the grid, e.g. 7 claims 7, 12 and
		// 17.
		if (value < 15)
		{
			return SetPanelType(value, 5, type);
		}
		return false;
	}

	/// <summary>
	/// Sets the panel row.
	/// </summary>
	/// <returns><c>true</c>, if panel row was set, <c>false</c> otherwise.</returns>
	/// <param name="value">Value.</param>
	/// <param name="type">Type.</param>
	private bool SetPanelRow(int value, DigPanel.eType type)
	{
		// Horizontal run: a column below 3 keeps the run in one row, e.g. 7 claims 7, 8 and 9,
		// while 8 fails because the run would wrap to 10.
		if (value % 5 < 3)
		{
			return SetPanelType(value, 1, type);
		}
		return false;
	}

	/// <summary>
	/// Sets the panel bone.
	/// </summary>
	/// <param name="type">Type.</param>
	private void SetPanelBone(DigPanel.eType type)
	{
		// Picks a random candidate start and a random orientation order; Random.Range(1, 199)
		// yields 1 to 198, so even and odd are about equally likely. A start that fits neither way
		// is dropped and another is tried, and if candidates run out the bone is not placed.
		while (preference_points.Count > 0)
		{
			int value = preference_points[UnityEngine.Random.Range(0, preference_points.Count)];
			if (UnityEngine.Random.Range(1, 199) % 2 == 0)
			{
				if (SetPanelCol(value, type))
				{
					break;
				}
				else if (SetPanelRow(value, type))
				{
					break;
				}
			}
			else
			{
				if (SetPanelRow(value, type))
				{
					break;
				}
				else if (SetPanelCol(value, type))
				{
					break;
				}
			}
			preference_points.Remove(value);
		}
	}

	/// <summary>
	/// Sets the new panel options.
	/// </summary>
	/// <param name="type">Type.</param>
	private void SetPanelOptions(DigPanel.eType type)
	{
		// Coins and recover panels each take one random cell that is still unused.
		int index = unused_panel[UnityEngine.Random.Range(0, unused_panel.Count)];
		panel_type_list[index] = type;
		unused_panel.Remove(index);
	}

	/// <summary>
	/// Per-round layout: panel_type_list holds the type of each of the 25 cells, preference_points
	/// the allowed bone start cells, and unused_panel the cells not yet assigned.
	/// </summary>
	List<DigPanel.eType> panel_type_list = new List<DigPanel.eType>();
	List<int> preference_points = new List<int>();
	List<int> unused_panel = new List<int>();
	/// <summary>
	/// Sets the panel.
	/// </summary>
	private void SetPanel()
	{
		// Empties the stamp bar, resets the bones and taps, and drops any tutorial sequence.
		stamp_bar.size = new Vector2(0, stamp_bar.size.y);
		tm.SetMode(TouchManager.SubMode);
		Cleanup();
		tutorial_order = null;
		// A play_count of 0 means the first round, which uses the fixed tutorial layout.
		if (data.dig_data.play_count > 0)
		{
			for (int i = 0; i < MAX_VER * MAX_HOR; i++)
			{
				panel_type_list.Add(DigPanel.eType.None);
				unused_panel.Add(i);
			}
			for (int i = 0; i < MAX_VER * MAX_HOR; i++)
			{
				//用意されていないアイテムを除外
				if (i != 18 && i != 19 && i != 23 && i != 24)
				{
					preference_points.Add(i);
				}
			}
			// Bones are placed Normal, then Silver, then Gold, each only on cells the earlier ones
			// left free, before coins and recovers fill remaining cells.
			SetPanelBone(DigPanel.eType.Normal);
			SetPanelBone(DigPanel.eType.Silver);
			SetPanelBone(DigPanel.eType.Gold);
			SetPanelOptions(DigPanel.eType.Coin);
			SetPanelOptions(DigPanel.eType.Coin);
			SetPanelOptions(DigPanel.eType.Recover);
			SetPanelOptions(DigPanel.eType.Recover);
		}
		else
		{
			//tutorial setting
			panel_type_list = new List<DigPanel.eType>() {
				DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.None,
				DigPanel.eType.None, DigPanel.eType.Normal, DigPanel.eType.Normal, DigPanel.eType.Normal, DigPanel.eType.Gold,
				DigPanel.eType.Coin, DigPanel.eType.Silver, DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.Gold,
				DigPanel.eType.None, DigPanel.eType.Silver, DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.Gold,
				DigPanel.eType.None, DigPanel.eType.Silver, DigPanel.eType.None, DigPanel.eType.None, DigPanel.eType.None
			};
			// Panels to tap, in order, during the tutorial. The trailing -1 ends the sequence, so
			// no panel is enabled after the tenth listed tap.
			tutorial_order = new List<int>() { 6, 7, 8, 10, 11, 16, 21, 9, 14, 19, -1 };
		}
		panels.Clear();
		for (int i = 0; i < MAX_VER; i++)
		{
			for (int j = 0; j < MAX_HOR; j++)
			{
				int index = i * MAX_VER + j;
				DigPanel panel = transform.Find("main/panel/panel_" + (index + 1)).GetComponent<DigPanel>();
				panel.Init(this, index, panel_type_list[index], false);
				// Panels start disabled; OnCompleteStarted enables them once the start animation
				// completes.
				panel.SetEnabled(false);
				panels.Add(panel);
			}
		}
		state = State.Play;
	}

	private List<int> tutorial_order;

	/// <summary>
	/// Cleanup.
	/// </summary>
	private void Cleanup()
	{
		for (int i = 0; i < result_bones.Count; i++)
		{
			for (int j = 0; j < HIT_MAX; j++)
			{
				result_bones[i].SetEnabled(false, j);
			}
		}
		remind_tap = BASE_TAP;
	}

	/// <summary>
	/// Dels the count.
	/// </summary>
	public void DelCount()
	{
		// Spends one tap by emptying stamp BASE_TAP - remind_tap - 1. From 10 taps, the first call
		// empties stamp 0, and the tenth empties stamp 9 and starts Finished.
		if (state == State.Play && remind_tap > 0)
		{
			remind_tap--;
			stamps[BASE_TAP - remind_tap - 1].SetEnabled(false);
			if (remind_tap <= 0)
			{
				StartCoroutine(Finished());
			}
			// In the tutorial the finger moves from the tapped panel to the next listed one, which
			// is the only panel newly enabled.
			if (tutorial_order != null && tutorial_order.Count > 0)
			{
				panels[tutorial_order[0]].RemoveFinger();
				tutorial_order.RemoveAt(0);
				int next_index = tutorial_order[0];
				if (next_index >= 0)
				{
					panels[next_index].SetEnabled(true);
					panels[next_index].SetFinger();
				}
			}
		}
	}

	private const int COIN = 30;
	private int prev_bone_count;
	List<Animator> get_bones = new List<Animator>();

	/// <summary>
	/// Finisheds the.
	/// </summary>
	/// <returns>The finished.</returns>
	private IEnumerator Finished()
	{
		state = State.Finish;
		// Saved before IncreaseBone so _getBone can count the display up from the old total.
		prev_bone_count = data.bone;

		// Bones are committed and saved before any animation starts.
		int bone_count = 0;
		for (int i = 0; i < result_bones.Count; i++)
		{
			bone_count += result_bones[i].ResultBoneCount();
		}
		data.SetDigPlayCount();
		data.IncreaseBone(bone_count);
		data.SetDigTime(false);
		data.Save();
		// If no rewarded video has been watched in this scene, an interstitial is prepared.
		if (!play_video)
		{
			data.InterstitialCount(5);
			AdManager.IgnoreInterstitialTimer();
			AdManager.LoadInterstitial();
		}

		DigFinishText();
		Sound.SetBgmSmall();
		Sound.PlaySe(Sound.SeType.Whistle_2);
		WaitForSeconds time = new WaitForSeconds(0.2f);
		main_dog.SetDesignedSpeech(Speech.TextPattern.FINISHED, 3f);
		main_dog.SetSpeechMask(LayerMask.NameToLayer("UI"));
		main_dog.SetDir(Entity.Dir.Down);
		main_dog.SetPose(CharacterParts.Pose.Stay_1);
		main_dog.SetState(Character.State.Stay);
		main_dog.SetExpireTime( 100000f );
		main_dog.SetGraphics();

		yield return new WaitForSeconds(1f);

		// Panels still enabled have Digging called one at a time, 0.2 seconds apart.
		for (int i=0; i < panels.Count; ++i) {
			if(panels[i].IsEnabled()) {
				yield return time;
				panels[i].Digging();
			}
		}

		yield return new WaitForSeconds(1f);
		Utils.Play(result_anim, "DigResult", 1, 0);
		Sound.PlaySe(Sound.SeType.Swing);

		yield return new WaitForSeconds(1f);

		time = new WaitForSeconds(0.2f);
		bone_count = 0;
		// For each kind, SetPopup reads the payout before the sprites are disabled, since
		// disabling resets count. Icons go in rows of five: icon n sits at x = 0.09 + 0.25 * (n %
		// 5), y = -0.36 - 0.15 * (n / 5), so n = 7 lands at 0.59, -0.51.
		for (int i = 0; i < HIT_MAX; i++)
		{
			int count = result_bones[i].SetPopup();
			yield return new WaitForSeconds(0.5f);
			result_bones[i].SetEnabled(false, 0);
			result_bones[i].SetEnabled(false, 1);
			result_bones[i].SetEnabled(false, 2);
			for (int j = 0; j < count; j++)
			{
				Sound.PlaySe(Sound.SeType.FootStep);
				Animator anim = Utils.Load("Prefab/Dig/BoneContents", result_anim.transform).GetComponent<Animator>();
				Utils.SetOrderInLayer(anim.gameObject, 20000);
				Utils.SetLayer(anim.gameObject, LayerMask.NameToLayer("UI"));
				Utils.SetPosition(anim.transform, new Vector2(0.09f + (0.25f * (bone_count % 5)), -0.36f - (0.15f * (bone_count / 5))));
				Utils.Play(anim, "BoneContents", 0, 0);
				// get_bones drives both the video doubling and the final fly-to-box animation.
				get_bones.Add(anim);
				yield return time;
				bone_count++;
			}
			if (i < HIT_MAX - 1)
			{
				yield return new WaitForSeconds(0.5f);
			}
			result_bones[i].RemovePopup();
		}

		state = State.Result;
		Field.ButtonEnabled(b_result_ok);
		Sound.PlaySe(Sound.SeType.Storage);
		data.SetDigTime(false);	//set digging stat to false, just in case the player quit right after opening the result screen
		data.Save();
		yield break;
	}

	/// <summary>
	/// Adds the count.
	/// </summary>
	public void AddCount()
	{
		if (state == State.Play)
		{
			Sound.PlaySe(Sound.SeType.Crepe);
			// Refunds one tap, up to BASE_TAP, and refills stamp BASE_TAP - remind_tap, the one
			// DelCount emptied last; going from 7 to 8 refills stamp 2.
			if (remind_tap < BASE_TAP)
			{
				remind_tap++;
				stamps[BASE_TAP - remind_tap].SetEnabled(true);
			}
		}
	}

	/// <summary>
	/// Gets the bone.
	/// </summary>
	/// <param name="type">Bone type.</param>
	public void GetBone(DigPanel.eType type)
	{
		if (state == State.Play)
		{
			// The current hit count is the index of the next sprite to reveal.
			result_bones[(int)type].SetEnabled(true, result_bones[(int)type].count);
			main_dog.SetMakeoverSpeech();
			main_dog.SetSpeechMask(LayerMask.NameToLayer("UI"));
			Sound.PlaySe(Sound.SeType.Gift);
		}
	}

	/// <summary>
	/// Gets the coin.
	/// </summary>
	public void GetCoin(Transform coin)
	{
		if (state == State.Play)
		{
			// Each coin adds COIN (30) and plays an effect from the given transform's position
			// toward the UI coin counter.
			data.SetCoinCount(data.coin + COIN);
			Vector2 pos = transform.InverseTransformPoint(coin.position);
			Effect effect = Effect.Coin(COIN, 5, new Vector2(pos.x + 0.15f, pos.y), UI.GetUICoin(), Color.white);
			effect.SetLayer(LayerMask.NameToLayer("UI"));
			effect.SetOrderInLayer(30000);
			effect.AddFinishCallback(() => {
				UICoin.FinishedEffectCoin(COIN);
			});
		}
	}

	public override Territory GetDefaultTerritory()
	{
		return GetTerritory(Territory.Type.AnonymousEnter);
	}

	public void DiggingDog()
	{
		// A main_id of -1 means no main character is set, so character 0 is used.
		if (data.main_id == -1)
		{
			data.SetMainCharaId(0);
		}
		main_dog = CreateDog(data.main_id);
		main_dog.CustomMask(SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
		main_dog.touch.gameObject.layer = LayerMask.NameToLayer("Sub Contents");
		main_dog.SetPurposePos(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
		main_dog.SetPurpose(Target.Purpose.AnonymousExit, Route.SpecificID.None, false);
		main_dog.SetOrderInLayer(15);
		main_dog.SetDesignedSpeech(Speech.TextPattern.LETS_GET_STARTED, 3f);
		main_dog.SetSpeechMask(LayerMask.NameToLayer("UI"));
		Item item = main_dog.AddItem(Item.Type.Shovel);
		item.FieldMask(SpriteMaskInteraction.None, MaterialData.Type.CharacterNoLighting, LayerMask.NameToLayer("Field"));
		Sound.SetBgmNormal();
		Sound.PlayBgm(Sound.BgmType.Dig, true);
	}

	/// <summary>
	/// Registered in DigStartText as the start text's finish callback; it removes that callback
	/// once it runs.
	/// </summary>
	public void SetTouchMode()
	{
		tm.SetMode(TouchManager.SubMode);
		start_anim.Stop();
		start_anim.GetComponent<AnimEvent>().RemoveFinishCallback();
	}

	public void DigStartText()
	{
		Utils.Play(start_anim, start_anim.clip.name, 1, 0);
		start_anim.GetComponent<AnimEvent>().SetFinishCallback(SetTouchMode);
		Sound.PlaySe(Sound.SeType.Trash);
		if (tutorial_order != null)
		{
			start_anim.transform.Find("tutorial_text").gameObject.SetActive(true);
		}
	}

	public void DigFinishText()
	{
		Animation anim = transform.Find("main/text_finish").GetComponent<Animation>();
		Utils.Play(anim, anim.clip.name, 1, 0);
	}

	/// <summary>
	/// Builds the layout, hides Play and Back, and plays DigStart forward; does nothing when no
	/// manager is live.
	/// </summary>
	public static void StartDig()
	{
		if (dig_instance != null)
		{
			dig_instance.SetPanel();
			dig_instance.b_play.gameObject.SetActive(false);
			dig_instance.b_back.gameObject.SetActive(false);
			Utils.Play(dig_instance.anim, DigStart, 1, 0);
			Sound.SetBgmSmall();
			Sound.PlaySe(Sound.SeType.Whistle_1);
		}
	}

	/// <summary>
	/// Without a tutorial every panel becomes tappable; with one, only the first listed panel does,
	/// marked with a finger.
	/// </summary>
	private void OnCompleteStarted()
	{
		if (tutorial_order == null)
		{
			foreach (var panel in panels)
			{
				panel.SetEnabled(true);
			}
		}
		else
		{
			panels[tutorial_order[0]].SetEnabled(true);
			panels[tutorial_order[0]].SetFinger();
		}
	}

	public static void VideoDouble()
	{
		// Finish keeps UpdateVideoButton from showing the button again while the video runs;
		// failure restores Result.
		dig_instance.state = State.Finish;
		dig_instance.b_double_video.gameObject.SetActive(false);
		AdManager.PlayVideo(dig_instance.PlayedVideoDouble, dig_instance.PlayVideoDoubleFailed);
	}

	private void PlayedVideoDouble()
	{
		Utils.Log("Dig: PlayedVideoDouble");
		play_video = true;
		// Doubling adds the same number of bones again; Finished already added them once.
		data.IncreaseBone(get_bones.Count);
		data.SetDigTime(false);
		data.Save();
		// More than ten icons in total means more than two rows, so the longer result animation is
		// played.
		if (get_bones.Count * 2 > BASE_TAP)
		{
			Utils.Play(result_anim, "DigResultLong", 1, 0);
		}
		int count = get_bones.Count;
		// New icons continue the layout after the existing ones; with 6 existing icons, the first
		// new one is placed at n = 6.
		int bone_count = get_bones.Count;
		for (int i = 0; i < count; i++)
		{
			Animator anim = Utils.Load("Prefab/Dig/BoneContents", result_anim.transform).GetComponent<Animator>();
			Utils.SetOrderInLayer(anim.gameObject, 300);
			Utils.SetPosition(anim.transform, new Vector2(0.09f + (0.25f * (bone_count % 5)), -0.36f - (0.15f * (bone_count / 5))));
			Utils.Play(anim, "BoneContents", 0, 0);
			get_bones.Add(anim);
			bone_count++;
		}
		Vector2 pos = new Vector2(b_result_ok.transform.localPosition.x + b_result_ok.sr.size.x / 2, b_result_ok.transform.localPosition.y);
		Common.Smoke smoke = Common.Smoke.Create(b_result_ok.transform.parent, pos, 1.5f);
		smoke.SetFieldMask(false);
		smoke.SetOrderInLayer(b_play.GetOrderInLayer() + 1);
		Sound.PlaySe(Sound.SeType.Smoke);

		// A video is loaded again after each play so the buttons can reappear.
		AdManager.LoadVideo();
	}

	private void PlayVideoDoubleFailed()
	{
		Utils.Log("Dig: PlayVideoDoubleFailed");
		AdManager.LoadVideo();
		state = State.Result;
	}

	public static void VideoShort()
	{
		Field.ButtonDisabled(dig_instance.b_wait_video);
		AdManager.PlayVideo(dig_instance.PlayedVideoShort, dig_instance.PlayVideoShortFailed);
	}

	private void PlayedVideoShort()
	{
		Utils.Log("Dig: PlayedVideoShort");
		play_video = true;
		// After the video is recorded on the dig data, the wait is recomputed, and SetTitle
		// switches to Stop if it has run out.
		data.SetDigTime(true);
		data.Save();
		int wait_time = Utils.ReminderTime(data.dig_data.time, 600);
		SetTitle(wait_time);
		Vector2 pos = new Vector2(b_play.transform.localPosition.x + b_play.sr.size.x / 2, b_play.transform.localPosition.y);
		Common.Smoke smoke = Common.Smoke.Create(b_play.transform.parent, pos, 1.5f);
		smoke.SetFieldMask(false);
		smoke.SetOrderInLayer(b_play.GetOrderInLayer() + 1);
		Sound.PlaySe(Sound.SeType.Smoke);

		AdManager.LoadVideo();
	}

	private void PlayVideoShortFailed()
	{
		Utils.Log("Dig: PlayVideoShortFailed");
		AdManager.LoadVideo();
		// Re-enables the button so the player can try the video again.
		Field.ButtonEnabled(dig_instance.b_wait_video);
	}

	private IEnumerator _getBone()
	{
		state = State.Finish;
		b_double_video.gameObject.SetActive(false);
		Transform box = UI.SetBoneBox(true, false);
		int bone_count = prev_bone_count;
		UI.SetBoneBoneText(bone_count);
		yield return new WaitForSeconds(0.5f);
		Sound.PlaySe(Sound.SeType.Swing);
		// Each step moves every icon 0.04 units toward the box, whose position is converted into
		// the icons' parent space, and removes any icon within 0.02 units.
		while (get_bones.Count > 0)
		{
			Vector2 target = get_bones[0].transform.parent.InverseTransformPoint(box.transform.position);
			yield return new WaitForSeconds(0.001f);
			for (int i = 0; i < get_bones.Count; i++)
			{
				Utils.SetPosition(get_bones[i].transform, Vector2.MoveTowards(get_bones[i].transform.localPosition, target, 0.04f));
				if (Vector2.Distance(get_bones[i].transform.localPosition, target) < 0.02f)
				{
					Destroy(get_bones[i].gameObject);
					get_bones.RemoveAt(i);
				}
			}
		}
		Sound.PlaySe(Sound.SeType.Shake);
		// Counts the display up one bone every 0.1 seconds from the pre-round total to data.bone.
		while (data.bone != bone_count)
		{
			yield return new WaitForSeconds(0.1f);
			bone_count++;
			UI.SetBoneBoneText(bone_count);
		}
		main_dog.SetPurpose(Target.Purpose.AnonymousEnter, Route.SpecificID.None, false);
		main_dog.SetDesignedSpeech(Speech.TextPattern.SEE_YOU, 3f);
		main_dog.SetSpeechMask(LayerMask.NameToLayer("UI"));
		// Waits up to 100 * 0.1 = 10 seconds for the dog to reach its exit before removing it.
		for (int i = 0; i < 100 && main_dog.territory.type != Territory.Type.AnonymousEnter; i++)
		{
			yield return new WaitForSeconds(0.1f);
		}
		RemoveCharacter(main_dog);
		main_dog = null;
		yield return new WaitForSeconds(0.5f);
		data.SetDigTime(false);
		data.Save();
		// Reloading the scene resets all per-round state, including play_video and get_bones.
		PuzzleManager.ReLoadScene(Loading.Scene.Dig);
	}

	public static void GetBone()
	{
		if (dig_instance != null)
		{
			dig_instance.StartCoroutine(dig_instance._getBone());
		}
	}

	public static bool IsDigMode()
	{
		return dig_instance != null;
	}

	private void OnApplicationQuit()
	{
		// Quitting mid-round stores the dig time as false so the interrupted round is recorded.
		if (state == State.Play)
		{
			data.SetDigTime(false);
			data.Save();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Pausing mid-round saves the same way, since the app may not resume.
		if (pauseStatus && state == State.Play)
		{
			data.SetDigTime(false);
			data.Save();
		}
	}

	public static bool IsPlayVideo()
	{
		return dig_instance != null && dig_instance.play_video;
	}
}
