/*
 * Shows a purchase panel with three buttons for buyable workers, covering purchase slots 4, 5 and
 * 6 of the save data. These slots map to buttons 0, 1 and 2 and to the PANDA, POLAR_BEAR and
 * RED_PANDA characters. Init wires the buttons and price texts, greys out slots already bought,
 * spawns a preview character for each slot not yet bought, and then poses them through Post. A
 * failed purchase raises its button again, and Close hands control back to the owning FieldJobs.
 */
using UnityEngine;

public class FieldJobsPurchase : FieldJobsPlus
{
	public enum PurchaseWorkerID
	{
		NONE = -1,
		PANDA = 10,
		POLAR_BEAR = 11,
		RED_PANDA = 12,
		MAX = 3,
	}
	public const int PURCHASE_MAX = 3;

	private	FieldJobs jobs;

	protected ButtonObject close_button;
	protected ButtonObject[] purchase_button = new ButtonObject[PURCHASE_MAX];
	private CustomText[] prices = new CustomText[PURCHASE_MAX];

	/// <summary>
	/// Preview characters for unbought workers; each one is also added to dogs, so Post and
	/// FieldUpdate handle it like any other character.
	/// </summary>
	public System.Collections.Generic.List<CharacterJobsPlus>	purchase_chara = new System.Collections.Generic.List<CharacterJobsPlus>();

	public void Init(Manager m, FieldJobs _jobs)
	{
		jobs = _jobs;
		SetProperty(m);
		SetTerritory();
		SetFixUIScale();

		close_button = transform.Find("Background/Bg/close_button").GetComponent<ButtonObject>();
		close_button.Init();
		// The loop fills prices by loop index i, but _purchasedButton reads it by button.id, so
		// each purchase_button_i must carry id i.
		for(int i=0; i < PURCHASE_MAX; i++)
		{
			purchase_button[i] = transform.Find("purchase_button_"+i).GetComponent<ButtonObject>();
			purchase_button[i].Init();
			prices[i] = this.SetPriceText(purchase_button[i]);
		}
		// Runs after the loop because _purchasedButton reads prices, and SetCandicateParttime must
		// run before Post so the new characters get posed.
		SetPurchasedButton();
		SetCandicateParttime();
		Post();
	}

	protected override void Post()
	{
		// Pins every character in dogs to a fixed spot in the standing pose instead of leaving it
		// to wander.
		for(int i=0; i < this.dogs.Count; i++)
		{
			this.dogs[i].SetTerritory(GetDefaultTerritory());
			(this.dogs[i] as CharacterJobsPlus).SetFixedPos();
			this.dogs[i].SetState(Character.State.None);
			this.dogs[i].StopAnimation(CharacterParts.Pose.Stay_1);
		}

		Sound.PlaySe(Sound.SeType.Dog);
	}

	#region BUTTON
	private void SetCandicateParttime()
	{
		// A slot value of 0 means not yet bought, so a preview is spawned; SetPurchasedButton
		// treats 1 as bought.
		if(data.purchase[4] == 0)
		{
			var chara = CreateCharacter((int)PurchaseWorkerID.PANDA);
			dogs.Add(chara);
			purchase_chara.Add(chara);
		}
		if(data.purchase[5] == 0)
		{
			var chara = CreateCharacter((int)PurchaseWorkerID.POLAR_BEAR);
			dogs.Add(chara);
			purchase_chara.Add(chara);
		}
		if(data.purchase[6] == 0)
		{
			var chara = CreateCharacter((int)PurchaseWorkerID.RED_PANDA);
			dogs.Add(chara);
			purchase_chara.Add(chara);
		}
	}

	private CharacterJobsPlus CreateCharacter(int id)
	{
		var chara = CharacterJobsPlus.CreateJobsPlus(this, Character.Type.Dog, id);
		var terri = GetDefaultTerritory();
		chara.SetTerritory(terri);
		chara.SetSafetyTerritory(terri);
		Utils.SetPosition(chara.transform, chara.GetSafetyPoint(10));
		chara.CorrectZPos();
		chara.FieldCookingMask();
		chara.SetGraphics();
		return chara;
	}

	void Update()
	{
		FieldUpdate();
	}

	public override void Close(bool immediate = false)
	{
		// When jobs is set, its change, plus and purchase buttons are re-enabled before this panel
		// is destroyed.
		if(jobs != null)
		{
			jobs.SetChangeEnabled();
			jobs.SetPlusEnabled();
			jobs.SetPurchaseEnabled();
		}

		FixUI.RemoveFixScale(FixUI.BaseResultion, this.gameObject);
		Destroy(this.gameObject);
	}

	public void SetPurchasedButton()
	{
		ButtonObject button = null;
		if(data.purchase[4] == 1)
		{
			button = purchase_button[0];
			_purchasedButton(button);
		}
		if(data.purchase[5] == 1)
		{
			button = purchase_button[1];
			_purchasedButton(button);
		}
		if(data.purchase[6] == 1)
		{
			button = purchase_button[2];
			_purchasedButton(button);
		}
	}

	private void _purchasedButton(ButtonObject button)
	{
		// A pressed look, a disabled button and the price text at half alpha together mark the
		// slot as owned.
		button.Depression();
		Field.ButtonDisabled(button, 0.3f, false);
		var c = prices[button.id].GetColor();
		prices[button.id].SetColor(new Color(c.r, c.g, c.b, 0.5f));
	}

	private CustomText SetPriceText(ButtonObject button)
	{
		var text = button.mark.transform.Find("text").GetComponent<CustomText>();
		text.Init();
		// Any id other than 0 to 2 keeps the dash placeholder.
		var price = "----";
		if(button.id == 0)		price = Purchaser.price[4];
		else if(button.id == 1) price = Purchaser.price[5];
		else if(button.id == 2) price = Purchaser.price[6];
		text.SetText(price);
		return text;
	}

	public void FailurePurchase(UnityEngine.Purchasing.PurchaseFailureReason failureReason, Purchaser.eTYPE _type)
	{
		ButtonObject button = null;
		if(_type == Purchaser.eTYPE.PANDA) 			button = purchase_button[0];
		else if(_type == Purchaser.eTYPE.POLAR_BEAR) button = purchase_button[1];
		else if(_type == Purchaser.eTYPE.RED_PANDA)	button = purchase_button[2];
		// Pops the matching button back up so the purchase can be tried again.
		button.Convex();
	}

	#endregion
}
