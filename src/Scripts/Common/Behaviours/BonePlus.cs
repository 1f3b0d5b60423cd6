/*
 * Keeps at most one bone window open: opening one destroys any other through the static instance.
 * SetLevel places it by a level-bone button, and SetDrink ties it to a drink being poured. Both go
 * through Open, which resets hold_time and sets the plus button's type. Update closes the window
 * after HoldLimit seconds, or, in drink mode, once the drink stops pouring.
 */
using UnityEngine;

//--------------------------------------------------------------------------------
// 骨を使う窓: 犬のレベル上げ (状態画面のレベル骨) と、注いでいるドリンクの仕上げ
//--------------------------------------------------------------------------------
public class BonePlus : MonoBehaviour
{
	// + を最後に押してからの時間: HoldLimit を過ぎると閉じる
	public static float hold_time;
	const float HoldLimit = 3f;

	static BonePlus instance = null;

	Manager m;
	ButtonObject button;			// レベル骨のボタン
	Data.AreaData.eArea area;
	int drink_id = -1;				// ドリンクに使うときの番号
	ButtonObject plus;
	CustomText text;

	void Open(Manager m, ButtonObject.Type plus_type)
	{
		if(instance != null && instance != this)
		{
			Destroy(instance.gameObject);
		}
		instance = this;
		this.m = m;
		hold_time = 0f;

		plus = transform.Find("plus").GetComponent<ButtonObject>();
		plus.type = plus_type;
		plus.Init();
		text = transform.Find("text").GetComponent<CustomText>();
		text.Init();
		UpdateUI();
	}

	// 状態画面の犬に骨をあげる
	public void SetLevel(Manager m, ButtonObject button, GameObject root)
	{
		this.button = button;
		Utils.SetPosition(transform, (Vector2)root.transform.InverseTransformPoint(button.transform.position));
		Open(m, ButtonObject.Type.PlusBone);
	}

	// 注いでいるドリンクを骨で仕上げる
	public void SetDrink(Manager m, Data.AreaData.eArea area, int id, Drink drink)
	{
		this.area = area;
		drink_id = id;
		Open(m, ButtonObject.Type.DrinkPlusBone);
	}

	void UpdateUI()
	{
		text.SetText("" + m.data.bone);
	}

	void Update()
	{
		hold_time += Time.deltaTime;
		// drink_id stays -1 in level mode, so the drink state is only checked for windows opened
		// by SetDrink.
		bool poured = drink_id != -1 && m.data.store_data[(int)area].drink[drink_id].state != Data.StoreData.Drink.eState.POURING;
		if(hold_time >= HoldLimit || poured)
		{
			Close();
		}
	}

	void Close()
	{
		if(button != null)
		{
			// In level mode, closing goes through DestroyUI, so UI.CancelLevelBone also runs for
			// the button.
			DestroyUI(button);
		}
		else
		{
			Destroy(gameObject);
			instance = null;
		}
	}

	void OnDestroy()
	{
		// A newer window may already be the instance, so it is cleared only when it is this one.
		if(instance == this)
		{
			instance = null;
		}
	}

	//-------------------------------------------------
	// ボタンから
	//-------------------------------------------------
	public static void UpdateUILevelUp()
	{
		if(instance != null)
		{
			instance.UpdateUI();
		}
	}

	public static void DestroyUI(ButtonObject bone)
	{
		if(instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
		UI.CancelLevelBone(bone, null);
	}

	public static void DrinkBonePlus()
	{
		// Needs a window opened by SetDrink, since it reads the instance's area and drink_id.
		Data data = instance.m.data;
		data.DecreaseBone(1);
		DrinkManager.Complete(data.store_data[(int)instance.area].drink[instance.drink_id]);
		data.Save();
		instance.Close();
	}
}
