/*
 * Runs one part of a wagon store (Wagon, WagonUpper, WagonCooking or WagonWindow) and its opening
 * animation. Init sets up kitchen furniture, the shadow, five color groups taken from the area's
 * store data, crepes, drinks and trash, and ends in Running. SetFirstAppearance starts the
 * sequence, and Update then steps through Appearance, Arrival, PreOpen, Open and PostOpen before
 * returning to Running. NARA and TOWN move the wagon vertically, while HARBOR moves it
 * horizontally and rotates the smoke. In NARA and TOWN the parts coordinate through the public
 * state field: WagonUpper waits for WagonWindow, and Wagon waits for WagonUpper before it restores
 * touch mode and records that the appearance finished. SetColor, CancelColor and FixColor preview,
 * revert or keep a part's color.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerritoryWagon : Territory
{
	public TerritoryWagon()
	{
		// One slot per wagon color part. ColorPartsToVariation maps each part to the ColorObject
		// variation type that marks its objects; for example, Accent_2 collects Variation_3
		// objects. Init looks up the keys 0 to 4, so the part values are expected to be those
		// integers.
		fix_color = new Color[5];
		color_list = new List<ColorObject>[5];
		ColorPartsToVariation = new Dictionary<int, int>
		{
			{(int)Data.StoreData.WagonColorParts.Main, (int)ColorObject.Type.Variation_1},
			{(int)Data.StoreData.WagonColorParts.Accent_1, (int)ColorObject.Type.Variation_2},
			{(int)Data.StoreData.WagonColorParts.Accent_2, (int)ColorObject.Type.Variation_3},
			{(int)Data.StoreData.WagonColorParts.Accent_3, (int)ColorObject.Type.Variation_4},
			{(int)Data.StoreData.WagonColorParts.Accent_4, (int)ColorObject.Type.Variation_5}
		};

		// Expected counts. Init fills the null arrays from child components.
		crepes = new Crepe[3];
		drinks = new Drink[2];
		customers = new RectTransform[3];
		openning_renderers = new List<SpriteRenderer>();
	}

	Dictionary<int, int> ColorPartsToVariation;

	public enum State
	{
		None,
		Running,
		Appearance,
		Arrival,
		PreOpen,
		Open,
		PostOpen,
		
		Max
	}

	/// <summary>
	/// Public because other wagon territories read it to time their own steps.
	/// </summary>
	public State state;

	Color[] fix_color;
	List<ColorObject>[] color_list;
	public FurnitureParts entrance_front;

	public Crepe[] crepes;
	public Drink[] drinks;
	public Trash trash;

	public RectTransform[] customers;
	
	public override void Init(Manager m)
	{
		base.Init(m);
		store = m.data.store_data[(int)m.area];
		default_pos_x = base.transform.localPosition.x;
		default_pos_y = base.transform.localPosition.y;

		// Only the Wagon type sets up the kitchen furniture, the front entrance and the sound
		// unit. The three other types need no extra setup, and any other type logs an error.
		if(type == Territory.Type.Wagon)
		{
			CreateIgnoreFurniture("Kitchen");
			CreateIgnoreFurniture("WagonBack");
			if(entrance_front != null)
			{
				entrance_front.SetList();
				sort_object.Add(entrance_front);
			}

			sound = GetComponent<SoundUnit>();
		}
		else if(type == Territory.Type.WagonUpper || type == Territory.Type.WagonCooking || type == Territory.Type.WagonWindow)
		{
		}
		else
		{
			Utils.Error("class TerritoryWagon is not for type(" + type + ")");
		}

		SetWagonShadow();

		// All ColorObjects under this territory are split by part and set to the store's saved
		// color. The first object's resulting color becomes fix_color, the value that CancelColor
		// restores.
		List<ColorObject> co_list = new List<ColorObject>();
		Utils.SetList<ColorObject>( base.transform, co_list, true );

		for( int v = 0; v < color_list.Length; ++v )
		{
			color_list[v] = new List<ColorObject>(co_list.FindAll((ColorObject a) => (int)a.type == ColorPartsToVariation[v] ));
			if(color_list[v].Count > 0)
			{
				for(int i = 0; i < color_list[v].Count; i++)
				{
					color_list[v][i].Init(store.color[v]);
				}
				fix_color[v] = color_list[v][0].sr.color;
			}
		}

		// The array is replaced only when its first slot is still empty. If the number of children
		// differs from the expected length, an error is logged instead of replacing it.
		if(crepes.Length != 0 && crepes[0] == null)
		{
			Crepe[] work = base.GetComponentsInChildren<Crepe>();

			if( crepes.Length != work.Length )
			{
				Utils.Error("Crepes Length Error");
			}
			else
			{
				crepes = work;
			}
		}

		for(int i = 0; i < crepes.Length; i++)
		{
				crepes[i].Init(m, i);
		}

		// Drinks are replaced without a length check. The init loop below skips null entries.
		if(drinks.Length != 0 && drinks[0] == null)
		{
			drinks = base.GetComponentsInChildren<Drink>();
		}

		for(int i = 0; i < drinks.Length; i++)
		{
			if(drinks[i] != null)
			{
				drinks[i].Init(m, i);
			}
		}

		if(trash == null)
		{
			trash = base.GetComponentInChildren<Trash>();
		}

		state = State.Running;
	}

	void CreateIgnoreFurniture(string name)
	{
		// The child is optional. When present, it is set up as furniture of type None with id -1.
		Transform kitchen = base.transform.Find(name);
		if(kitchen != null)
		{
			Furniture f = kitchen.GetComponent<Furniture>();
			f.Init(m, Furniture.Type.None, -1);
			f.SetRegion(true);
			f.SetSortList();
			f.SetTerritory(this);
			f.SetRoute();
		}
	}

	public void CrepeSync(int id)
	{
			crepes[id].Restore();
	}



	void SetWagonShadow()
	{
		Transform ws = base.transform.Find("Shadow");
		if(ws != null)
		{
			window_shadow = ws.GetComponent<SpriteRenderer>();
			default_window_shadow_pos = ws.localPosition;
			default_window_shadow_size = window_shadow.size;
			
			List<SpriteRenderer> sr_list = new List<SpriteRenderer>();
			sr_list.Add(ws.GetComponent<SpriteRenderer>());
			Utils.SetList<SpriteRenderer>(ws, sr_list, true);
			
			foreach(SpriteRenderer sr in sr_list)
			{
				AddShadowOutside(sr);
			}
		}
	}

	public override void AddCharacter(Character c)
	{
		base.AddCharacter(c);
		// Clears the remembered shadow order value after a character is added.
		prev_shadow_oil = -1;
	}

	public void SetColor(Data.StoreData.WagonColorParts parts, Color color)
	{
		// parts is used directly as an index, so its value must be in the range 0 to 4.
		for(int i = 0; i < color_list[(int)parts].Count; i++)
		{
			color_list[(int)parts][i].SetColor(color);
		}
	}

	public void CancelColor(Data.StoreData.WagonColorParts parts)
	{
		for(int i = 0; i < color_list[(int)parts].Count; i++)
		{
			color_list[(int)parts][i].SetColor(fix_color[(int)parts]);
		}
	}

	public void FixColor(Data.StoreData.WagonColorParts parts)
	{
		// Keeps the first object's current color as the new fixed value. A part with no objects is
		// left unchanged.
		for(int i = 0; i < color_list[(int)parts].Count; i++)
		{
			fix_color[(int)parts] = color_list[(int)parts][0].sr.color;
		}
	}

	public override int SetOrderInLayer(int order_in_layer)
	{
		order_in_layer = base.SetOrderInLayer(order_in_layer);
		if(type == Territory.Type.Wagon)
		{
			for(int i = 0; i < crepes.Length; i++)
			{
				if(crepes[i] != null)
				{
					// Crepes on the Wagon are drawn just above the kitchen plate. The caller
					// receives the base result plus 2.
					crepes[i].SetOrderInLayer(kitchen_plate.sortingOrder + 1);
				}
			}

		}

		return order_in_layer + 2;
	}

	/// <summary>
	/// Colors a newly loaded tree, root included, with the store colors. These objects are not
	/// added to color_list, so SetColor and CancelColor do not reach them.
	/// </summary>
	void SetColorObject(Transform t)
	{
		List<ColorObject> co_list = new List<ColorObject>();
		ColorObject co = t.GetComponent<ColorObject>();
		if(co != null)
		{
			co_list.Add(co);
		}
		Utils.SetList<ColorObject>( t, co_list, true );

		for( int v = 0; v < 5; ++v )
		{
			List<ColorObject> list = new List<ColorObject>(co_list.FindAll((ColorObject a) => (int)a.type == ColorPartsToVariation[v] ));
			for(int i = 0; i < list.Count; i++)
			{
				list[i].Init(store.color[v]);
			}
		}
	}

	public override void OpenDoor(bool open = true)
	{
		if(door != null)
		{
			// An active door means closed. Opening hides it and plays the door sound, while
			// closing only shows it again.
			door.SetActive(!open);
			if(open)
			{
				sound.Play(Sound.SeType.Door, false);
			}
		}
	}

	public void SetFirstAppearance()
	{
		state = State.Appearance;

		// NARA and TOWN start at AppearancePosY and later move vertically back to default_pos_y.
		if(m.area == Data.AreaData.eArea.NARA || m.area == Data.AreaData.eArea.TOWN)
		{
			Utils.SetPosition(base.transform, new Vector2(base.transform.localPosition.x, AppearancePosY));
			if(type == Territory.Type.Wagon)
			{
				smoke = Common.Smoke.Create(base.transform, new Vector2(-0.01f, 1.0f), 3.0f);
				smoke.SetMaterial(MaterialData.Type.Character);
				elapsed_time = 0;
				sound.Play(Sound.SeType.Engine, true);
			}
			else if(type == Territory.Type.WagonUpper)
			{
				// Roof cover whose renderers fade out during PostOpen.
				openning_obj = Utils.Load( "Prefab/Territory/OpenningWagonRoof", bg );
				SetColorObject(openning_obj.transform);
				Utils.SetList<SpriteRenderer>( openning_obj.transform, openning_renderers, true );
			}
			else if(type == Territory.Type.WagonWindow)
			{
				// The window's background instance is removed here. UpdateOpen instantiates
				// bg_prefab again at the end of the sequence.
				bg_object.Clear();
				Transform bg_transform = bg.Find(bg_prefab.name);
				Destroy(bg_transform.gameObject);
				Utils.SetPosition( window_shadow.transform, new Vector2(0.16f, 0.17f) );
				window_shadow.size = new Vector2(0.06f, 0.45f);
			}
		}
		else if(m.area == Data.AreaData.eArea.HARBOR)
		{
			m.GetTerritory(Territory.Type.LightLower).SetEnabledLightObject(false);	//こっちが光の範囲が大きい
			m.GetTerritory(Territory.Type.LightUpper).SetEnabledLightObject(false);	//こっちが近い
			// HARBOR starts at AppearancePosX with the lights off. UpdateOpen turns the lights
			// back on.
			Utils.SetPosition(base.transform, new Vector2(AppearancePosX, base.transform.localPosition.y));
			smoke = Common.Smoke.Create(base.transform, new Vector2(1.43f, -0.07f), 4.0f);
			smoke.root.transform.rotation = Quaternion.Euler(0, 0, 270.0f);
			smoke.SetMaterial(MaterialData.Type.Character);
			elapsed_time = 0;
			sound.Play(Sound.SeType.Engine, true);
			openning_obj = Utils.Load( "Prefab/Territory/OpenningWagonRoof_2", base.transform );
			Utils.SetList<SpriteRenderer>( openning_obj.transform, openning_renderers, true );
		}
	}
	



	void Update()
	{
		// None and Running do no work here.
		if(state == State.Appearance)
		{
			UpdateAppearance();
		}
		else if(state == State.Arrival)
		{
			UpdateArrival();
		}
		else if(state == State.PreOpen)
		{
			UpdatePreOpen();
		}
		else if(state == State.Open)
		{
			UpdateOpen();
		}
		else if(state == State.PostOpen)
		{
			UpdatePostOpen();
		}
	}

	/// <summary>
	/// Kept only until the first appearance tick, where its order is set from bg_object[0], and
	/// then dropped.
	/// </summary>
	private Common.Smoke smoke;

	/// <summary>
	/// Shared timer for every timed step. Each step resets it to 0 when it finishes.
	/// </summary>
	private float elapsed_time;

	private List<SpriteRenderer> openning_renderers;

	void UpdateAppearance()
	{
		if(smoke != null)
		{
			smoke.SetOrderInLayer( bg_object[0].sortingOrder + 1 );
			smoke = null;
		}
		elapsed_time += Time.deltaTime;
		// Moves 0.01 units per 0.05 s tick rather than per frame. For example, a 0.3 unit offset
		// takes 30 ticks, about 1.5 s.
		if(elapsed_time >= 0.05f)
		{
			elapsed_time = 0;
			bool arrival = false;
			if(m.area == Data.AreaData.eArea.NARA || m.area == Data.AreaData.eArea.TOWN)
			{
				Vector2 pos = Vector2.MoveTowards(base.transform.localPosition, new Vector2(base.transform.localPosition.x, default_pos_y), 0.01f);
				Utils.SetPosition(base.transform, pos);
				// MoveTowards returns the target itself once it is within 0.01, so exact equality
				// ends the slide.
				arrival = (base.transform.localPosition.y == default_pos_y);
			}
			else if(m.area == Data.AreaData.eArea.HARBOR)
			{
				// Keeps the HARBOR roof one order above wagon_2_body on every tick.
				Utils.SetOrderInLayer(openning_obj, wagon_2_body.sortingOrder + 1);
				Vector2 pos = Vector2.MoveTowards(base.transform.localPosition, new Vector2(default_pos_x, base.transform.localPosition.y), 0.01f);
				Utils.SetPosition(base.transform, pos);
				arrival = (base.transform.localPosition.x == default_pos_x);
			}
			if(arrival)
			{
				state = State.Arrival;
				if(type == Territory.Type.Wagon)
				{
				sound.Stop();
				sound.PlaySe(Sound.SeType.Brake);
				}
			}
		}
	}

	void UpdateArrival()
	{
		// Wagon shows the furniture and moves on at once. WagonWindow waits 0.5 s, then swaps in
		// the first window-opening frame. WagonUpper moves on at once.
		if(type == Territory.Type.Wagon)
		{
			m.SetVisibilityFurniture(true);
			state = State.PreOpen;
			sound.PlaySe(Sound.SeType.SignBoard);
		}
		else if(type == Territory.Type.WagonWindow)
		{
			elapsed_time += Time.deltaTime;
			if(elapsed_time >= 0.5f)
			{
				openning_obj = Utils.Load( "Prefab/Territory/OpenningWagonWindow_1", bg );
				SetColorObject(openning_obj.transform);
				// Adds the new renderers to bg_object, sorts it, and resets prev_bg_oil to -1 as
				// the remembered order.
				Utils.SetList<Renderer>( bg, bg_object, true );
				Utils.SortByOrderInLayer( bg_object );
				prev_bg_oil = -1;
				Utils.SetPosition( window_shadow.transform, new Vector2(0.15f, 0.15f) );
				window_shadow.size = new Vector2(0.07f, 0.46f);
				elapsed_time = 0;
				state = State.PreOpen;
			}
		}
		else if(type == Territory.Type.WagonUpper)
		{
			state = State.PreOpen;
		}
	}

	void UpdatePreOpen()
	{
		// After 0.3 s, frame 1 is destroyed and replaced with frame 2, and bg_object is rebuilt
		// from bg. Every other type goes to Open at once.
		if(type == Territory.Type.WagonWindow)
		{
			elapsed_time += Time.deltaTime;
			if(elapsed_time >= 0.3f)
			{
				state = State.Open;
				elapsed_time = 0;
				DestroyImmediate(openning_obj);
				openning_obj = Utils.Load( "Prefab/Territory/OpenningWagonWindow_2", bg );
				SetColorObject(openning_obj.transform);
				Utils.SetPosition( window_shadow.transform, new Vector2(0.11f, 0.15f) );
				window_shadow.size = new Vector2(0.11f, 0.46f);
				bg_object.Clear();
				Utils.SetList<Renderer>( bg, bg_object, true );
				Utils.SortByOrderInLayer( bg_object );
				prev_bg_oil = -1;
			}
		}
		else
		{
			state = State.Open;
		}
	}

	void UpdateOpen()
	{
		if(m.area == Data.AreaData.eArea.NARA || m.area == Data.AreaData.eArea.TOWN)
		{
			if(type == Territory.Type.Wagon)
			{
				state = State.PostOpen;
			}
			else if(type == Territory.Type.WagonWindow)
			{
				// After another 0.3 s the opening frame gives way to a fresh bg_prefab instance,
				// and the shadow returns to its captured defaults.
				elapsed_time += Time.deltaTime;
				if(elapsed_time >= 0.3f)
				{
					elapsed_time = 0;
				bg_object.Clear();
					DestroyImmediate(openning_obj);
					GameObject obj = Instantiate(bg_prefab, bg, false);
					obj.name = bg_prefab.name;
					SetColorObject(obj.transform);
					Utils.SetPosition( window_shadow.transform, default_window_shadow_pos );
					window_shadow.size = default_window_shadow_size;
				Utils.SetList<Renderer>( bg, bg_object, true );
				Utils.SortByOrderInLayer( bg_object );
				prev_bg_oil = -1;
					state = State.PostOpen;
				}
			}
			else if(type == Territory.Type.WagonUpper)
			{
				// Assumes the WagonWindow territory is a TerritoryWagon. WagonUpper waits here
				// until the window finishes.
				if(((TerritoryWagon)m.GetTerritory(Territory.Type.WagonWindow)).state == State.PostOpen)
				{
					state = State.PostOpen;
				}
			}
		}
		else if(m.area == Data.AreaData.eArea.HARBOR)
		{
			// For the Wagon type, elapsed_time is still 0 on the first Open frame because the last
			// appearance tick reset it. That lets lights and touch mode be restored once.
			if(elapsed_time == 0.0f)
			{
				m.GetTerritory(Territory.Type.LightLower).SetEnabledLightObject(true);
				m.GetTerritory(Territory.Type.LightUpper).SetEnabledLightObject(true);

				m.tm.SetMode(TouchManager.MainMode);
			}

			elapsed_time += Time.deltaTime;
			// This check holds on every frame, so alpha drops by 0.02 per frame: from 1.0 it takes
			// about 50 frames. State becomes PostOpen as soon as any renderer reaches 0.
			if(elapsed_time >= 0.0f)
			{
				foreach( SpriteRenderer sr_ in openning_renderers )
				{
					sr_.color = Utils.Alpha( sr_.color, sr_.color.a - 0.02f );
					if(sr_.color.a <= 0.0f)
					{
						state = State.PostOpen;
					}
				}
			}

			if(state == State.PostOpen)
			{
				GameObject.Destroy(openning_obj);
				openning_obj = null;
			}
		}
	}

	void UpdatePostOpen()
	{
		if(m.area == Data.AreaData.eArea.NARA || m.area == Data.AreaData.eArea.TOWN)
		{
			if(type == Territory.Type.Wagon)
			{
				// Wagon finishes only after WagonUpper reaches PostOpen. It then restores touch
				// mode, greets, and records the appearance for this area. TOWN also completes
				// Store mission 0.
				if(((TerritoryWagon)m.GetTerritory(Territory.Type.WagonUpper)).state == State.PostOpen)
				{
			state = State.Running;
			m.tm.SetMode(TouchManager.MainMode);
			if(!m.main_dog.IsFurnitureEvent())
			{
						m.main_dog.SetStateStay(CharacterParts.Pose.Stay_1, Entity.Dir.Down, 3.0f);
			}
			m.main_dog.SetGreetingSpeech(false);
			m.data.SetStoreFinishedAppearance(m.area);
					if(m.area == Data.AreaData.eArea.TOWN)
					{
						Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Store, 0);
					}
				}
			}
			else if(type == Territory.Type.WagonUpper)
			{
				// The same per-frame fade as HARBOR's Open step, but it ends at Running and then
				// destroys the roof.
				elapsed_time += Time.deltaTime;
				if(elapsed_time >= 0.0f)
				{
					foreach( SpriteRenderer sr_ in openning_renderers )
					{
						sr_.color = Utils.Alpha( sr_.color, sr_.color.a - 0.02f );
						if(sr_.color.a <= 0.0f)
						{
							state = State.Running;
						}
					}
				}
				
				if(state == State.Running)
				{
						GameObject.Destroy(openning_obj);
						openning_obj = null;
				}
			}
			else if(type == Territory.Type.WagonWindow)
			{
				state = State.Running;
			}
		}
		else if(m.area == Data.AreaData.eArea.HARBOR)
		{
			state = State.Running;
			if(!m.main_dog.IsFurnitureEvent())
			{
				m.main_dog.SetStateStay(CharacterParts.Pose.Stay_1, Entity.Dir.Down, 3.0f);
			}
			m.main_dog.SetGreetingSpeech(false);
			m.data.SetStoreFinishedAppearance(m.area);
			// HARBOR completes Store mission 1, while TOWN completes mission 0 above.
			Tutorial.SetMissionAchieved(Data.MissionData.CategoryType.Store, 1);
		}
	}
	
	Data.StoreData store;
	/// <summary>
	/// Resting position captured in Init, which the appearance slide returns to.
	/// </summary>
	float default_pos_x;
	float default_pos_y;

	SoundUnit sound;

	public Renderer kitchen_plate;
	public GameObject door;

	SpriteRenderer window_shadow;
	/// <summary>
	/// Shadow placement captured by SetWagonShadow and restored at the end of the WagonWindow
	/// sequence.
	/// </summary>
	Vector2 default_window_shadow_pos;
	Vector2 default_window_shadow_size;

	/// <summary>
	/// Start offsets for the appearance slide: Y for NARA and TOWN, X for HARBOR.
	/// </summary>
	public float AppearancePosX;
	public float AppearancePosY;

	/// <summary>
	/// Temporary opening-animation object, replaced or destroyed as the states advance.
	/// </summary>
	GameObject openning_obj;

	public Renderer wagon_2_body;
}
