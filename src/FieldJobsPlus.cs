/*
 * Shows a room of candidate staff dogs for hire: Init picks up to FieldJobs.GetCandicateMax()
 * random ids from the given list, creates a dog for each, and counts current workers for pricing.
 * Tapping a dog toggles it as current_dog and shows its price above it; the OK button is enabled
 * only while the selected dog's price is affordable. Frame size and center come from the parent
 * FieldJobs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FieldJobsPlus : Field {
	FieldJobs field_jobs;
	protected ButtonObject ok_button = null;
	protected ButtonObject cancel_button = null;
	public CharacterJobsPlus current_dog;
	GameObject price_obj;
	public int current_worker_count;
	Furniture[] furniture_set = new Furniture[4];

	public FieldJobsPlus() {
	}

	public void Init( Manager m, List<int> unused, FieldJobs field ) {
		// Set first because SetCandicateParttime reads field_jobs.
		field_jobs = field;
		SetProperty(m);
		SetTerritory();
		Transform bg = GetDefaultTerritory().GetBg().transform;
		ok_button = bg.Find("ok_button").GetComponent<ButtonObject>();
		ok_button.Init();
		ButtonDisabled(ok_button, 0.4f, false);
		cancel_button = bg.Find("close_button").GetComponent<ButtonObject>();
		cancel_button.Init();
		cancel_button.SetEnabled(true);
		SetCandicateParttime(unused);
		SetFixUIScale();
		furniture_set[0] = SetRoomFurniture("Table_0");
		furniture_set[1] = SetRoomFurniture("Chair_2_1");
		furniture_set[2] = SetRoomFurniture("Chair_2_2");
		furniture_set[3] = SetRoomFurniture("Chair_2_3");
		// Counts workers with level above zero, and SetPrice uses this count to get the hire
		// price.
		current_worker_count = 0;
		for( int i=0; i<data.worker.Count; i++ ) {
			if( data.worker[i].level > 0 ) {
				current_worker_count += 1;
			}
		}
	}

	/// <summary>
	/// 次に飛び入り希望で来るスタッフをセットする
	/// </summary>
	void SetCandicateParttime(List<int> unused) {
		List<int> list = new List<int>();
		// Picks without repetition by removing each chosen id from the caller's list, so that list
		// shrinks; with a maximum of 3 and only two ids left, only two dogs appear.
		for( int i=0; i<field_jobs.GetCandicateMax() && unused.Count > 0; i++ ) {
			int index = UnityEngine.Random.Range(0, unused.Count);
			list.Add(unused[index]);
			unused.RemoveAt(index);
		}

		for( int i=0; i<list.Count; i++ ) {
			dogs.Add(CreateCharacter(list[i]));
		}
	}

	protected Furniture SetRoomFurniture(string name) {
		Furniture room = transform.Find(name).GetComponent<Furniture>();
		SetFurniture(room, false, true, GetTerritory(Territory.Type.Background));
		return room;
	}

	CharacterJobsPlus CreateCharacter( int id ) {
		CharacterJobsPlus character = CharacterJobsPlus.CreateJobsPlus(this, Character.Type.Dog, id);
		Territory ter = GetDefaultTerritory();
		character.SetTerritory(ter);
		character.SetSafetyTerritory(ter);
		Utils.SetPosition(character.transform, character.GetSafetyPoint(10));
		character.CorrectZPos();
		character.FieldCookingMask();
		character.SetGraphics();
		return character;
	}

	public override Territory GetDefaultTerritory() {
		return GetTerritory(Territory.Type.Background);
	}

	void Update() {
		FieldUpdate();
	}

	void SetPrice( Transform t ) {
		GameObject obj = (GameObject)Resources.Load("Prefab/Common/price");
		price_obj = Instantiate(obj, t, false);
		price_obj.name = obj.name;
		int need_coin = Price.BuyAddParttimer(current_worker_count);
		CustomText text = price_obj.transform.Find("text").GetComponent<CustomText>();
		text.Init();
		text.SetText(string.Empty + need_coin);
		// Equal coins are enough; only a shortfall turns the number red and keeps OK disabled.
		if( need_coin > m.data.coin ) {
			text.SetColor(Color.red);
			ButtonDisabled(ok_button, 0.4f, false);
		}
		else {
			ButtonEnabled(ok_button);
		}
	}
	
	void RemovePrice() {
		if( price_obj != null ) {
			Destroy(price_obj);
			price_obj = null;
		}
	}

	public virtual void TouchDogs( CharacterJobsPlus character ) {
		RemovePrice();
		// Tapping the selected dog again deselects it and disables OK; tapping another dog moves
		// the selection and its price tag.
		if( current_dog == character ) {
			Sound.PlaySe(Sound.SeType.Cancel);
			ButtonDisabled(ok_button, 0.4f, false);
			current_dog = null;
		}
		else {
			Sound.PlaySe(0.2f, new Sound.SeType[]{ Sound.SeType.Character_Touch, Sound.SeType.Dog });
			RemovePrice();
			current_dog = character;
			SetPrice(current_dog.transform);
		}
	}
	
	public override void Close( bool immediate=false ) {
		FixUI.RemoveFixScale(FixUI.BaseResultion, this.gameObject);
		// The price tag is parented to a dog inside this object, so destroying the object also
		// takes it; RemovePrice clears the reference as well.
		RemovePrice();
		Destroy( this.gameObject );
	}
	
	public override Vector2 GetFrameCenter() {
		return field_jobs.GetFrameCenter();
	}
	
	public override Vector2 GetFrameSize() {
		return field_jobs.GetFrameSize();
	}
}
