/*
 * Caches shared sprites by path under Sprite/Common/. Init must run before any getter, as every
 * getter goes through the static instance. Each getter builds a path from its arguments, usually
 * enum names or numbers, and Load fetches it from Resources the first time and keeps it.
 * Language-specific images sit under Text/<language>/.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------------------------
// Sprites shared by the scenes, loaded from Resources on first use
//--------------------------------------------------------------------------------
public class SpriteCommon
{
	/// <summary>
	/// The names of these values are the file names that GetRankStars loads.
	/// </summary>
	public enum RankStars
	{
		BLACK,
		RED,
	}

	/// <summary>
	/// GetUiLevelStar uses these names as file names.
	/// </summary>
	public enum LevelStarType
	{
		NONE,
		ON,
	}

	const string Root = "Sprite/Common/";

	static SpriteCommon instance = null;

	/// <summary>
	/// Keyed by the path below Root, without the Root prefix.
	/// </summary>
	Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Calling it again keeps the existing instance and its cache.
	/// </summary>
	public static void Init()
	{
		if(instance == null)
		{
			instance = new SpriteCommon();
		}
	}

	static Sprite Load(string path)
	{
		Sprite sprite;
		// A missing sprite is stored as null too, so a wrong path returns null on every call
		// without going back to Resources.
		if(!instance.sprites.TryGetValue(path, out sprite))
		{
			sprite = Resources.Load<Sprite>(Root + path);
			instance.sprites[path] = sprite;
		}
		return sprite;
	}

	// 言語ごとの文字画像
	static Sprite LoadText(Data.eLang lang, string path)
	{
		// Enums give their names here: for a language value named L and the path Donate, this
		// loads Sprite/Common/Text/L/Donate.
		return Load("Text/" + lang + "/" + path);
	}

	//-------------------------------------------------
	// 食材・クレープ・ドリンク
	//-------------------------------------------------
	public static Sprite GetFood(Data.eFoodType type)
	{
		// GetFood and GetFoodUI take the same food type but read different folders, so the
		// in-world and UI images are separate files.
		return Load("Food/" + type);
	}

	public static Sprite GetFoodUI(Data.eFoodType type)
	{
		return Load("FoodUI/" + type);
	}

	public static Sprite GetCrepe(Data.eFoodType food, Crepe.Mode mode)
	{
		// The mode comes first in the path, Crepe/<mode>/<food>, each as its enum name.
		return Load("Crepe/" + mode + "/" + food);
	}

	public static Sprite GetItemCrepe(Data.eFoodType food)
	{
		return Load("ItemCrepe/" + food);
	}

	public static Sprite GetDrinkCup(Data.DrinkType type)
	{
		return Load("Drink/Cup/" + type);
	}

	public static Sprite GetDrinkContents(Data.DrinkType type)
	{
		return Load("Drink/Contents/" + type);
	}

	public static Sprite GetHarvestFish(int index)
	{
		return Load("HarvestFish/" + index);
	}

	//-------------------------------------------------
	// 感情・吹き出し
	//-------------------------------------------------
	public static Sprite GetFeel(Feels.Type type)
	{
		return Load("Feel/" + type);
	}

	public static Sprite GetBalloon()
	{
		return Load("Balloon");
	}

	//-------------------------------------------------
	// UI
	//-------------------------------------------------
	public static Sprite GetIconButton(ButtonObject.State state, ButtonObject.ButtonStyle style)
	{
		// Style is the folder and state the file, so each style needs one sprite per state.
		return Load("IconButton/" + style + "/" + state);
	}

	public static Sprite GetAreaIcon(Data.AreaData.eArea area)
	{
		return Load("AreaIcon/" + area);
	}

	public static Sprite GetUIWagon(Data.AreaData.eArea area)
	{
		return Load("UIWagon/" + area);
	}

	public static Sprite GetLockIcon()
	{
		return Load("LockIcon");
	}

	public static Sprite GetDevelepmentIcon()
	{
		return Load("DevelopmentIcon");
	}

	public static Sprite GetMemberIcon(int index)
	{
		return Load("MemberIcon/" + index);
	}

	public static Sprite GetStockIcon(Common.StockImage.Type type)
	{
		return Load("StockIcon/" + type);
	}

	public static Sprite GetFurnitureIcon(Furniture.Type type)
	{
		return Load("FurnitureIcon/" + type);
	}

	public static Sprite GetRequiredFurniture(Furniture.Type type)
	{
		return Load("RequiredFurniture/" + type);
	}

	public static Sprite GetClothesMask(Entity.Dir dir, int index)
	{
		// Folder by direction, then file by index: ClothesMask/<dir>/<index>.
		return Load("ClothesMask/" + dir + "/" + index);
	}

	public static Sprite GetRankStars(RankStars type)
	{
		return Load("RankStars/" + type);
	}

	public static Sprite GetUiLevelStar(LevelStarType type)
	{
		return Load("LevelStar/" + type);
	}

	public static Sprite GetPurchaseLED(int index)
	{
		return Load("PurchaseLED/" + index);
	}

	public static Sprite GetHelp(int index)
	{
		return Load("Help/" + index);
	}

	//-------------------------------------------------
	// ミッション
	//-------------------------------------------------
	public static Sprite GetMissionCheckMark(int onoff)
	{
		// onoff goes into the path as a number, so 1 loads Mission/CheckMark/1.
		return Load("Mission/CheckMark/" + onoff);
	}

	public static Sprite GetMissionItemBg(bool enabled)
	{
		// true loads ItemBg/1 and false loads ItemBg/0.
		return Load("Mission/ItemBg/" + (enabled ? 1 : 0));
	}

	public static Sprite GetMissionCategoryText(Data.eLang lang, Data.MissionData.CategoryType category)
	{
		return LoadText(lang, "Mission/" + category);
	}

	public static Sprite GetMissionItemText(Data.eLang lang, Data.MissionData.CategoryType category, int item_id)
	{
		// Item texts sit in a folder per category, next to the category's own image:
		// Mission/<category>/<item_id>.
		return LoadText(lang, "Mission/" + category + "/" + item_id);
	}

	//-------------------------------------------------
	// 文字画像
	//-------------------------------------------------
	public static Sprite GetLanguageText(Data.eLang lang)
	{
		return LoadText(lang, "Language");
	}

	public static Sprite GetDonateText(Data.eLang lang)
	{
		return LoadText(lang, "Donate");
	}

	public static Sprite GetRemoveAdsText(Data.eLang lang)
	{
		return LoadText(lang, "RemoveAds");
	}

	public static Sprite GetDevelopmentText(Data.eLang lang)
	{
		return LoadText(lang, "Development");
	}

	public static Sprite GetPixelFarmTitle(Data.eLang lang)
	{
		return LoadText(lang, "PixelFarmTitle");
	}

	public static Sprite GetHelpText(Data.eLang lang, int index)
	{
		return LoadText(lang, "Help/" + index);
	}

	//-------------------------------------------------
	// パズル・発掘
	//-------------------------------------------------
	public static Sprite GetPuzzlePanel(Panel.eType type)
	{
		return Load("Puzzle/Panel/" + type);
	}

	public static Sprite GetPuzzleCrepe(Panel.eType type)
	{
		return Load("Puzzle/Crepe/" + type);
	}

	/// <summary>
	/// The three puzzle getters share Panel.eType names across the Panel, Crepe and Feel folders.
	/// </summary>
	public static Sprite GetPuzzleFeel(Panel.eType type)
	{
		return Load("Puzzle/Feel/" + type);
	}

	public static Sprite GetPuzzleCombo(int number)
	{
		// One sprite per combo number, loaded by the number itself.
		return Load("Puzzle/Combo/" + number);
	}

	public static Sprite GetPuzzlePause(int index)
	{
		return Load("Puzzle/Pause/" + index);
	}

	public static Sprite GetPuzzleTimer(int index)
	{
		return Load("Puzzle/Timer/" + index);
	}

	public static Sprite GetDigPanel(int index)
	{
		return Load("Dig/Panel/" + index);
	}

	public static Sprite GetDigStamp(int index)
	{
		return Load("Dig/Stamp/" + index);
	}
}
