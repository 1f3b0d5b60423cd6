using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FieldMainChange : Field {
	FieldJobs jobs;
	static FieldMainChange instance;
	CharacterMainChange current;
	protected ButtonObject ok_button = null;
	protected ButtonObject close_button = null;
	protected ButtonObject video_button = null;
	GameObject halo;

	public FieldMainChange() {
	}

	public void Init( Manager m, FieldJobs _jobs ) {
		SetProperty(m);
		SetTerritory();
		SetFixUIScale();
		jobs = _jobs;
		instance = this;
		ok_button = transform.Find("Background/Bg/ok_button").GetComponent<ButtonObject>();
		ok_button.Init();
		SetEnterButton();
		close_button = transform.Find("Background/Bg/close_button").GetComponent<ButtonObject>();
		close_button.Init();
		close_button.SetEnabled(true);
		video_button = transform.Find("Background/Bg/movie_button").GetComponent<ButtonObject>();
		video_button.Init();
		SetVideoEnabled( IsVideoFlag() );
		main_dog = CharacterMainChange.CreateDog(this, Character.Type.Dog, data.main_id);
		main_dog.AddClothesHead(data.worker[main_dog.id].clothes.head);
		main_dog.AddClothesTops(data.worker[main_dog.id].clothes.tops);
		main_dog.AddClothesBottoms(data.worker[main_dog.id].clothes.bottoms);
		main_dog.SetGraphics();
		main_dog.FieldCookingMask();
		Post();
	}
	
	protected override void Post() {
		main_dog.SetTerritory(GetDefaultTerritory());
		(main_dog as CharacterMainChange).SetFixedPos();
		SetCurrent(main_dog as CharacterMainChange);
		main_dog.SetDesignedSpeech(Speech.TextPattern.OWNER, 2.0f);
		Sound.PlaySe(Sound.SeType.Dog);
		SetDogList();
	}
	
	public override Territory GetDefaultTerritory() {
		return GetTerritory(Territory.Type.Anonymous);
	}

	void Update() {
		FieldUpdate();
	}

	void SetDogList() {
		dogs.Clear();
		for( int i=0; i<5; i++ ) {
			for( int j=0; j<data.store_data[i].visit_parttimer.Count; j++ ) {
				int _id = data.store_data[i].visit_parttimer[j];
				AddParttime(_id);
			}
		}
	}

	void AddParttime(int worker_id) {
		CharacterMainChange character = CharacterMainChange.CreateDog(this, Character.Type.Dog, worker_id);
		character.SetTerritory(GetTerritory(Territory.Type.FieldOutside));
		Utils.SetPosition(character.transform, character.GetSafetyPoint(10));
		Clothes.Set clothes = data.worker[worker_id].clothes;
		character.AddClothesHead(clothes.head);
		character.AddClothesTops(clothes.tops);
		character.AddClothesBottoms(clothes.bottoms);
		character.FieldCookingMask();
		character.SetGraphics();
		dogs.Add(character);
	}

	public bool IsCurrent( CharacterMainChange character ) {
		return (current == character);
	}

	void SetCurrent( CharacterMainChange character ) {
		current = character;
	}

	public void LeaveStand( CharacterMainChange character ) {
		if( IsCurrent(character) ) {
			SetCurrent(null);
			SetEnterButtonEnabled(false);
		}
	}

	public void EnterStand( CharacterMainChange character ) {
		if( current != null ) {
			current.route = null;
			current.ReleaseNode();
			current.SetTerritory(GetTerritory(Territory.Type.FieldOutside));
			current.SetPurposePos(Target.Purpose.AnonymousConnectExit, Route.SpecificID.ID_1);
			current.SetPurpose(Target.Purpose.AnonymousExit, Route.SpecificID.ID_1);
		}
		SetCurrent(character);
		current.SetPurpose(Target.Purpose.AnonymousEnter, Route.SpecificID.None, true);
		if( data.main_change == 1 && current.id != data.main_id ) {
			SetEnterButtonEnabled(true);
		}
		else {
			SetEnterButtonEnabled(false);
		}
	}

	void SetEnterButton() {
		if( IsVideoFlag() ) {
			ok_button.SetEnabled(true);
			ButtonEnabled(ok_button);
			SetEnterButtonEnabled(false);
		}
		else {
			ok_button.SetEnabled(false);
			ButtonDisabled(ok_button, false);
		}
	}

	void SetEnterButtonEnabled( bool on_off ) {
		ok_button.SetEnabled(on_off);
		if( on_off ) {
			ButtonEnabled(ok_button);
		}
		else {
			ButtonDisabled(ok_button, 0.4f, false);
		}
	}

	void SetCloseButtonEnabled( bool on_off ) {
		close_button.SetEnabled(on_off);
		if( on_off ) {
			ButtonEnabled(close_button);
		}
		else {
			ButtonDisabled(close_button, 0.4f, false);
		}
	}

	public override void Close( bool immediate=false ) {
		if( jobs != null ) {
			jobs.SetChangeEnabled();
			jobs.SetPlusEnabled();
			jobs.SetPurchaseEnabled();
		}
		FixUI.RemoveFixScale(FixUI.BaseResultion, this.gameObject);
		Destroy(this.gameObject);
	}

	public void SetNewMainDog() {
		UI._disabledUIBottomContents();
		TouchEvent glass = jobs.transform.Find("bg_filter").GetComponent<TouchEvent>();
		if( glass != null ) {
			m.tm.RemoveAllScreenTouchEvent(glass);
		}
		SetEnterButtonEnabled(false);
		SetCloseButtonEnabled(false);
		data.SetMainChange(0);
		int main_id = data.main_id;
		int current_id = current.id;
		data.SetMainCharaId(current_id);
		Data.AreaData.eArea area = Data.AreaData.eArea.NONE;
		for( int i=0; i<5; i++ ) {
			for( int j=0; j<data.store_data[i].visit_parttimer.Count; j++ ) {
				if( data.store_data[i].visit_parttimer[j] == current_id ) {
					area = (Data.AreaData.eArea)i;
					for( int k=0; k<3; k++ ) {
						if( data.store_data[i].plates[k].use_chara == current_id ) {
							data.SetUseKitchen(i, k, -1);
						}
					}
					break;
				}
			}
		}
		data.SetState(main_id, ParttimeManager.eState.NONE);
		data.SetState(current_id, ParttimeManager.eState.NONE);
		data.SetWorkPlace(main_id, Data.ePlace.WORK_AREA);
		data.SetWorkPlace(current_id, Data.ePlace.WORK_AREA);
		jobs.ClearAllPreparing();
		data.SetWorkMainChange(main_id);
		data.Save();
		jobs.SetNewMainDog(area, main_id, current_id);
		current.SetDesignedSpeech(Speech.TextPattern.OWNER, 2.0f);
		halo = Utils.Load("Prefab/Common/halo", current.transform);
		Utils.SetPosition(halo.transform, new Vector2(0.0f, 0.26f));
		Utils.SetOrderInLayer(halo, current.GetParts(CharacterParts.Parts.Body).GetComponent<SpriteRenderer>().sortingOrder - 1);
		Utils.SetLayer(halo, LayerMask.NameToLayer("Field"));
		Sound.PlaySe(Sound.SeType.Mission_Pickup);
		StartCoroutine(DestroyHalo());
	}

	IEnumerator DestroyHalo() {
		yield return new WaitForSeconds(1.0f);
		Sound.PlaySe(Sound.SeType.Dog);
		yield return new WaitForSeconds(1.0f);
		if( halo != null ) {
			Destroy(halo);
		}
		SetLoading(Loading.Scene.Wagon, (int)data.main_area);
	}

	public void WatchChangerMovie() {
#if UNITY_EDITOR
		PlayedVideo();
#else
		AdManager.PlayVideo(PlayedVideo, PlayVideoFailed);
#endif

	}

	public void SetVideoEnabled( bool on_off ) {
		if( on_off ) {
			ButtonDisabled(video_button, false);
		}
		else {
			ButtonEnabled(video_button);
		}
	}

	bool IsVideoFlag() {
		bool flag = false;
		if( data.main_change == 1 ) {
			flag = true;
		}
		return flag;
	}

	public override void PlayedVideo() {
		data.SetMainChange(1);
		data.Save();
		SetVideoEnabled(IsVideoFlag());
		SetEnterButton();
		if( current != null && current.id != data.main_id ) {
			SetEnterButtonEnabled(true);
		}
		else {
			SetEnterButtonEnabled(false);
		}

		Common.Smoke smoke = Common.Smoke.Create(ok_button.transform.parent, (Vector2)ok_button.transform.localPosition, 1.5f);
		smoke.SetFieldMask(false);
		smoke.SetOrderInLayer(ok_button.GetOrderInLayer() + 1);

		Sound.PlaySe(Sound.SeType.Smoke);

		AdManager.LoadVideo();
	}

	void PlayVideoFailed() {
		Utils.Log("MainChange PlayVideoFailed");
		AdManager.LoadVideo();
		SetVideoEnabled(true);
	}

	public override Vector2 GetFrameCenter() {
		return jobs.GetFrameCenter();
	}

	public override Vector2 GetFrameSize() {
		return jobs.GetFrameSize();
	}

	void SetLoading( Loading.Scene next_scene, int scene_id ) {
		data.Save();
		Sound.SetBgmNormal();
		Sound.PlayBgm(Sound.BgmType.Loading, false);
		UI.Finished();
		Sound.ResetSetting();
		Loading.Next(next_scene, scene_id, -1);
	}

	public static bool IsSetMainChangeFiled() {
		return (instance != null);
	}
}
