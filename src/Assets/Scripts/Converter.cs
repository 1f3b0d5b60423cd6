public class Converter
{
	/// <summary>
	/// Each table is indexed by its enum's int value, so entry order must follow the enum
	/// declaration. A None of -1, or a value past the end, throws IndexOutOfRangeException.
	/// </summary>
	private static readonly string[] DirToStr = {
		"Down",   
		"Up",     
		"Left",   
		"Right",  
	};
	public static string DirStr( Entity.Dir dir )
	{
		return DirToStr[(int)dir];
	}

	private static readonly string[] DirSideToStr = {
		"Down",   
		"Up",     
		"Side",   
	};
	public static string DirSideStr( Entity.Dir dir )
	{
		// Entity.ConvertDir's result indexes this three-entry table, so it must lie in 0..2.
		return DirSideToStr[(int)Entity.ConvertDir(dir)];
	}

	private static readonly string[] CharacterToStr = {
		"Dog",	//!< 犬.
		"Rabbit",	//!< ウサギ.
		"Pig",	//!< ブタ.
		"Frog",	//!< カエル.
		"Mannequin",	//!< マネキン.
		"Cat",	//!< ネコ.
		"Sheep",	//!< ヒツジ.
		"Cow",	//!< ウシ.
		"Giraffe",	//!< キリン.
	};
	/// <summary>
	/// Character.Type.None is -1, which is not in the table, so it throws here.
	/// </summary>
	public static string CharacterStr( Character.Type type )
	{
		return CharacterToStr[(int)type];
	}

	private static readonly string[] PartsToStr = {
		"Tongue",	//!< 舌.
		"Mouth",	//!< 口.
		"Ear_L",	//!< 左耳.
		"Ear_R",	//!< 右耳.
		"EyeBrow_L",//!< 左眉.
		"EyeBrow_R",//!< 右眉.
		"Bangs",	//!< 前髪.
		"Head",		//!< 頭部.
		"Arm_L",	//!< 左腕.
		"Arm_R",	//!< 右腕.
		"Body",		//!< ボディ.
		"Foot_L",	//!< 左足.
		"Foot_R",	//!< 右足.
		"Tail",	//!< しっぽ.
		"ClothesHead",	//!< 服・頭.
		"ClothesTops",	//!< 服・トップス.
		"ClothesArm_L",	//!< 服・左腕.
		"ClothesArm_R",	//!< 服・右腕.
		"ClothesBottoms",	//!< 服・ボトムス.
		"ClothesFoot_L",	//!< 服・左足.
		"ClothesFoot_R",	//!< 服・右足.
	};
	/// <summary>
	/// Entries follow CharacterParts.Parts, body parts first and then clothes.
	/// </summary>
	public static string PartsStr( CharacterParts.Parts parts )
	{
		return PartsToStr[(int)parts];
	}

	private static readonly string[] PoseToStr = {
		"Stay_1",	//!< 停止.
		"Walk_1",	//!< 歩行.
		"Run_1",	//!< 走る.
		"Sitting_1",	//!< 座っている.
		"Stay_2",		//!< 停止.
		"Walk_2",		//!< 歩行.
		"Run_2",		//!< 走る.
		"Lunch_1",	//!< 食事中.
		"Sleep_1",	//!< 眠っている.
		"Carry_1",	//!< 落とし物を運ぶ.
		"Shower_1",	//!< シャワーを浴びる.
		"ShakeOff_1",	//!< ブルブル
		"Stay_3",		//!< 停止.
		"Walk_3",		//!< 歩行.
		"Run_3",		//!< 走る.
		"TelephoneStay_1",	//!< 電話機設置箇所で止まっている.
		"SwimmingWalk_1",	//!< 浮き輪で泳いでいる.
		"SwimmingStay_1",	//!< 浮き輪をつけて浮かんでいる.
		"Looking_1",		//!< ショーケースを覗いている.
		"Looking_2",		//!< ショーケースを覗いている.
	};
	/// <summary>
	/// The numbered variants are separate poses, each with its own place in CharacterParts.Pose.
	/// </summary>
	public static string PoseStr( CharacterParts.Pose pose )
	{
		return PoseToStr[(int)pose];
	}

	private static readonly string[] FurnitureToStr = {
		"Tv",	//!< テレビ.
		"Bed",	//!< ベッド.
		"Chair",	//!< チェア.
		"Carpet",	//!< カーペット.
		"Vehicle",	//!< 乗り物.
		"Shower",	//!< シャワー.
		"Fridge",	//!< 冷蔵庫.
		"Light",	//!< 照明.
		"Table",	//!< テーブル.
		"Accessory",	//!< アクセサリー.
	};
	public static string FurnitureStr( Furniture.Type type )
	{
		return FurnitureToStr[(int)type];
	}

	private static readonly string[] UIBottomContentsToStr = {
		"UIBottomController",	//!< 何もしていない状態.
		"UIBottomMainStatus",	//!< パラメータ表示.
		"UIBottomStatus",		//!< UIBottomMainStatusのサブ.
		"UIBottomMakeover",		//!< 模様替え.
		"UIBottomPaint",		//!< 塗装.
	};
	public static string UIBottomContentsStr( UIBottomContents.Type type )
	{
		return UIBottomContentsToStr[(int)type];
	}

	private static readonly string[] StatusToStr = {
		"Hunger",		//!<　空腹度.
		"Sleepiness",	//!<　眠気度.
		"Cleanliness",	//!<　清潔度.
	};
	public static string StatusStr( Data.CharacterData.eStatus type )
	{
		return StatusToStr[(int)type];
	}

	private static readonly string[] SkillToStr = {
		"Cooking",	//!<　料理.
		"Flyer",	//!<　ビラ配り.
		"Harvest",	//!<　収穫.
	};
	public static string SkillStr( Data.CharacterData.eSkillType type )
	{
		return SkillToStr[(int)type];
	}


	private static readonly string[] FieldToStr = {
		"Cooking",	//!<　料理アニメーション.
		"Flyer",	//!<　ビラ配りアニメーション.
		"HarvestStrawberry",//!<　イチゴの収穫.
		"HarvestBanana",	//!<　バナナの収穫.
		"HarvestGrape",		//!<　ブドウの収穫.
		"HarvestFish",		//!<　釣り.
		"HarvestMushroom",	//!<　キノコ収穫.
		"Map",	//!<　マップ.
		"Jobs",	//!<　ジョブ.
		"Shop",	//!<　ショップ.
		"Furniture",	//!<　家具設置.
		"Clothes",	//!<　服設置.
		"Setting",	//!<　設定.
		"Makeover",	//!</模様替え.
		"DressUp",	//!<　DRESSUP.
		"DressUpDog",	//!<　自分のDRESSUP.
		"JobsPlus",	//!<　ジョブ終了後のイルミネーション.
		"ShopOpening",	//!<　ショップ開店アニメーション.
		"Tutorial",	//!<　チュートリアル.
		"MainChange",	//!<　ペットを変える.
	};
	public static string FieldStr( Field.Type type )
	{
		return FieldToStr[(int)type];
	}

	/// <summary>
	/// Bike and BikeBasket each appear twice because two item types share each name. Deleting one
	/// entry shifts every later type onto the wrong string.
	/// </summary>
	private static readonly string[] ItemToStr = {
		"Catering",	//!<　出前.
		"Bike",	//!<　自転車.
		"Bike",	//!<　自転車.
		"BikeBasket",	//!<　自転車のかご.
		"BikeBasket",	//!<　自転車のかご.
		"Splashes",	//!<　水しぶき.
		"Flyers",	//!<　ビラ.
		"CookingBeater",	//!<　泡だて器.
		"Telephone",	//!<　電話機.
		"Basket",	//!<　バスケット.
		"DeliveryBox",	//!<　デリバリーボックス.
		"SwimmingWater",//!<　洪水エフェクト.
		"Dust",	//!<　ホコリ.
		"Crepe",	//!<　クレープ.
		"Pressure",		//!<　刃物など座れない.
		"Wine",	//!<　ワイン.
		"Sleepy",	//!<　眠気のマーク.
		"BurntedCrepe",	//!<　焦げてしまったクレープ.
		"Bouquet",	//!<　花束.
		"Present",	//!<　プレゼント.
		"ShallowWater",	//!<　歩いて通れる程度の浅い洪水エフェクト.
		"Cart",	//!<　カート.
		"Shovel",	//!<　スコップ
		"Drink",	//!<　飲み物
	};
	public static string ItemStr( Item.Type type )
	{
		return ItemToStr[(int)type];
	}

	private static readonly string[] NodeMotionToStr = {
		"Shower_0",	//!<　自分のシャワー.
		"Shower_1",	//!<　他のシャワー.
	};
	public static string NodeMotionStr( RouteNode.Motion motion )
	{
		return NodeMotionToStr[(int)motion];
	}

	/// <summary>
	/// Order follows Data.eLang. Data.SystemLang compares these codes case-insensitively with the
	/// culture's full name and two-letter name, so "zh-cn" matches the culture "zh-CN".
	/// </summary>
	private static readonly string[] LangToStr = {
		"en",		//!<　英語.
		"ja",		//!<　日本語.
		"zh-cn",		//!<　中国語-簡体字.
		"zh-tw",		//!<　中国語-繁体字.
		"ko",		//!<　韓国語.
		"de",		//!<　ドイツ語.
		"fr",		//!<　フランス語.
		"ru",		//!<　ロシア語.
		"it",		//!<　イタリア語.
		"es",		//!<　スペイン語.
		"th",		//!<　タイ語.
	};
	public static string LangStr( Data.eLang lang )
	{
		return LangToStr[(int)lang];
	}

	/// <summary>
	/// The entries are indexed by Speech.TextPattern. Inserting one anywhere but the end moves
	/// every later pattern onto another text.
	/// </summary>
	private static readonly string[] TextPatternToStr = {
		"WELCOME",		//!<　いらっしゃいませ！.
		"OK!",		//!<　わかった！.
		"GOOD!",		//!<　いいね！.
		"DELIVERY",		//!<　お待たせ！.
		"BYE",		//!<　またねー.
		"YUMMY",		//!<　おいしー！.
		"AWESOME",		//!<　すごーい！.
		"YUM YUM",		//!<　もぐもぐ.
		"HERE YOU ARE",		//!<　はい、どーぞ.
		"TAKE YOUR TIME",		//!<　ゆっくりしていってね.
		"HELLO",		//!<　こんにちは.
		"HI",		//!<　やぁ.
		"HEY",		//!<　やあ.
		"READY",		//!<　準備OK.
		"SEE YOU",		//!<　またね.
		"WHAT'S UP",		//!<　おっす.
		"THANKS",		//!<　ありがとう.
		"THANK YOU",		//!<　ありがとうだワン.
		"NO WAY",		//!<　無理です！.
		"CAN'T TAKE",		//!<　できない！.
		"DON'T LIKE",		//!<　すかんぴん.
		"FULL",		//!<　お腹いっぱい！.
		"ZZZ",		//!<　ぐー.
		"I'M GOING",		//!<　今から行ってくるよ.
		"SEE YOU LATER",		//!<　すぐに戻ります.
		"I'M BACK",		//!<　戻ってきました.
		"OMG",		//!<　オーマイガー！.
		"OOPS",		//!<　あっ！.
		"SMELLY",		//!<　うっ！.
		"SLEEPY",		//!<　眠い.
		"HUNGRY",		//!<　お腹空いた.
		"WOW",		//!<　ワオ！.
		"HAPPY",		//!<　うきうき！.
		"WHAT'S HAPPENED",		//!<　もー、なんなのー？.
		"CAN'T WAIT",		//!<　待ちきれないよー.
		"LET'S GO",		//!<　さぁ行こう！.
		"LET'S GET STARTED",		//!<　さぁ、はじめよう！.
		"LET'S TRY!",		//!<　やってみよう！.
		"I DID IT!",		//!<　やったー！.
		"NEW SHOP OPENING!",		//!<　新しいお店が開店したよ！.
		"TUTORIAL FINISHED",		//!<　たくさんのお客さんが集まりました！.
		"CM",		//!<　CM.
		"ADS",		//!<　ぜひご賞味あれ.
		"CHANGED!",		//!<　着替えたよ.
		"I'M THE OWNER",		//!<　私はオーナーだよ.
		"NO GOOD",		//!<　だめだよー.
		"FINISHED",		//!<　フィニッシュ！！.
		"ONE MORE",		//!<　もう一回.
	};
	public static string TextPatternStr( Speech.TextPattern pattern )
	{
		return TextPatternToStr[(int)pattern];
	}
}
