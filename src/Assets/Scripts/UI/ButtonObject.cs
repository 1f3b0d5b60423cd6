using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

//! ボタンの挙動
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(TouchEvent))]
[RequireComponent(typeof(Rigidbody2D))]
public class ButtonObject : MonoBehaviour {
	//! ボタンのスタイル
	public enum ButtonStyle : int {
		/// <summary>
		/// Values are explicit. Max is one past the last style, so a new style belongs just before
		/// it.
		/// </summary>
		None			= -1,	//　未決定
		Separate		= 0,	//　　 分離型
		Concate		= 1,	//　　 続結合型
		ConcateTerm	= 2,	//　　 終端結合型
		ArrowDown	= 3,
		ArrowUp		= 4,
		ArrowLeft	= 5,
		ArrowRight	= 6,
		PaletteNormal= 7,	//　　 パレット、通常状態（四角）
		PaletteExterior= 8,	//　　 パレット、外装コーティング選択中
		PaletteInterior= 9,	//　　 パレット、内装コーティング選択中
		SepareteOrange = 10,//　　 オレンジ
		SeparateMini = 11,	//    ミニ
		Max
	};

	//! ボタンのグループ分け
	public enum Group : int {
		/// <summary>
		/// Counted from 0 after None, so inserting a group changes the numbers of all later groups.
		/// </summary>
		None = -1,
		UIButtom,    //　UIボタン
		MainStatus,  //　項目ボタン一覧
		Skill,       //　スキル一覧ボタン
		Status,      //　ステータス表示上部ボタン
		Fridge,      //　冷蔵庫
		Harvest,     //　農業所
		Generic,     //　雑貨屋
		Hanger,		 //  ハンガー
		TabSet_1,    //  上部カテゴリ
		TabSet_2,    //  上部カテゴリ色種類
		Sales,       //  買い取ったもの一覧
		Max,
	};

	//! 機能の種類
	public enum Mode : int {
		None = -1,
		Drop,
		Button,
		Max,
	}

	public Mode mode = Mode.Drop;
	//! ボタンのスタイル
	public ButtonStyle style = ButtonStyle.Separate;

	//! ボタンのタイプ
	/*!
		いちおうついでに管理
	*/
	public enum Type : int {
		/// <summary>
		/// Values count up from 0 in declaration order. Adding a member anywhere but just before
		/// Max changes the number of every member after it.
		/// </summary>
		None = -1,
		ButtonMap,
		ButtonJobs,
		ButtonShop,
		ButtonCamera,
		ButtonFurniture,
		ButtonClothes,
		ButtonSettings,
		Lunch,			//　お昼項目USE
		SkillCooking,	//　追加調理
		SkillFlyer,		//　チラシ配り
		SkillHarvest,	//　農業
		AirPlane,		//　飛行機
		StatusFridge,	//　冷蔵庫
		Kitchen,		//　キッチンの中
		JobsFix,		//　選択店決定
		Flyer,			//　チラシ配り決定
		Harvest,		//　空港内インベントリ窓
		HarvestStrawberry,
		HarvestBanana,
		HarvestGrape,
		HarvestFish,
		HarvestMushroom,
		MapCountry,
		MapSeaside,
		MapTown,
		MapSpa,
		MapMountain,
		MapVilla,
		Plus,			//　＋ボタン
		ShopArrow,		//　雑貨屋⇔人気商品店
		ShopClothes,	//　雑貨屋を開く(服)
		ShopFurniture,	//　雑貨屋を開く(家具)
		FurnitureArrow,	//　家具⇔衣服(作業場)
		DeliveryBox,	//　宅配ボックス
		TabFurniture,	//	作業場タブボタン 家具
		ClothesArrow,	//　服または家具で切り替え
		TabClothes,		//	作業場タブボタン 服 
		TabArea,		//　アレンジタブ
		ClothesHanger,	//　ハンガー
		ClothesSetStock,//　倉庫から取り出す
		ClothesSetDressup,//後期手だけ
		ClothesSetOK,	//　決定
		ClothesFix,		//　最終決定
		Sales,			//　店売り窓
		SetFurniture,	//　作業場置く
		MakeoverSet,	//　家具セット
		MakeoverReset,	//　家具やり直し
		MakeoverRotate,	//　方向
		MakeoverPutBack,//　家具戻す
		MakeoverMove,	//　家具動かす(言葉の綾で回転+移動で再度移動状態にできる)
		MakeoverFinished,//　家具終了
		RunMakeover,	//　作業場「はじめる」ボタン
		SettingRemoveAds,//　広告を消す
		SettingDonate,  //　寄付する
		SettingTwitter, //　ツイッターを見に行く
		SettingMyGames, //　自分のゲームを見る
		SettingLanguage,//　言語設定
		SettingDetailClose,//　詳細設定を閉じる
		Purchase,       //　「広告でコインGET」ボタン
		PurchaseRestore,//　「広告無料のレシート復元」ボタン
		FixSales,		//　店売り
		CancelSales,	//　キャンセル
		RunPaint,		//　作業場「パーツカラー設定」ボタン
		PaintSet,		//　瓶置く
		PaintReset,     //　瓶を戻す
		PaintSelectPalette,	//パレットボタン
		PaintSelectWagon,	//配膳台ボタン
		PaintFinished,      //カラー決定
		CloseDelivery,		//宅配キャンセル
		AcceptDelivery,		//宅配OK
		WatchDeliveryVideo,	//宅配ビデオ
		CloseDeliveryVideo,	//宅配ビデオキャンセル
		ShowDeliveryVideo,	//空港窓宅配表示
		FixNextArea,		//ネクストエリア決定
		CancelNextArea,		//ネクストエリアキャンセル
		OpenMission,        //店に行く前のミッションを表示ボタン
		CloseMission,       //店に行く前のミッションを閉じるボタン
		CookingPriceBoard,  //料理のための＋ボタン
		Review,				//リロボタン
		SelectDog,			//ゾンビ犬ビデオ再生
		Recommend,			//フリップマシン登録ボタン
	 	Help,				//ヘルプボタン
		Gdpr, 				//GDPRボタン
		PrivacyPolicy,		//プライバシポリシーボタン
		CoinPresentOK,		//コイン配布OK
		CoinPresentCancel,	//コイン配布CANCEL
		MainChange,			//衣服メインに反映させる
		MainChangeMovie,	//衣服メインに反映させる動画再生
		MainChangeOK,		//衣服メインに反映させる実行
		MainChangeClose,	//衣服メインに反映させる画面閉じる
		OpenPuzzle,			//パズルのボタンを開く
		PuzzleStart,		//パズルスタート
		PuzzlePause,		//パズルポーズ
		PuzzleRestart,		//パズルからりスタート
		ShopReplacementVidoe,//商品取得の動画
		PuzzleCoinBag,		//パズルコイン袋表示
		PuzzleCoinDouble,	//パズルコイン2倍動画再生ツブ
		PuzzleFinish,		//パズル終了しました
		PuzzleWaitMovie,	//パズル直前の動画再生
		LevelBone,			//レベル骨
		FixWork,			//系統
		SelectWork,			//大阪
		PlusBone,			//骨足す
		OpenDig,			//穴を掘るのを表示
		DigStart,			//穴を掘るのを開始
		DigVideoDouble,		//穴掘る中の動画再生
		DigVideoShort,		//穴掘る中の動画再生
		DigGetBone,			//穴掘って取得した骨画面
		DrinkPlusBone,		//レクスを連れておくるのを追加
		MoveMakeoverController,//コントローラー移動
		OpenJobsPurchase,		//ジョブの課金画面を開いた
		CloseJobsPurchase,		//ジョブの課金画面を閉じた
		PurchaseCharacterHelp,	//電子書籍
		Max,
	};
	//! 背景が操作の上なのか下なのか
	public enum State : int {
		/// <summary>
		/// Convex is raised. Depression is pressed while the finger is down, and KeepDepression
		/// stays pressed after release.
		/// </summary>
		Convex = 0,
		Depression,			//凹
		KeepDepression,		//凹状態を保持
		Max,
	}
	// アニメーション名
	const string PushedAnim = "PushedButton";
	//! アニメーション
	Animation anim;
	//! 本体のSprite
	public SpriteRenderer sr;
	/// <summary>
	/// Filled in Init from the renderer's color at that moment; the Default methods restore these
	/// values.
	/// </summary>
	Color sr_color;
	//! ボタンのマーク
	public SpriteRenderer mark;
	Color mark_color;
	//! ボタン背景のスプライト
	public SpriteRenderer bg;
	Color bg_color;
	// ボタンマークのデフォルト位置
	float default_mark_pos;
	// ボタンの種類
	public Type type = Type.None;
	// 現在のボタンの状態
	public State state = State.Convex;
	//! レンダラのリスト
	List<Renderer> renderers = new List<Renderer>();
	// タッチイベント
	TouchEvent touch;
	// 当たり判定
	BoxCollider2D collider;
	//! グループ
	public Group group = Group.None;
	//! 初期ボタン
	public ButtonObject default_button;
	public int id = -1;

	//! 初期化
	public void Init() {
		// クラス取得
		anim = GetComponent<Animation>();
		// マーク取得
		if (mode == Mode.Drop) {
		}  else if (mode == Mode.Button && mark != null) {
			// Only Button mode with a mark records this; the Concate styles depend on it for the
			// raised mark position.
			default_mark_pos = mark.transform.localPosition.y;
		}
		// タッチイベント代入
		touch = GetComponent<TouchEvent>();
		// 当たり判定取得
		collider = GetComponent<BoxCollider2D>();

		//　レンダラリストを生成
		Utils.SetList<Renderer>(transform, renderers);

		// 押されたとき
		touch.ClickDown.AddListener( Depression );
		// 範囲外に指が外れたとき
		touch.ClickCancel.AddListener( Cancel );
		// クリックされたとき
		touch.ClickUp.AddListener( PushedUp );

		// 初期値を保存
		if (sr != null)
			sr_color = sr.color;
		if(mark != null)
			mark_color = mark.color;
		if(bg != null)
			bg_color = bg.color;
	}

	//! パレット専用の初期化
	public void PaletteInit(Color default_color) {
		// 初期の色で上塗り
		if (sr != null)
			sr.color = default_color;
		// 初期化
		Init();
		// 凹む動作をキャンセル
		touch.ClickDown.RemoveListener( Depression );
	}

	//! 凹むアニメーションを再生
	public void Depression() {
		// プッシュ状態をセット
		if (state == State.Convex) {
			// ボタンの状態を凹に
			state = State.Depression;

			// Drop mode needs an Animation holding the PushedButton clip; starting from its
			// current normalizedTime lets a quick press pick up where a release stopped.
			if (mode == Mode.Drop) {
				// マテリアルをアウトラインへ変更
				SetMaterial(MaterialData.Type.UIOutline);
				// プッシュアニメーション再生
				SetAnimation(PushedAnim, 1f, anim[PushedAnim].normalizedTime);
			}
			else if (mode == Mode.Button) {
				// SetSprite needs sr set, and mark set for the split and Concate styles.
				SetSprite();
			}
		} else if (state == State.KeepDepression) {
			//　何もしない
		}
	}
	//! 長押し状態から抜け出す場合はココ
	public void Convex() {
		// ボタンの状態を凸に
		state = State.Convex;

		// Playing at speed -1 from the current time rewinds the press animation instead of jumping
		// back to its start.
		if (mode == Mode.Drop) {
			// マテリアルを元に戻す
			SetMaterial(MaterialData.Type.UI);
			// 逆再生
			SetAnimation(PushedAnim, -1f, anim[PushedAnim].normalizedTime);
		}
		else if (mode == Mode.Button) {
			SetSprite();
		}
	}

	//! Unityのイベント
	public void PushedUp() {
		// KeepDepression makes later Depression calls do nothing and keeps Cancel from reverting,
		// so the button stays down until Convex is called.
		state = State.KeepDepression;
		// ボタンが押されたことをUIに伝える
		UI.PushedButton(this);
	}

	//! 範囲外に指が外れた場合のイベント
	public void Cancel() {
		// 元に戻す処理
		if (state == State.Depression)
			Convex();
	}

	//! 押された状態を保持
	public void SetKeepDepression() {
		// 押した状況を作る
		Depression();
		// Depression only changes a Convex button, so the state is forced here even if it was
		// already Depression.
		state = State.KeepDepression;
	
		// ボタンが押されたことをUIに知らせる
		UI.SetCurrentButton(group, this);
}

	//! 有効にする
	public void SetEnabled(bool enabled) {
		// Before Init the collider is null and this call changes nothing.
		if (collider != null)
			collider.enabled = enabled;
	}

	//! マテリアルを適用する
	void SetMaterial(MaterialData.Type material_type) {
		// Goes through every renderer gathered in Init, so children added later keep their old
		// material.
		foreach (var renderer in renderers) {
			MaterialData.SetMaterial(material_type, renderer);
		}
	}

	//! スプライトを変更
	void SetSprite() {
		// SpriteRendererにスプライトをセット
		sr.sprite = SpriteCommon.GetIconButton(state, style);

		// 長さ調整のためのふたつ連結はマークも移動させる
		if ( style == ButtonStyle.Separate || style == ButtonStyle.SeparateMini )
		{
			// 伸ばして・・
			float old = sr.size.y;
			// Pressing shrinks the height by 0.01 and the mark drops by the same 0.01; releasing
			// grows it by 0.01 and lifts the mark 0.01. The change is relative, so it only stays
			// balanced while presses and releases alternate.
			sr.size = new Vector2(sr.size.x, sr.size.y + (state == State.Convex? 0.01f : -0.01f));
			// ロゴマークは逆にずらす
			Vector2 mark_pos = new Vector2( mark.transform.localPosition.x,
											mark.transform.localPosition.y - (old - sr.size.y));
			Utils.SetPosition(mark.transform, mark_pos);

		}
		else if ( style == ButtonStyle.Concate || style == ButtonStyle.ConcateTerm )
		{
			// Unlike the split styles, these set an absolute position from default_mark_pos, so
			// repeated calls in one state do not add up.
			if (state == State.Convex) {
			//　ロゴを元に戻す
			Utils.SetPosition(mark.transform, new Vector2(mark.transform.localPosition.x, default_mark_pos));
			}
			else {
			//　ロゴを下げる
			Utils.SetPosition(mark.transform, new Vector2(mark.transform.localPosition.x, default_mark_pos - 0.01f));
			}
		}
		else if (style == ButtonStyle.PaletteNormal || style == ButtonStyle.PaletteInterior || style == ButtonStyle.PaletteExterior) {
			if(state == State.Convex)
			{
				// Height follows the sprite's pixel height: a 100 px sprite gives 1.6 units when
				// raised and 1.7 when pressed.
				sr.size = new Vector2(sr.size.x, sr.sprite.rect.size.y * 0.016f);
			}
			else
			{
				sr.size = new Vector2(sr.size.x, sr.sprite.rect.size.y * 0.017f);
			}
		}

	}

	//! Downメソッドを追加
	public void AddDown(UnityAction call) {
		// touch is only set in Init, so these Add methods must run after it.
		touch.ClickDown.AddListener( call );
	}
	//! Moveメソッドを追加
	public void AddMove(UnityAction call) {
		touch.ClickMove.AddListener( call );
	}
	//! Upメソッドを追加
	public void AddUp(UnityAction call) {
		touch.ClickUp.AddListener( call );
	}
	//! DragStartメソッドを追加
	public void AddDragStart(UnityAction call) {
		touch.DragStart.AddListener( call );
	}
	//! Dragメソッドを追加
	public void AddDrag(UnityAction call) {
		touch.Drag.AddListener( call );
	}
	//! DragEndメソッドを追加
	public void AddDragEnd(UnityAction call) {
		touch.DragEnd.AddListener( call );
	}
	//! Cancelメソッドを追加
	public void AddCancel(UnityAction call) {
		touch.ClickCancel.AddListener( call );
	}
	//! タッチ機能取得
	public TouchEvent GetTouchEvent() {
		return touch;
	}
	//! ストップ
	public void Stop() {
		anim.Stop();
	}
	//! アニメーションを再生
	public void SetAnimation(string name, float speed, float normalized_time) {
		Utils.Play(anim, name, speed, normalized_time);
	}

	//! ボタンの色の指定
	public void SetButtonColor(Color color) {
		if( sr != null )
			sr.color = color;
	}
	public void SetMarkColor(Color color) {
		if(mark != null)
			mark.color = color;
	}
	public void SetBgColor(Color color) {
		if(bg != null)
			bg.color = color;

	}
	//! デフォルト色に戻す
	public void DefaultButtonColor() {
		if (sr != null)
			sr.color = sr_color;
	}
	public void DefaultMarkColor() {
		if(mark != null)
			mark.color = mark_color;

	}
	public void DefaultBgColor() {
		if(bg != null)
			bg.color = bg_color;
	}


	//! タググループ同士の順番を返す
	public int GetOrderInLayer() {
		// Reads the mark's order, so mark must be assigned.
		return mark.sortingOrder;
	}

	public void SetButtonReversedY( bool reversed )
	{
		if( reversed )
		{
			this.gameObject.transform.localScale = new Vector2(1f, -1f * Mathf.Abs(this.gameObject.transform.localScale.x));
		}
		else
		{
			this.gameObject.transform.localScale = new Vector2(1f, Mathf.Abs(this.gameObject.transform.localScale.x));
		}
	}

	//! ボタンを押した時のマークを他の画像に変える
	public void SetMarkSprite( Sprite sprite )
	{
		this.mark.sprite = sprite;
	}

}
