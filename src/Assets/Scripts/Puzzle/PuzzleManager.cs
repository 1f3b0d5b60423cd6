using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleManager : Manager {
	//パズル管理用スクリプト

	public enum eMode {
		IGNORE = -1,
		READY = 0,
		SET = 1,
		PLAY = 2,
		END = 3,
		WAIT = 4,
		PAUSE = 5,
		SHUFFLE = 6,
		MAX = 7,
	};

	static PuzzleManager puzzle_instance = null;

	public eMode			game_mode				= eMode.IGNORE;
	private FieldPuzzle		fp						= null;
	/// <summary>
	/// Slots 0-35 are the 6x6 board, with index = column + 6*row and row 0 at the bottom. Slots
	/// 36-71 hold panels waiting above it.
	/// </summary>
	public Panel[]			panel_list				= new Panel[OVER_PANEL];
	public List<List<int>>	remove_list_ver			= new List<List<int>>();
	public List<List<int>>	remove_list_hor			= new List<List<int>>();

	//仮実装
	private GameObject		stage					= null;
	private GameObject		stage_blind				= null;
	private GameObject		wait_obj				= null;
	private GameObject		comb_obj				= null;
	private GameObject		cover_obj				= null;
	private const float		DEF_X					= -0.41f;
	private const float		DEF_Y					= -0.72f;
	public const float		DEF_DIS					= 0.17f;
	private const float		GAME_TIME				= 30.0f;
	private const float		COMB_TIME				= 1.0f;
	/// <summary>
	/// drop_panel and drop_pos are parallel lists; add to and remove from both at the same index.
	/// </summary>
	public List<Panel>		drop_panel				= new List<Panel>();
	public List<Vector2>	drop_pos				= new List<Vector2>();

	private const float		GAUGE_MAX				= 2.12f;
	private const float		GAUGE_DESIGN_MAX		= 1.06f;
	private const float		GAUGE_Y					= 0.08f;
	private const float		GAUGE_DESIGN_Y			= 0.04f;
	private const float		BONUS_TIME				= 1.5f;
	private const float		BONUS_TIME_LIMIT		= 0.5f;
	private const float		COMB_BONUS				= 0.5f;
	private const int		WAIT_TIME				= 600;

	public const int		MAX_HOR					= 6;
	public const int		MAX_VER					= 6;
	public const int		OVER_VER				= 12;
	public const int		MAX_PANEL				= 36;
	public const int		OVER_PANEL				= 72;
	public bool				matching				= false;
	private float			play_timer				= 0.0f;
	private int				score					= 0;
	private int				hi_score				= 0;
	private float			remaining_time			= 0.0f;
	private float			elapsed_time			= 0.0f;
	private float			score_elapsed_time		= 0.0f;
	private int				comb_count				= 0;
	private float			comb_time				= 0.0f;

	private ButtonObject	play_button				= null;
	private ButtonObject	pause_button			= null;
	private ButtonObject	restart_button			= null;
	private ButtonObject	movie_button			= null;
	private ButtonObject	truck_button			= null;
	private GameObject		gauge					= null;
	private SpriteRenderer	gauge_sp				= null;
	private SpriteRenderer	gauge_design			= null;
	private SpriteRenderer	gauge_plus				= null;
	private SpriteRenderer	gauge_timer				= null;
	private CustomText		score_text				= null;
	private CustomText		comb_text				= null;
	private CustomText		comb_number				= null;
	private CustomText		timer_text				= null;
	private CustomText		sub_timer_text			= null;

	private int				get_coin				= 0;
	private int				reserved_score			= 0;
	private float			drop_time				= 0.0f;
	private const float		SUB_GAUGE_MAX			= 0.22f;
	private const float		SUB_GAUGE_Y				= 0.02f;
	private const float		SPEEDUP_TIME			= 8.0f;
	private Panel			combo_last_panel		= null;

	private const float		PLAY_TIME_LIMIT			= 50.0f;
	static float			play_time				= 0.0f;
	private const float		UpdateLimit				= 0.05f;

	private static readonly Color	GaugeRecoverColor	= Utils.Color(153f, 206f, 255f, 1.0f);
	private static readonly Color	GaugeFullColor		= Utils.Color(142f, 255f, 44f, 1.0f);
	private static readonly Color	GaugeLimitColor		= Utils.Color(255f, 86f, 74f, 1.0f);
	private static readonly Color	GaugePlusColor		= Utils.Color(0f, 196f, 255f, 1.0f);
	private static readonly Color	GaugeDesignColor	= Utils.Color(69f, 166f, 255f, 1.0f);
	private static readonly Color	IgnorePauseColor	= new Color(1f, 1f, 1f, 0.6f);

	/// <summary>
	/// This is the combo bonus, indexed by combo count; counts 0 and 1 give nothing.
	/// </summary>
	public static readonly int[]	tCOMBO_COUNT		= new int[] {0, 0, 10, 20, 40, 60, 100, 140, 180, 220};

	public bool play_video = false;
	private GameObject halo_left;
	private GameObject halo_right;
	private bool isRunning;

	private void Awake() {
		Init();
	}

	private void Init() {
		Manager.instance	= this;
		puzzle_instance			= this;
		scene_type			= SceneType.Puzzle;
		Loading.Init(Loading.Scene.Puzzle, -1);

		// This is checked before Data.Init, so the one-time loading below runs only when data was
		// not yet initialised.
		bool init = Data.IsInitialized();
		data = Data.Init();
		if(!init){
			data.LoadData();

			if(data.main_id == -1){
				data.main_id = 0; //初回起動用
			}
			PrefabData.Init();
			WebMediator.Install(data.no_ads);
			MaterialData.Init();

			SpriteCharacter.Init();
			SpriteClothes.Init();
		}
		AdManager.Init(this);

		tm					= GetComponent<TouchManager>();
		tm.Init();
		tm.SetMode(TouchManager.SubMode);
		GetComponent<FixUI>().Init();
		UI.Init(this, scene_type);
		play_button	= transform.Find("StartButton").GetComponent<ButtonObject>();
		play_button.Init();
		pause_button	= transform.Find("PauseButton").GetComponent<ButtonObject>();
		pause_button.Init();

		gauge = transform.Find("Guage").gameObject;
		gauge_sp = gauge.transform.Find("sprite").GetComponent<SpriteRenderer>();
		gauge_sp.color = GaugeRecoverColor;
		gauge_design = gauge.transform.Find("design").GetComponent<SpriteRenderer>();
		gauge_design.color = GaugeDesignColor;
		gauge_design.gameObject.SetActive(true);
		gauge_plus = gauge.transform.Find("sprite_plus").GetComponent<SpriteRenderer>();
		gauge_plus.color = GaugePlusColor;
		gauge_plus.gameObject.SetActive(false);
		GameObject timer = gauge.transform.Find("timer").gameObject;
		gauge_timer = timer.transform.Find("sprite").GetComponent<SpriteRenderer>();

		play_button.gameObject.SetActive(true);
		Field.ButtonEnabled(pause_button);
		pause_button.SetButtonColor(IgnorePauseColor);

		Sound.Init(data);
		SpriteCommon.Init();

		stage = transform.Find("Stage").gameObject;
		drop_time = 0.1f;

		score_text = transform.Find("Score/text").GetComponent<CustomText>();
		score_text.Init();
		score_text.SetText("----");

		comb_obj = transform.Find("CombPoint").gameObject;
		comb_text = comb_obj.transform.Find("text").GetComponent<CustomText>();
		comb_text.Init();
		comb_number = comb_obj.transform.Find("number").GetComponent<CustomText>();
		comb_number.Init();
		comb_obj.gameObject.SetActive(false);

		fp = transform.Find("Field").GetComponent<FieldPuzzle>();
		fp.Init(this);

		wait_obj = transform.Find("Wait").gameObject;
		movie_button = wait_obj.transform.Find("MovieButton").GetComponent<ButtonObject>();
		movie_button.Init();
		WaitDisplayInit();
		wait_obj.gameObject.SetActive(true);

		truck_button = transform.Find("Truck").GetComponent<ButtonObject>();
		truck_button.Init();
		SetWagon(data.main_area, this, truck_button.transform.Find("contents").GetComponent<SpriteRenderer>());
		truck_button.gameObject.SetActive(true);

		cover_obj = transform.Find("CoverBg").gameObject;
		cover_obj.gameObject.SetActive(true);

		data.LoadPuzzleData();
		game_mode = eMode.WAIT;
		SetTimerSprite(game_mode);

		Sound.PlayBgm(Sound.BgmType.Field_9, true);
		Sound.SetBgmNormal();
	}

	private void WaitDisplayInit(){
		timer_text = wait_obj.transform.Find("MainTimer/text").GetComponent<CustomText>();
		timer_text.Init();

		sub_timer_text = wait_obj.transform.Find("Frame/before/text").GetComponent<CustomText>();
		sub_timer_text.Init();
	}

	private void Update() {
		UpdateDropPanel();
		UpdateDropPanelAnim();
		UpdateScoreText();
		CheckImpossible();
		UpdatePlayTime();
		UpdateTimer();
	}

	private void UpdateTimer(){
		if(game_mode == eMode.WAIT) {
			// WAIT_TIME and the 600 below have to stay in step with the 10*60 used by the gauge
			// functions.
			int seconds = Utils.ReminderTime(data.puzzle_data.time, WAIT_TIME);
			timer_text.SetText(""+Utils.SecToMinute(seconds));
			sub_timer_text.SetText(""+Utils.SecToMinute(seconds));

			remaining_time = Utils.ReminderTime(data.puzzle_data.time, 600.0f);
			gauge_sp.size = new Vector2(GetMainGaugeX(remaining_time), GAUGE_Y);
			gauge_design.size = new Vector2(GetDesignGaugeX(remaining_time), GAUGE_DESIGN_Y);

			// A stored ready flag of 1 skips the rest of the wait. A board made ready by the
			// countdown or by a video therefore survives a restart until SetPlay clears the flag.
			if(seconds <= 0 || data.puzzle_data.ready_flag == 1) {
				SetReady();
			} else {
				fp.SetMainDogState(game_mode);
				fp.SetBedActive(game_mode);
				timer_text.gameObject.SetActive(true);
				play_button.gameObject.SetActive(false);
			}

		}
	}

	private void SetReady() {
		game_mode = eMode.READY;
		data.SetPuzzleReady(1);
		data.Save();

		gauge_sp.color = GaugeFullColor;
		gauge_design.gameObject.SetActive(false);
		timer_text.gameObject.SetActive(false);
		play_button.gameObject.SetActive(true);
		
		fp.SetMainDogState(game_mode);
		fp.SetBedActive(game_mode);
		wait_obj.gameObject.SetActive(false);
	}

	private void UpdateDropPanel() {
		if(game_mode == eMode.READY || game_mode == eMode.PLAY) {
			if(!IsPanelComplete()) {
				DropPanel();
			}
		}
	}

	private void UpdateDropPanelAnim() {
		for(int i = 0; i < drop_panel.Count; i++) {
			//更新
			if(drop_panel[i] != null) {
				if(Utils.MoveTowards(drop_panel[i].transform, drop_pos[i], drop_time)) {
					if(drop_panel[i].drop_callback != null) {
						drop_panel[i].drop_callback();
						drop_panel[i].drop_callback = null;
						// Only a panel that has arrived and has a callback is removed here;
						// CheckRemovePanelList is the other way out.
						drop_panel.RemoveAt(i);
						drop_pos.RemoveAt(i);
					}
				}
			}
		}
	}

	private void CheckImpossible() {
		if(game_mode == eMode.PLAY) {
			// The board is judged only once every slot is filled, so a board mid-drop is never
			// called stuck.
			if(IsPanelComplete() && IsImpossible()) {
				Utils.Log("手詰まり");
				Sound.PauseBgm();
				Sound.PlaySe(Sound.SeType.Mission_Pickup);
				// Leaving PLAY keeps this check, the clock and new drops from running while the
				// shuffle coroutine waits.
				game_mode = eMode.SHUFFLE;
				GameObject pf = (GameObject)Resources.Load("Prefab/Puzzle/Shuffle");
				GameObject res = Instantiate(pf);
				Animation anim = res.GetComponent<Animation>();
				res.name = "Shuffle";
				Utils.Play(anim, "OpenShuffle");
				StartCoroutine("SetShuffle", res);
			}
		}
	}

	private IEnumerator SetShuffle(GameObject obj){
		comb_time = 0f;
		// A pending chain is awarded before the count is wiped below.
		if(comb_count > 1) {
			SetComboText(comb_count);
		}
		yield return new WaitForSeconds(2f);
		remove_list_ver.Clear();
		remove_list_hor.Clear();
		drop_panel.Clear();
		drop_pos.Clear();
		comb_count = 0;
		ClearPuzzle();
		SetPuzzle();
		DisplayAllPanel(obj);
	}

	public void DisplayAllPanel(GameObject obj){
		Panel panel = null;
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				int id = w + (MAX_HOR * h);
				panel = panel_list[id];
				panel.gameObject.SetActive(true);

				Animation anim = panel.GetComponent<Animation>();
				Utils.Play(anim, "PanelCreate");
				// Play resumes and the shuffle overlay is removed once the last board panel has
				// been shown.
				if(id == MAX_PANEL-1){
					game_mode = eMode.PLAY;
					Sound.PlaySe(Sound.SeType.Whistle_1);
					Sound.UnPauseBgm();
					if(obj != null){
						Destroy(obj.gameObject);
						obj = null;
					}
				}
			}
		}
	}

	private void UpdatePlayTime() {
		if(game_mode == eMode.PLAY) {
			// Time
			elapsed_time += Time.deltaTime;
			// play_time stops growing at the limit. It is static and is reset only in SetPlay.
			if(play_time < PLAY_TIME_LIMIT){
				play_time += Time.deltaTime;
			}

			if(elapsed_time >= 0.1f) {
				// The counter is reset rather than reduced, so each tick takes exactly 0.1 s off
				// the clock and any excess over 0.1 s is dropped.
				elapsed_time = 0f;
				// Timer
				remaining_time -= 0.1f;
				gauge_sp.size = new Vector2(GetMainGaugeX(remaining_time), GAUGE_Y);
				SetHurryUp();
				
				if(remaining_time <= 0f) {
					Sound.SetBgmPitch(1.0f);
					// Setting END before EndPuzzle stops later ticks from running the end again.
					game_mode = eMode.END;
					EndPuzzle();
				}

				// Each run refreshes comb_time to 1 s. When it runs out, a chain of two or more
				// awards its bonus and the count starts again.
				if(comb_time > 0f){
					comb_time -= 0.1f;
					if(comb_time <= 0f){
						comb_time = 0f;
						if(comb_count > 1) {
							SetComboText(comb_count);
						}
						comb_count = 0;
					}
				}
			}
		}
	}

	private void SetHurryUp(){
		// Under 8 s the music speeds up and the gauge turns to the limit colour.
		if(remaining_time < SPEEDUP_TIME){
			Sound.SetBgmPitch(1.2f);
			gauge_sp.color = GaugeLimitColor;
		}
		else{
			Sound.SetBgmPitch(1.0f);
			gauge_sp.color = GaugeFullColor;
		}
	}

	private void SetGame() {

		data.SetPuzzlePlayCount();
		data.Save();
		play_button.gameObject.SetActive(false);
		cover_obj.gameObject.SetActive(false);
		game_mode = eMode.SET;
		fp.SetMainDogState(game_mode);
		remaining_time = GAME_TIME;
		remove_list_ver.Clear();
		remove_list_hor.Clear();
		drop_panel.Clear();
		drop_pos.Clear();
		// Full width is set directly because GetMainGaugeX returns 0 in SET mode.
		gauge_sp.size = new Vector2(GAUGE_MAX, GAUGE_Y);
		Resetscore();
		comb_count = 0;
		ClearPuzzle();
		SetPuzzle();
	}

	private void SetPuzzle() {
		int id = 0;
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				Panel panel = Utils.Load("Prefab/Puzzle/Panel", stage.transform).GetComponent<Panel>();
				panel.Init(this, id);
				Utils.SetPosition(panel.transform, new Vector2(w * DEF_DIS + DEF_X, h * DEF_DIS + DEF_Y));

				panel.number = id;
				panel.SetOIL(id);
				panel_list[id] = panel;
				// Panels start hidden; DisplayPanel or DisplayAllPanel reveals them.
				panel.gameObject.SetActive(false);
				id++;
			}
		}
		matching = false;
	}

	private void ClearPuzzle() {
		int id = 0;
		Panel panel = null;
		// This also clears the overflow rows, all 72 slots, looked up by number.
		for(int h = 0; h < OVER_VER; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				panel = GetPanel(id);
				if(panel != null){
					Destroy(panel.gameObject);
					panel = null;
				}
				panel_list[id] = null;
				id++;
			}
		}
	}

	private void EndPuzzle() {
		Sound.SetBgmSmall();
		Sound.PlaySe(Sound.SeType.Whistle_2);
		for(int i = 0; i < fp.customer_list.Count; i++){
			fp.customer_list[i].SetState(Character.State.Stay);
			fp.customer_list[i].SetDir(Entity.Dir.Down);
			fp.customer_list[i].SetPose(CharacterParts.Pose.Stay_1);
			fp.customer_list[i].SetGraphics();
			fp.customer_list[i].SetExpireTime(-1f);
			Feels feels = fp.customer_list[i].transform.Find("feels").GetComponent<Feels>();
			if(feels != null) {
				Destroy(feels.gameObject);
				feels = null;
			}
		}
		pause_button.SetButtonColor(IgnorePauseColor);
		SetResult();
	}

	private void SetResult(){
		PuzzleResult obj = Utils.Load("Prefab/Puzzle/BlackWall", transform).GetComponent<PuzzleResult>();
		obj.name = "Result";

		obj.Init(reserved_score, this);
		obj.PlayResultAnimation();
		// No interstitial is set up after a round once a video has been watched, since play_video
		// is only ever set to true here.
		if(!play_video){
			data.InterstitialCount(5);
			AdManager.IgnoreInterstitialTimer();
			AdManager.LoadInterstitial();
		}
	}

	private float GetMainGaugeX(float time) {
		float a = 0f;
		float x = 0f;
		if(game_mode == eMode.WAIT){
			// The width grows as the passed time falls: 600 gives 0, and 0 gives full width.
			a = GAUGE_MAX/(10f*60f);
			x = GAUGE_MAX - a * time;
		}
		else if(game_mode == eMode.PLAY){
			// The width is 2.12 / 30 per second, so 15 s left gives 1.06. Modes other than WAIT
			// and PLAY give 0.
			a = GAUGE_MAX/30f;			//0.07066666
			x = a * time;
		}
		if(x < 0f) {
			x = 0f;
		}

		return x;
	}

	private float GetDesignGaugeX(float time) {
		float a = 0f;
		float x = 0f;
		if(game_mode == eMode.WAIT){
			a = GAUGE_DESIGN_MAX/(10f*60f);
			x = GAUGE_DESIGN_MAX - a * time;
		}

		if(x < 0f) {
			x = 0f;
		}

		return x;
	}

	private float GetSubGaugeX(float time) {
		float a = SUB_GAUGE_MAX/600f;
		float x = SUB_GAUGE_MAX - a * time;

		if(x < 0f) {
			x = 0f;
		}

		return x;
	}

	private Panel.eType GetRequestType() {
		// The upper bound is exclusive, so types run from 0 to 5.
		int type = Random.Range(0, 6);
		return (Panel.eType)type;
	}

	public Panel GetPanel(int _number) {
		Panel panel = null;
		for(int i = 0; i < panel_list.Length; i++) {
			// The last match wins. The result is null when no panel carries the number.
			if(panel_list[i] != null && panel_list[i].number == _number) {
				panel = panel_list[i];
			}
		}
		return panel;
	}

	public int GetPanelIndex(Panel[] _panels, int _number){
		int index = -1;
		for(int i = 0; i < _panels.Length; i++){
			if(_panels[i] != null && _panels[i].number == _number){
				index = i;
			}
		}
		return index;
	}

	public void ChangePanelList(int prev_number, int next_number) {
		Panel prev_panel = GetPanel(prev_number);
		Panel next_panel = GetPanel(next_number);
		int prev_index = GetPanelIndex(panel_list, prev_number);
		int next_index = GetPanelIndex(panel_list, next_number);
		// Both numbers must be present, or an index of -1 throws.
		panel_list[prev_index] = next_panel;
		panel_list[prev_index].number = prev_number;
		panel_list[next_index] = prev_panel;
		panel_list[next_index].number = next_number;
	}

	public void CheckThreeMacthHorizon() {
		int index = -1;
		List<int> remove_list = new List<int>();
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR-2; w++) {
				index = w+(MAX_HOR*h);
				// Starts already inside a recorded run are skipped. A run of four in columns 0-3
				// is then recorded once, not again as 1-3.
				if(IsRemoveIDHorizon(index)) continue;
				Panel A = GetPanel(index);
				Panel B = GetPanel(index+1);
				Panel C = GetPanel(index+2);
				if(IsPanelStay(A) && IsPanelStay(B) && IsPanelStay(C)) {
					if(A.type == B.type && A.type == C.type) {
						remove_list.Clear();
						for(int i = 0; i <= 2; i++) {
							remove_list.Add(index + i);
							matching = true;
						}
						CheckMoreMatchHorizon(remove_list, w);
					}
				}
			}
		}
	}

	private void CheckMoreMatchHorizon(List<int> list, int index){
		int num = list[2];
		int num2 = num+1;
		Panel C = GetPanel(num);
		// This bound keeps the extension inside the row. A run starting at column 0 can grow
		// through columns 3-5; a run starting at column 3 cannot grow.
		for(int w = index+2; w < 5; w++){
			Panel D = GetPanel(num2);
			if(IsPanelStay(D)){
				if(C.type == D.type){
					list.Add(num2);
					num2 += 1;
					continue;
				}
			}
			break;
		}
		// The list is copied because the caller clears and reuses it for the next run.
		List<int> clone = new List<int>(list);
		remove_list_hor.Add(clone);
	}

	public bool IsRemoveIDHorizon(int _id) {
		for(int h = 0; h < remove_list_hor.Count; h++) {
			for(int w = 0; w < remove_list_hor[h].Count; w++) {
				int id = remove_list_hor[h][w];
				if(id == _id) {
					return true;
				}
			}
		}
		return false;
	}

	public void CheckThreeMacthVertical() {
		int index = -1;
		List<int> remove_list = new List<int>();
		for(int h = 0; h < MAX_VER-2; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				index = w+(MAX_HOR*h);
				if(IsRemoveIDVertical(index)) continue;
				Panel A = GetPanel(index);
				Panel B = GetPanel(index+6);
				Panel C = GetPanel(index+6+6);
				if(IsPanelStay(A) && IsPanelStay(B) && IsPanelStay(C)) {
					if(A.type == B.type && A.type == C.type) {
						remove_list.Clear();
						for(int i = 0; i <= 2; i++) {
							remove_list.Add(index + (6*i));
							matching = true;
						}
						CheckMoreMatchVertical(remove_list, h);
					}
				}
			}
		}
	}

	private void CheckMoreMatchVertical(List<int> list, int index){
		int num = list[2];
		int num2 = num+(MAX_HOR);
		Panel C = GetPanel(num);
		// The bound matches the horizontal case, counted in rows. Each step up adds MAX_HOR to the
		// index.
		for(int h = index+2; h < 5; h++){
			Panel D = GetPanel(num2);
			if(IsPanelStay(D)){
				if(C.type == D.type){
					list.Add(num2);
					num2 += MAX_HOR;
					continue;
				}
			}
			break;
		}
		List<int> clone = new List<int>(list);
		remove_list_ver.Add(clone);
	}

	public bool IsRemoveIDVertical(int _id) {
		for(int h = 0; h < remove_list_ver.Count; h++) {
			for(int w = 0; w < remove_list_ver[h].Count; w++) {
				int id = remove_list_ver[h][w];
				if(id == _id) {
					return true;
				}
			}
		}
		return false;
	}

	private bool IsPanelStay(Panel _panel) {
		if(_panel != null && _panel.mode == Panel.eMode.STAY) {
			return true;
		}
		return false;
	}

	public int IsRemoveList() {
		int count = 0;
		count += remove_list_hor.Count;
		count += remove_list_ver.Count;
		return count;
	}

	public void RemovePanel() {
		Panel panel = null;
		for(int i = 0; i < remove_list_hor.Count; i++) {
			for(int j = 0; j < remove_list_hor[i].Count; j++) {
				int id = remove_list_hor[i][j];
				if(panel_list[id] != null) {
					Sound.PlaySe(Sound.SeType.Plus);
					panel = GetPanel(id);
					panel.SetOIL(100);
					panel.mode = Panel.eMode.MATCH;
					// Only the last panel of a run carries the reward, the point value and the
					// combo step. The others just play the match animation.
					if(j == remove_list_hor[i].Count-1){
						panel.match_panel = GetMatchItem(panel.type);
						panel.point = GetPoint(remove_list_hor[i].Count);
						SetCombCount(panel);
					}
					Animation anim = panel.GetComponent<Animation>();
					Utils.Play(anim, "PanelMatch");
				}
			}
			// Inner lists are emptied but stay in the outer list, so IsRemoveList still counts
			// them.
			remove_list_hor[i].Clear();
		}
		
		for(int i = 0; i < remove_list_ver.Count; i++) {
			for(int j = 0; j < remove_list_ver[i].Count; j++) {
				int id = remove_list_ver[i][j];
				if(panel_list[id] != null) {
					Sound.PlaySe(Sound.SeType.Plus);
					panel = GetPanel(id);
					panel.SetOIL(100);
					panel.mode = Panel.eMode.MATCH;
					if(j == remove_list_ver[i].Count-1){
						panel.match_panel = GetMatchItem(panel.type);
						panel.point = GetPoint(remove_list_ver[i].Count);
						SetCombCount(panel);
					}
					Animation anim = panel.GetComponent<Animation>();
					Utils.Play(anim, "PanelMatch");
				}
			}
			remove_list_ver[i].Clear();
		}
	}

	private int GetPoint(int value){
		// Points are run length minus two: three panels give 1, five give 3.
		return (value - 2);
	}

	private Panel.eMatch GetMatchItem(Panel.eType type){
		for(int i = 0; i < fp.customer_list.Count; i++){
			if(fp.customer_list[i].mode == CharacterPuzzle.eMode.IN){
				if(fp.customer_list[i].request_food == type){
					// Switching the customer to RESERVE keeps a second run of the same type from
					// going to the same customer. CreateCrepe later finds the customer by this
					// state.
					fp.customer_list[i].mode = CharacterPuzzle.eMode.RESERVE;
					return Panel.eMatch.CREPE;
				}
			}
		}
		return Panel.eMatch.TIMER;
	}

	public void CheckRemovePanelList(Panel _panel) {
		int find_id = drop_panel.IndexOf(_panel);
		if(find_id != -1) {
			drop_panel.RemoveAt(find_id);
			drop_pos.RemoveAt(find_id);
		}
	}

	public void CreatePanel(int _id) {
		int id = 0;
		// Only the column of _id matters; 20 and 2 both give column 2.
		if(_id < 6) {
			id = _id;
		} else {
			id = _id % 6;
		}
		
		int num = id + (MAX_PANEL);
		int y = 0;
		// IsEmptySpace is true while the slot is taken or is already a drop target, so this walks
		// up the overflow rows to the first free slot. Column 2 with slot 38 free gives num 38 and
		// y 0.
		while(IsEmptySpace(num)) {
			num += MAX_VER;
			y += 1;
		}
		Panel panel = Utils.Load("Prefab/Puzzle/Panel", stage.transform).GetComponent<Panel>();
		panel.Init(this, -1);
		// The panel spawns above the board, at row 6 + y. For column 2 and y 0: x = 2*0.17 - 0.41
		// = -0.07, and y = 6*0.17 - 0.72 = 0.30.
		Utils.SetPosition(panel.transform, new Vector2(id * DEF_DIS + DEF_X, y * DEF_DIS + DEF_Y + (6 * DEF_DIS)));

		panel.number = num;
		if(game_mode != eMode.PLAY) {
			panel.gameObject.SetActive(false);
		}
		panel_list[num] = panel;
	}

	private bool IsEmptySpace(int id) {
		if(panel_list[id] != null) {
			return true;
		}
		if(IsDropId(id)) {
			return true;
		}
		return false;
	}

	public void DropPanel() {
		for(int i = 0; i < panel_list.Length; i++) {
			if(panel_list[i] == null && !IsDropId(i)) {
				// A hole at slot i is filled from the slot one row above (i + 6), so a column
				// moves down at most one row per frame. Slot i itself stays null here; the panel
				// listed in drop_panel under number i is what stops another panel from claiming
				// it.
				int drop_id = i + MAX_VER;			//36+6=42
				Panel panel = GetPanel(drop_id);
				if(panel != null) {
					panel.SetDrop(i);
					drop_panel.Add(panel);
					Vector2 trans = new Vector2(panel.gameObject.transform.localPosition.x, panel.gameObject.transform.localPosition.y - DEF_DIS);
					drop_pos.Add(trans);
					panel.number = i;
					// This assumes the panel numbered drop_id sits at index drop_id. That holds
					// while every writer keeps number and index equal.
					panel_list[drop_id] = null;
				}
			}
		}
	}

	public bool IsDropId(int id) {
		for(int i = 0; i < drop_panel.Count; i++) {
			if(drop_panel[i].number == id) {
				return true;
			}
		}
		return false;
	}

	//全パネルが生成されているかどうか（パネルの消滅状態は考慮しない）
	private bool IsPanelComplete() {
		for(int h = 0; h < MAX_VER; h++) {
			for(int i = 0; i < MAX_HOR; i++) {
				int id = (h*6) + i;
				if(panel_list[id] == null) {
					return false;
				}
			}
		}
		return true;
	}

	public bool IsPanelAllStay(){
		for(int h = 0; h < MAX_VER; h++) {
			for(int i = 0; i < MAX_HOR; i++) {
				int id = (h*6) + i;
				if(panel_list[id] == null || (panel_list[id] != null && panel_list[id].mode != Panel.eMode.STAY)) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns true when no single swap of neighbours makes a row or column of three. Every slot
	/// from 0 to 35 must be filled, because IsQuickCheckThreeMacth reads .type without null checks.
	/// </summary>
	private bool IsImpossible(){
		Panel[] panels;
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				// A fresh clone for each trial keeps one trial swap from carrying into the next.
				panels = (Panel[])panel_list.Clone();
				int id = w + (MAX_HOR * h);
				// Cells in the right column are only tried against the cell above, and top-row
				// cells only against the cell to the right. Every other cell tries both.
				if(id % MAX_HOR == MAX_HOR-1){
					panels = ChangePanelUp(panels, id);
				} else if(id >= (MAX_VER-1)*MAX_HOR){
					panels = ChangePanelRight(panels, id);
				} else {
					panels = ChangePanelRight(panels, id);
					if(IsQuickCheckThreeMacth(panels)) {
						return false;
					}
					panels = (Panel[])panel_list.Clone();
					panels = ChangePanelUp(panels, id);
				}

				if(IsQuickCheckThreeMacth(panels)) {
					return false;
				}
			}
		}
		return true;
	}

	private Panel[] ChangePanelRight(Panel[] _panels, int id) {
		Panel[] panels = _panels;
		Panel A = panels [id];
		Panel B = panels [id+1];
		panels[id] = B;
		panels[id].number = id;
		panels[id+1] = A;
		panels[id].number = id+1;
		return panels;
	}

	private Panel[] ChangePanelUp(Panel[] _panels, int id) {
		Panel[] panels = _panels;
		Panel A = panels [id];
		Panel B = panels [id + MAX_VER];
		if(B != null){
			panels[id] = B;
			panels[id + MAX_VER] = A;
		}
		return panels;
	}

	private bool IsQuickCheckThreeMacth(Panel[] panels){
		int index = -1;
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR-2; w++) {
				index = w+(MAX_HOR*h);
				if(panels[index].type == panels[index+1].type && panels[index].type == panels[index+2].type) {
					return true;
				}
			}
		}
		
		for(int h = 0; h < MAX_VER-2; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				index = w+(MAX_HOR*h);
				// OVER_VER is 12, two rows up, so index 0 compares slots 0, 6 and 12.
				if(panels[index].type == panels[index+(MAX_HOR)].type && panels[index].type == panels[index+OVER_VER].type) {
					return true;
				}
			}
		}
		return false;
	}

	public void PlayPuzzle() {
		Sound.StopBgm();
		truck_button.gameObject.SetActive(false);
		SetGame();
		// The board is regenerated until at least one move exists, so play never starts on a dead
		// board.
		while(IsImpossible()){
			ClearPuzzle();
			SetPuzzle();
		}
		for(int i = 0; i < 3; i++) {
			fp.SetPuzzleCustomer();
		}
		fp.SetMainDogState(game_mode);
		StartCoroutine("DisplayPanel");
	}

	private IEnumerator DisplayPanel(){
		Panel panel = null;
		for(int h = 0; h < MAX_VER; h++) {
			for(int w = 0; w < MAX_HOR; w++) {
				if(w == 0 || w == 3){
					Sound.PlaySe(Sound.SeType.Character_Touch);
				}
				int id = w + (MAX_HOR * h);
				panel = panel_list[id];
				panel.gameObject.SetActive(true);

				Animation anim = panel.GetComponent<Animation>();
				Utils.Play(anim, "PanelCreate");
				yield return new WaitForSeconds(UpdateLimit);
			}
		}
	}

	public void SetPlay() {
		game_mode = eMode.PLAY;
		data.SetPuzzleReady(0);
		data.Save();
		play_time = 0f;
		tm.SetMode(TouchManager.SubMode);
		Sound.PlaySe(Sound.SeType.Whistle_1);
		Sound.PlayBgm(Sound.BgmType.puzzle_play, true);
		Sound.SetBgmNormal();
		SetTimerSprite(game_mode);
		pause_button.SetButtonColor(Color.white);

		GameObject pf = (GameObject)Resources.Load("Prefab/Puzzle/TextPlay");
		GameObject res = Instantiate(pf);
		Animation anim = res.GetComponent<Animation>();
		res.name = "PlayText";
		Utils.Play(anim, "SetPlay");
	}

	public bool IsMatching() {
		return matching;
	}

	private int GetScore(int value) {
		return (int)((value - 2) * (1.0f + (comb_count*COMB_BONUS)));
	}

	public void Setscore(int _score) {
		score += _score;
		score_text.SetText("" + score);
	}

	//リセット
	private void Resetscore() {
		score = 0;
		reserved_score = score;
		score_text.SetText("" + score);
	}

	private void IncreaseTime(float _time){
		remaining_time += _time;
		// Bonus time never pushes the clock past the 30 s start value.
		if(remaining_time > GAME_TIME){
			remaining_time = GAME_TIME;
		}
	}

	private void DisplayCombCount(Panel _panel) {
		if(comb_count > 1) {
			PuzzleCombo combo = Utils.Load("Prefab/Puzzle/Combo", stage.transform).GetComponent<PuzzleCombo>();
			combo.Init(comb_count);
			Utils.SetPosition(combo.transform, _panel.transform.localPosition);
			Animation anim = combo.GetComponent<Animation>();
			Utils.Play(anim, "PuzzleCombo");
		}
	}

	private void IncreaseCombTime() {
		comb_time = COMB_TIME;
	}

	private void SetCombCount(Panel _panel) {
		combo_last_panel = _panel;
		comb_count += 1;
		comb_time = COMB_TIME;
		DisplayCombCount(_panel);
	}

	public void CreateCrepe(Panel.eType _type, Vector2 pos, int point = 0) {
		PuzzleCrepe puzzle_crepe = Utils.Load("Prefab/Puzzle/PuzzleCrepe", transform).GetComponent<PuzzleCrepe>();
		Vector2 trans = new Vector2(0, 0);
		if(_type == Panel.eType.IGNORE) {
			// IGNORE-type crepes fly to the timer gauge and carry no customer and no points.
			trans = gauge_timer.transform.position;
			puzzle_crepe.Init(_type, trans, null, 0);
		} else {
			CharacterPuzzle customer = null;
			// Exactly three customers are scanned, and one of them must be RESERVE for this type;
			// otherwise customer stays null.
			for(int i = 0; i < 3; i++) {
				if(fp.customer_list[i].mode == CharacterPuzzle.eMode.RESERVE && fp.customer_list[i].request_food == _type) {
					customer = fp.customer_list[i];
					break;
				}
			}
			trans = customer.gameObject.transform.position;
			puzzle_crepe.Init(_type, trans, customer, point);
		}
		Utils.SetPosition(puzzle_crepe.transform, pos);

	}

	public bool IsChangePanel(int _number, Panel.eDir _dir) {
		Panel panel = null;
		switch(_dir) {
			case Panel.eDir.LEFT:
				panel = GetPanel(_number - 1);
				// From column 0, GetPanel(_number - 1) finds the last panel of the row below, so
				// the column test is what blocks the move.
				if(_number % MAX_HOR == 0 || panel == null) {
					return false;
				}
				break;

			case Panel.eDir.RIGHT:
				panel = GetPanel(_number + 1);
				// From column 5, _number + 1 is the first panel of the next row, so the column
				// test is what blocks the move.
				if(_number % MAX_HOR == MAX_HOR-1 || panel == null) {
					return false;
				}
				break;

			case Panel.eDir.UP:
				panel = GetPanel(_number + MAX_VER);
				if(_number >= (MAX_VER-1) * MAX_HOR || panel == null) {
					return false;
				}
				break;

			case Panel.eDir.DOWN:
				panel = GetPanel(_number - MAX_VER);
				if(_number < MAX_HOR || panel == null) {
					return false;
				}
				break;
		}
		//ドロップ中
		if(panel.mode != Panel.eMode.STAY) {
			return false;
		}
		return true;
	}

	public bool IsDropLine(int id) {
		int x = 0;
		if(id < MAX_HOR) {
			x = id;
		} else {
			x = id % MAX_HOR;
		}
		int num = 0;
		Panel panel = null;
		for(int h = 0; h < MAX_VER; h++) {
			// MAX_VER is used as the row stride here, which only works while it equals MAX_HOR.
			num = x + (h * MAX_VER);
			panel = GetPanel(num);
			if(panel == null) {
				return false;
			}
			// The panel at id itself may be in any mode. Every other cell in the column must be
			// present and STAY.
			if(num != id && panel.mode != Panel.eMode.STAY) {
				return false;
			}
		}
		return true;
	}

	public bool CanDrop(int id) {
		// This checks id and the slots below it, id/6 slots in all; id 20 checks 20, 14 and 8.
		int len = id/MAX_VER;
		for(int h = 0; h < len; h++) {
			int num = id - (MAX_VER*h);
			if(panel_list[num] == null && !IsDropId(num)){
				return true;
			}
		}
		return false;
	}
	
	public static bool IsPuzzleMode(){
		// IGNORE marks that no puzzle is active.
		return puzzle_instance != null && puzzle_instance.game_mode != eMode.IGNORE;
	}

	public void Pause() {
		if(game_mode == eMode.PLAY) {
			Sound.SetBgmSmall();
			Sound.PlaySe(0.2f, Sound.SeType.PopUp, Sound.SeType.Chime);
			// Pause is only allowed from PLAY; any other mode gets a beep.
			game_mode = eMode.PAUSE;
			SetTimerSprite(game_mode);
			GameObject pf = (GameObject)Resources.Load("Prefab/Puzzle/PuzzlePause");
			stage_blind = Instantiate(pf).gameObject;
			stage_blind.transform.parent = stage.transform;
			restart_button = stage_blind.transform.Find("button").GetComponent<ButtonObject>();
			restart_button.Init();
			pause_button.SetButtonColor(IgnorePauseColor);
		} else {
			Sound.PlaySe (Sound.SeType.Beep);
		}
	}

	public void Resume() {
		Field.ButtonDisabled(restart_button, false);
		SpriteRenderer count_sp = stage_blind.transform.Find("Count/sprite").GetComponent<SpriteRenderer>();
		SpriteRenderer shadow = count_sp.transform.Find("shadow").GetComponent<SpriteRenderer>();
		count_sp.gameObject.SetActive(true);
		StartCoroutine(CountDown(count_sp, shadow));
	}

	private IEnumerator CountDown(SpriteRenderer sp, SpriteRenderer shadow){
		int count = 3;
		// The countdown is three one-second steps. The mode stays PAUSE throughout, so the clock
		// stays frozen until _resume.
		for(int i = 0; i < 3; i++){
			Sound.PlaySe(Sound.SeType.Click);
			sp.sprite = SpriteCommon.GetPuzzlePause(i);
			shadow.sprite = sp.sprite;
			yield return new WaitForSeconds(1f);
			count -= 1;
			if(count <= 0){
				_resume();
			}
		}
	}

	private void _resume(){
		if(stage_blind != null) {
			Destroy(stage_blind.gameObject);
			stage_blind = null;
		}
		Sound.SetBgmNormal();
		game_mode = eMode.PLAY;
		SetTimerSprite(game_mode);
		pause_button.SetButtonColor(Color.white);
	}

	public static void PlayTimerAnim(){
		Sound.PlaySe(Sound.SeType.Gift);
		Animation anim = puzzle_instance.GetComponent<Animation>();
		Utils.Play(anim, "TimerExpansion");
		// This static method needs a live puzzle_instance.
		float time = GetBonusTime();
		puzzle_instance.IncreaseTime(time);
		puzzle_instance.gauge_plus.gameObject.SetActive(true);
		puzzle_instance.gauge_plus.size = new Vector2(puzzle_instance.GetMainGaugeX(puzzle_instance.remaining_time), GAUGE_Y);
		puzzle_instance.StartCoroutine("RemovePlusGuage");
	}

	private IEnumerator RemovePlusGuage(){
		yield return new WaitForSeconds(0.5f);
		puzzle_instance.gauge_plus.gameObject.SetActive(false);
	}

	//時間がかかるほどボーナスタイム減らす
	private static float GetBonusTime(){
		float a = 0.03f;
		// The bonus is 0.03 s for each second left under the 50 s limit. play_time 10 gives 1.2 s;
		// 50 or more gives 0.
		float time = a * (PLAY_TIME_LIMIT-play_time);
		if(time < 0f){
			time = 0f;
		}
		return time;
	}

	public static void ReLoadScene(Loading.Scene scene, int id = -1) {
		Sound.SetBgmNormal();
		Sound.PlayBgm(Sound.BgmType.Loading);
		UI.Finished();
		Sound.ResetSetting();
		Loading.Next(scene, id);
	}

	public void SetComboText(int combo) {
		RemoveHalo();
		Sound.PlaySe(Sound.SeType.Mission_Complete);
		comb_obj.gameObject.SetActive(true);
		comb_number.SetText("+" + GetComboBonus(combo));
		UpdateScore(GetComboBonus(combo));

		halo_left = Utils.Load("Prefab/Common/halo", comb_obj.transform);
		halo_right = Utils.Load("Prefab/Common/halo", comb_obj.transform);
		Utils.SetPosition(halo_left.transform, new Vector2(0f, 0.065f));
		Utils.SetPosition(halo_right.transform, new Vector2(0.855f, 0.065f));

		for(int i = 0; i < 2; i++){
			SpriteRenderer sr = halo_left.transform.Find("halo_" + (i+1)).GetComponent<SpriteRenderer>();
			sr.sortingOrder = 250 + i;
			sr.gameObject.layer = LayerMask.NameToLayer("Field");

			SpriteRenderer sr2 = halo_right.transform.Find("halo_" + (i+1)).GetComponent<SpriteRenderer>();
			sr2.sortingOrder = 250 + i;
			sr2.gameObject.layer = LayerMask.NameToLayer("Field");

			// The coroutine is started on each loop pass, but the isRunning guard lets only the
			// first one run. A newer combo text is still closed at that first one's deadline.
			StartCoroutine("EndComboText");
		}
	}

	public void _endComboText(){
		RemoveHalo();
		comb_obj.gameObject.SetActive(false);
		isRunning = false;
	}

	private void RemoveHalo(){
		if(halo_left != null){
			Destroy(halo_left.gameObject);
			halo_left = null;
		}
		if(halo_right != null){
			Destroy(halo_right.gameObject);
			halo_right = null;
		}
	}

	private IEnumerator EndComboText(){
		if(isRunning) yield break;
		isRunning = true;
		yield return new WaitForSeconds(2.0f);
		_endComboText();
	}

	private Color GetHaloColor() {
		Color c = new Color(0f, 0f, 0f, 0f);
		if(combo_last_panel.type == Panel.eType.STRAWBERRY) {
			c = new Color(0.8773585f, 0.3517711f, 0.3517711f, 0.8f);
		} else if(combo_last_panel.type == Panel.eType.BANANA) {
			c = new Color(224f / 255f, 0.8554049f, 90f / 255f, 0.8f);
		} else if(combo_last_panel.type == Panel.eType.GRAPE) {
			c = new Color(0.7239221f, 90f / 255f, 224f / 255f, 0.8f);
		} else if(combo_last_panel.type == Panel.eType.FISH) {
			c = new Color(90f / 255f, 0.8327076f, 224f / 255f, 0.8f);
		} else if(combo_last_panel.type == Panel.eType.MUSHROOM) {
			c = new Color(0.6456488f, 0.6603774f, 0.6011926f, 0.8f);
		} else if(combo_last_panel.type == Panel.eType.ORANGE) {
			c = new Color(0.8773585f, 0.5693436f, 0.2607245f, 0.8f);
		}
		return c;
	}

	public static void SetWagon(Data.AreaData.eArea area, Manager m, SpriteRenderer parent_sr){
		GameObject obj = PrefabData.GetUIWagon();
		Furniture furn = UnityEngine.Object.Instantiate(obj, parent_sr.transform, false).GetComponent<Furniture>();
		furn.name = obj.name;
		furn.Init(m, Furniture.Type.None);
		furn.SetSortList();
		Utils.SetPosition(furn.transform, new Vector2(0.08f, 0.08f));
		furn.CustomMask(SpriteMaskInteraction.None, LayerMask.NameToLayer("Field"), MaterialData.Type.UI);

		SpriteRenderer sr = furn.transform.Find("body").GetComponent<SpriteRenderer>();
		sr.sprite = SpriteCommon.GetUIWagon(area);
		// The wagon is drawn one order above its parent.
		Utils.SetOrderInLayer(furn.gameObject, parent_sr.sortingOrder + 1);
	}

	private int GetComboBonus(int combo){
		int value = 0;
		if(combo < 10){
			value = tCOMBO_COUNT[combo];
		} else {
			// Past the table, each extra combo adds 40: combo 12 gives 220 + 3*40 = 340. combo
			// must not be negative.
			value = tCOMBO_COUNT[9] + (combo-9) * 40;
		}
		return value;
	}

	public void CutWaitTime() {
		Field.ButtonDisabled(movie_button, false);
		AdManager.PlayVideo(PlayedVideo, PlayVideoFailed);
	}

	private void PlayedVideo(){
		play_video = true;
		data.SetPuzzleReady(1);
		data.Save();

		gauge_sp.size = new Vector2(GAUGE_MAX, GAUGE_Y);
		SetReady();
		Common.Smoke smoke = Common.Smoke.Create(play_button.transform.parent, play_button.transform.localPosition, BONUS_TIME);
		smoke.SetFieldMask(false);
		smoke.SetOrderInLayer(play_button.GetOrderInLayer() + 1);
		Sound.PlaySe(Sound.SeType.Smoke);
		AdManager.LoadVideo();
	}

	private void PlayVideoFailed(){
		Utils.Log("MainChange PlayVideoFailed");
		AdManager.LoadVideo();
		Field.ButtonEnabled(movie_button);
	}

	public void UpdateScore(int value) {
		reserved_score += value;
	}

	private void UpdateScoreText() {
		if(game_mode == eMode.PLAY && score != reserved_score) {
			score_elapsed_time += Time.deltaTime;
			// The score steps once every 0.05 s and only in PLAY, so pausing freezes the count-up.
			if(score_elapsed_time >= UpdateLimit) {
				score += ChangeValue();
				SetText(score);
				score_elapsed_time = 0f;
			}
		}
	}

	private int ChangeValue() {
		int dif = reserved_score - score;
		if(dif > 0){
			// The shown score moves a tenth of the gap per step, at least 1. A gap of 57 gives 5;
			// a gap of 7 gives 1.
			return dif < 10 ? 1 : dif/10;
		}else if(dif < 0){
			return dif > -10 ? -1 : dif/10;
		}

		return 0;
	}

	private void SetText(int value) {
		score_text.SetText("" + value);
	}

	private void SetTimerSprite(eMode mode){
		if(mode == eMode.PLAY){
			gauge_timer.sprite = SpriteCommon.GetPuzzleTimer(1);
		} else {
			gauge_timer.sprite = SpriteCommon.GetPuzzleTimer(0);
		}
	}

	//中断時にスコアをセーブする
	void OnApplicationQuit() {
		Utils.Log("[QUIT]");
		// Outside WAIT and SET, the wait start time is stored and saved when the app quits.
		if(game_mode != eMode.WAIT && game_mode != eMode.SET){
			data.WaitStartTime();
			data.Save();
		}
	}

	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus) {
			Utils.Log("[PAUSE]");
			if(game_mode != eMode.WAIT && game_mode != eMode.SET){
				data.WaitStartTime();
				data.Save();
			}
		}
	}

	public static void SetDisabledMode(){
		if(puzzle_instance != null){
			puzzle_instance.game_mode = PuzzleManager.eMode.IGNORE;
		}
	}

	public static bool IsPlayVideo(){
		return (puzzle_instance != null && puzzle_instance.play_video);
	}
}
