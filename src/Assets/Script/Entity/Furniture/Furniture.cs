/*
 * Builds and runs a piece of furniture in the scene: a tree of sprite parts, shadows, lights,
 * collision regions and spots that characters or other furniture can use. The static Create
 * methods build the GameObject, read its FurnitureData entry and call CreateParts, SetRegion and
 * AddToTerritory, so territory membership, routes and lights follow from the parts built first.
 * Spot links a furniture's upper region and route node to the characters or furniture placed on
 * it, and provides the sort offsets that layer them. In makeover mode, touch and collision
 * callbacks move a piece through the None, Select and Carry states. They track the spots it
 * overlaps and colour a region marker blue or red to show whether the current position can be
 * placed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Furniture : Entity
{
	public int id = -1;
	public Type type = Type.None;

	public int unique_id = -1;
	public int reference_unique_id = -1;

	public Dimensions width = Dimensions.S;
	public Dimensions height = Dimensions.S;
	public Target.Purpose default_purpose = Target.Purpose.None;

	public enum Type
	{
		None      = -1,
		Tv        = 0,
		Bed       = 1,
		Chair     = 2,
		Carpet    = 3,
		Vehicle   = 4,
		Shower    = 5,
		Fridge    = 6,
		Light     = 7,
		Table     = 8,
		Accessory = 9,
		Max       = 10,
	}
	/// <summary>
	/// Number of ids per Type, indexed by (int)Type from Tv up to Accessory. FurnitureCount adds
	/// these ten entries up, which gives 110.
	/// </summary>
	public readonly static int[] MAX = { 10, 12, 16, 11, 2, 12, 9, 11, 14, 13 };

	public enum Dimensions
	{
		SS  = 0,
		S   = 1,
		M   = 2,
		L   = 3,
		LL  = 4,
		Max = 5,
	}

	public static bool ExistDirData(Type type, int id, Dir dir)
	{
		// True when the parts data for this type and id has a registered part set for the given
		// direction.
		return FurnitureData.GetPartsData(type, id).set[(int)dir].reg;
	}

	/// <summary>
	/// Used when restoring a placed piece. reference_unique_id holds the unique_id of the furniture
	/// this piece rests on; PutSpot sets it and LeaveSpot resets it to -1.
	/// </summary>
	public static Furniture Create(Manager m, Type type, int id, Entity.Dir dir, Vector2 pos, int territory_id, int unique_id, int reference_unique_id, bool ui = false)
	{
		Furniture furniture = Create(m, type, id, dir, pos, territory_id, ui);
		furniture.unique_id = unique_id;
		furniture.reference_unique_id = reference_unique_id;
		return furniture;
	}

	// Shown in a field's UI, outside the territories
	public static Furniture Create(Manager m, Type type, int id, Entity.Dir dir, Vector2 pos)
	{
		// Territory id -1 is never used for a lookup here, because ui = true skips the territory
		// branch in the full overload.
		return Create(m, type, id, dir, pos, -1, true);
	}

	/// <summary>
	/// Builds a furniture under the manager's transform. Init must run before CreateParts, because
	/// CreateParts passes m to lights, regions and spots.
	/// </summary>
	public static Furniture Create(Manager m, Type type, int id, Entity.Dir dir, Vector2 pos, int territory_id, bool ui = false)
	{
		GameObject obj = new GameObject();
		obj.transform.SetParent(m.transform);
		obj.transform.localScale = new Vector2(1f, 1f);
		Furniture furniture = obj.AddComponent<Furniture>();

		FurnitureData.PartsData data = FurnitureData.GetPartsData(type, id);

		furniture.name = Converter.FurnitureStr(type)+"_"+id;

		furniture.usage = Usage.Furniture;
		Utils.SetPosition(furniture.transform, pos);

		// Stores the manager, type and id that later calls such as SetAnimator and the lighting
		// setup read.
		furniture.Init(m, type, id);

		furniture.width = data.width;
		furniture.height = data.height;
		furniture.default_purpose = data.default_purpose;
		// The direction indexes the per-direction part set, so data.set must have an entry at
		// (int)dir.
		furniture.CreateParts(data.set[(int)dir], dir, ui);

		// Field UI pieces get no collision regions, territory, routes or animation. They only look
		// up the touch child.
		if(ui != true){
			// Picks the lower region as the entity region before AddToTerritory. AddToTerritory
			// then registers the spots' route nodes.
			furniture.SetRegion(false);
			furniture.AddToTerritory(m.territories[territory_id]);

			furniture.SetTouchCollider();
			furniture.SetAnimator();
		}else{
			furniture.SetTouchColliderUI();
		}

		// Reads sort_targets[0], so this step needs at least one parent part.
		furniture.SelectMaterial();

		return furniture;
	}

	/// <summary>
	/// Switches every part to CharacterNoLighting inside a Wagon territory, or to Character
	/// elsewhere. This only happens when IsNeedToNoLighting is true and the first parent part's
	/// renderer is not already on that material.
	/// </summary>
	public void SelectMaterial()
	{
		if(IsNeedToNoLighting() == true){
			if(territory.type == Territory.Type.Wagon){
				if(!MaterialData.IsThis(MaterialData.Type.CharacterNoLighting, sort_targets[0].GetSpriteRenderer())){
					CustomMask(SpriteMaskInteraction.None, gameObject.layer, MaterialData.Type.CharacterNoLighting);
				}
			}else{
				if(!MaterialData.IsThis(MaterialData.Type.Character, sort_targets[0].GetSpriteRenderer())){
					CustomMask(SpriteMaskInteraction.None, gameObject.layer, MaterialData.Type.Character);
				}
			}
		}
	}

	public void Init(Manager m, Type type, int id = -1)
	{
		SetManager(m);
		this.type = type;
		this.id = id;
	}

	/// <summary>
	/// Parent parts only, filled by SetSortList. Sort offsets, masks and visibility act on these.
	/// </summary>
	[HideInInspector] public List<FurnitureParts> sort_targets = new List<FurnitureParts>();
	[HideInInspector] public List<FurnitureParts> shadows  = new List<FurnitureParts>();
	/// <summary>
	/// Renderers of parent and child parts in SetSortList order. CreateMarker takes the sorting
	/// range from its first and last entries.
	/// </summary>
	[HideInInspector] public List<Renderer> renderers = new List<Renderer>();
	/// <summary>
	/// Parts whose specific value is not None. AddDateEvent switches them between their day and
	/// night look.
	/// </summary>
	public List<FurnitureParts> specific_parts = new List<FurnitureParts>();
		
	/// <summary>
	/// Rebuilds all child objects from one direction's parts list. The order is parents with their
	/// children, then shadows, the touch collider, and, outside the UI, lights, regions and spots.
	/// SetDir and SetSortList run at the end.
	/// </summary>
	public void CreateParts(FurnitureData.PartsList data, Entity.Dir dir, bool ui = false)
	{
		// Destroys existing children and empties sort_targets and lights, so calling this again
		// replaces the previous build.
		Clear();
		List<FurnitureData.Parts> parents = data.list.FindAll(a => a.type == FurnitureParts.SortType.Parent);

		for(int i = 0; i < parents.Count; i++){
			FurnitureParts parts = InstantiateParts(parents[i].name, this.transform);
			parts.Set(parents[i]);
			MaterialData.SetMaterial(MaterialData.Type.Character, parts.Renderer());

			if(parts.specific != FurnitureParts.Specific.None){
				specific_parts.Add(parts);
			}

			// Child parts are attached under the parent whose relation_id matches. Children with
			// no matching parent are never created.
			List<FurnitureData.Parts> childs = data.list.FindAll(a => a.type == FurnitureParts.SortType.Child && a.relation_id == parts.relation_id);
			for (int j = 0; j < childs.Count; j++){
				FurnitureParts child = InstantiateParts(childs[j].name, parts.transform);
				child.Set(childs[j]);
				MaterialData.SetMaterial(MaterialData.Type.Character, child.Renderer());

				if(child.specific != FurnitureParts.Specific.None){
					specific_parts.Add(child);
				}
			}
		}

		List<FurnitureData.Parts> shadows = data.list.FindAll(a => a.type == FurnitureParts.SortType.Shadow);

		for(int i = 0; i < shadows.Count; i++){
			// Shadows are named by position, shadow_1, shadow_2 and so on. They use the Overlay
			// material rather than Character.
			FurnitureParts parts = InstantiateParts("shadow_"+(i+1), this.transform);
			parts.Set(shadows[i]);
			MaterialData.SetMaterial(MaterialData.Type.Overlay, parts.Renderer());
		}

		if(data.touch_collider.use){
			GameObject obj = new GameObject();
			obj.transform.SetParent(transform);
			obj.transform.localScale = new Vector2(1f, 1f);
			// SetTouchCollider and SetTouchColliderUI find this object by the name "touch".
			obj.name = "touch";
			obj.AddComponent<TouchEvent>();
			obj.transform.localPosition = data.touch_collider.region.pos;
			Common.AddCollider(obj, data.touch_collider.region.offset, data.touch_collider.region.size);
			obj.layer = LayerMask.NameToLayer("Main Contents");
		}

		if(ui != true){
			for(int i = 0; i < data.light_list.Count; i++){
				GameObject obj = new GameObject();
				obj.transform.SetParent(transform);
				obj.transform.localScale = new Vector2(1f, 1f);
				obj.name = "light_"+(i+1);

				SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
				renderer.drawMode = SpriteDrawMode.Sliced;
				LightObject light = obj.AddComponent<LightObject>();
				light.Init(m);
				Utils.SetPosition(light.transform, data.light_list[i].pos);
				light.SetData(data.light_list[i].sprite, data.light_list[i].size, data.light_list[i].color, 0f, data.light_list[i].lightup_alpha);
				MaterialData.SetMaterial(MaterialData.Type.Overlay, light.Renderer());
			}

			if(data.region_list.Count > 0){
				for(int i = 0; i < data.region_list.Count; i++){
					FurnitureData.RegionParts region = data.region_list[i];
					GameObject obj = new GameObject();
					obj.transform.SetParent(transform);
					obj.transform.localScale = new Vector2(1f, 1f);
					
					Region comp = obj.AddComponent<Region>();
					Common.AddCollider(obj, region.offset, region.size);
					obj.name = "region_"+(i+1);
					// When there is no manager, the region gets a null root transform.
					comp.SetEntity(m ? m.transform : null, this, region.pos);
					comp.SetColliderProperty(region.offset, region.size);
					comp.SetLayer(LayerMask.NameToLayer("Furniture"));
				}
			}

			if(data.spots.Count > 0){
				// Spots are rebuilt from data. Each spot's index in data.spots becomes its id.
				spots.Clear();
				for(int i = 0; i < data.spots.Count; i++){
					GameObject obj = new GameObject();
					obj.transform.SetParent(transform);
					obj.transform.localScale = new Vector2(1f, 1f);
					RegionUpper comp = obj.AddComponent<RegionUpper>();

					FurnitureData.RegionSpot data_spot = data.spots[i];

					comp.relation_id = data_spot.relation_id;

					if(data_spot.unuse_collider == false){
						Common.AddCollider(obj, data_spot.region.offset, data_spot.region.size);
					}

					if(data_spot.nodes.Count > 0){
						// A RouteNode is added only when the spot lists nodes. The Spot
						// constructor reads it back with GetComponent.
						obj.AddComponent<RouteNode>();
					}

					obj.name = "spot_"+(spots.Count+1);

					comp.unuse_collider = data_spot.unuse_collider;

					Spot spot = new Spot(i, this, comp, data_spot);
					spots.Add(spot);
				}

				// Runs again after spots exist so the lower region becomes the entity region.
				// Passing false keeps the spots just built.
				SetRegion(false);
			}
		}

		SetDir(dir, this.transform);
		SetSortList();
	}

	void SetAnimator()
	{
		// Accessory 5 gets an Animator with a looping controller, and Light ids 4 and 5 get a
		// legacy Animation clip. All other pieces get no animation component.
		if(type == Type.Accessory && id == 5){
			Animator anim = gameObject.AddComponent<Animator>();
			anim.runtimeAnimatorController= Resources.Load("Animations/Furniture/ChristmasTreeController") as RuntimeAnimatorController;
			Utils.Play(anim, "ChristmasTree");
		}else if(type == Type.Light){
			if(id == 4 || id == 5){
				Animation anim = gameObject.AddComponent<Animation>();
				AnimationClip clip = Resources.Load("Animations/Furniture/Candle") as AnimationClip;
				anim.AddClip(clip, clip.name);
				Utils.Play(anim, clip.name);
			}
		}
	}

	public void CreateEditorObject(FurnitureData.PartsData data)
	{

	}

	/// <summary>
	/// Creates an empty child with a SpriteRenderer and a FurnitureParts. Set fills in the data
	/// afterwards.
	/// </summary>
	FurnitureParts InstantiateParts(string name, Transform parent_t)
	{
		GameObject obj = new GameObject();
		obj.name = name;
		obj.transform.SetParent(parent_t);
		obj.transform.localScale = new Vector2(1f, 1f);
		obj.AddComponent<SpriteRenderer>();
		return obj.AddComponent<FurnitureParts>();
	}

	/// <summary>
	/// Moving into a Wagon turns every light off immediately and disables it. Any other territory
	/// sets lights by the current time zone, turns them back on, and registers the day and night
	/// callbacks.
	/// </summary>
	public override void SetTerritory(Territory territory)
	{
		// Keeps the territory being left in prev_territory before it is replaced.
		prev_territory = this.territory;
		this.territory = territory;

		territory.AddFurniture(this);	

		if(territory.type != Territory.Type.Wagon){
			foreach(LightObject light in lights){
				if(DateManager.GetTimeZone() == DateManager.TimeZone.Morning || DateManager.GetTimeZone() == DateManager.TimeZone.Daytime){
					light.LightDownImmediate();
				}
				else if(DateManager.GetTimeZone() == DateManager.TimeZone.Night){
					light.LightUp();
				}
				light.disabled = false;
			}
			AddDateEvent();
		}else{
			foreach(LightObject light in lights){
				light.LightDownImmediate();
				light.disabled = true;
			}
		}
	}

	/// <summary>
	/// Registers with the current territory each spot route node, so characters can route to them.
	/// Spots without a node are skipped.
	/// </summary>
	public void SetRoute()
	{
		foreach(Spot spot in spots){
			if(spot.Node() != null){
				territory.SetRoute(spot.Node());
			}
		}
	}

	void Clear()
	{
		sort_targets.Clear();
		lights.Clear();
		Utils.DestoryChildren(transform);
	}

	/// <summary>
	/// Connects drag and click events to the carry and select handlers. Touch starts disabled, and
	/// SetTouchEnabled turns it on.
	/// </summary>
	public void SetTouchCollider()
	{
		// A touch already assigned (for example in the inspector) is reported as an error.
		// Listeners are not added a second time.
		if(touch != null){
			Utils.Error(name+" : touchをインスペクタから消して");
		}else{
			Transform touch_t = transform.Find("touch");
			if(touch_t != null){
				touch = touch_t.GetComponent<TouchEvent>();
				touch.gameObject.layer = LayerMask.NameToLayer("Main Contents");
				touch.DragStart.AddListener(() => OnCarryStart(touch));
				touch.Drag.AddListener(() => OnCarry(touch));
				touch.DragEnd.AddListener(() => OnCarryEnd(touch));
				touch.ClickUp.AddListener(() => OnTouch(touch));
				touch.SetUseDrag(true);
				touch.SetEnabled(false);
			}
		}
	}

	public void SetTouchColliderUI()
	{
		if(touch == null){
			Transform touch_t = transform.Find("touch");
			if(touch_t != null){
				touch = touch_t.GetComponent<TouchEvent>();
			}
		}
	}

	public void SetTouchEnabled(bool enable)
	{
		if(touch != null){
			touch.SetEnabled(enable);
		}
	}

	/// <summary>
	/// Collects every Region child. The first Region of type Lower becomes the entity region. When
	/// init_spot is true, spots is rebuilt from the RegionUpper components as they now stand.
	/// </summary>
	public void SetRegion(bool init_spot)
	{
		List<Region> regions = new List<Region>();
		Utils.SetList<Region>(transform, regions, true);

		Region lower = regions.Find(a => a.type == Region.Type.Lower);
		if(lower != null){
			base.SetRegion(lower.transform);
		}

		if(init_spot){
			spots.Clear();
		}

		for(int i = 0; i < regions.Count; i++){
			RegionUpper upper = regions[i].GetComponent<RegionUpper>();
			if(upper != null){
				upper.type = Region.Type.Upper;
				RouteNode node = upper.GetComponent<RouteNode>();
				RouteNode.Motion motion = node == null ? RouteNode.Motion.None : node.motion;
				// Rebuilds the spot description from the live object: its local position, its
				// collider offset and size (when it uses a collider), and one node entry per route
				// unit.
				FurnitureData.RegionSpot data_spot = new FurnitureData.RegionSpot(upper.unuse_collider, motion, upper.relation_id, upper.transform.localPosition, Vector2.zero, Vector2.zero);

				if(!upper.unuse_collider){
					data_spot.region.offset = upper.collider.offset;
					data_spot.region.size = upper.collider.size;
				}

				if(node != null){
					foreach(Route.Unit unit in node.units){
						data_spot.nodes.Add(new FurnitureData.RegionSpot.Node(unit.purpose, unit.action));
					}
				}

				if(init_spot){
					// New spot ids follow list order, 0, 1, 2 and so on, as spots are added.
					spots.Add(new Spot(spots.Count, this, upper, data_spot));
				}
			}
		}

		// A carpet's own region is turned off. This keeps it out of region collisions, so other
		// furniture can stand over it.
		if(type == Type.Carpet){
			SetRegionEnabled(false);
		}
	}

	/// <summary>
	/// Rebuilds sort_targets and shadows from the FurnitureParts found under this transform.
	/// Parents are ordered by relation_id and shadows by their index. Lights are collected and
	/// initialised again.
	/// </summary>
	public void SetSortList()
	{
		List<FurnitureParts> list = new List<FurnitureParts>();
		Utils.SetList<FurnitureParts>(transform, list, true);

		sort_targets = new List<FurnitureParts>(list.FindAll(a => a.type == FurnitureParts.SortType.Parent));
		shadows = new List<FurnitureParts>(list.FindAll(a => a.type == FurnitureParts.SortType.Shadow));
		List<FurnitureParts> childs = new List<FurnitureParts>(list.FindAll(a => a.type == FurnitureParts.SortType.Child));

		for(int i = 0; i < sort_targets.Count; i++){
			sort_targets[i].type = FurnitureParts.SortType.Parent;
			// Parents pass their relation_id, while shadows below pass their index in the shadows
			// list.
			sort_targets[i].SetList(sort_targets[i].relation_id);
			renderers.Add(sort_targets[i].Renderer());
		}

		for(int i = 0; i < childs.Count; i++){
			renderers.Add(childs[i].Renderer());
		}

		for(int i = 0; i < shadows.Count; i++){
			shadows[i].type = FurnitureParts.SortType.Shadow;
			shadows[i].SetList(i);
		}

		lights.Clear();
		Utils.SetList<LightObject>(transform, lights, true);
		for(int i = 0; i < lights.Count; i++){
			lights[i].Init(m);
		}

		// Lights are registered with the LightUpper territory only while the application is
		// playing, not in the editor.
		if(Application.isPlaying && lights.Count > 0){
			m.GetTerritory(Territory.Type.LightUpper).AddLightObject(lights);
		}
	}

	/// <summary>
	/// Returns the first EditorObject found under this transform. It logs an error and returns null
	/// when there is none.
	/// </summary>
	public EditorObject GetEditorObject()
	{
		List<EditorObject> list = new List<EditorObject>();
		Utils.SetList<EditorObject>(transform, list, true);
		if(list.Count == 0){
			Debug.LogError("EditorObject is missing");
			return null;
		}
		return list[0];
	}

	public List<Furniture.Spot> spots = new List<Furniture.Spot>();
	public List<LightObject> lights = new List<LightObject>();
	[System.Serializable]
	public class Spot
	{
		public Furniture furniture;
		public RegionUpper region;
		public RouteNode node;
		public int id = -1;
		/// <summary>
		/// Compared with FurnitureParts.relation_id to find the parent part that this spot sorts
		/// against.
		/// </summary>
		public float relation_id;
		public List<Furniture> put_furnitures = new List<Furniture>();
		public Spot(int id, Furniture furniture, RegionUpper region, FurnitureData.RegionSpot data)
		{
			this.id = id;
			this.furniture = furniture;
			this.region = region;
			this.relation_id = data.relation_id;

			this.region.SetLayer(LayerMask.NameToLayer("Furniture Spot"));
			// When the furniture has no manager, the region and the route actions get a null root.
			Transform parent = furniture.m ? furniture.m.transform : null;
			this.region.SetEntity(parent, furniture, data.region.pos);
			this.region.SetColliderProperty(data.region.offset, data.region.size);

			if(data.nodes.Count > 0){
				node = region.GetComponent<RouteNode>();
				node.Init(furniture.m);
				node.motion = data.motion;
				// SetFurniture runs once per node entry. Each entry adds one purpose with its
				// action, rooted at the manager transform.
				foreach(FurnitureData.RegionSpot.Node unit in data.nodes){
					node.SetFurniture(furniture);
					unit.action.SetRoot(parent);
					node.AddPurpose(unit.purpose, Route.SpecificID.None, null, unit.action);
				}
			}
		}

		public RouteNode Node()
		{
			return node;
		}

		/* return -y offset */
		public float SortOffset(Target.Purpose purpose)
		{
			float o = 0f;
			RouteAction action = node.GetAction(purpose);

			int relation_id = action == null ? 0 : action.relation_id;
			Vector2 pos_offset = action == null ? Vector2.zero : action.pos_offset;

			FurnitureParts parts = furniture.sort_targets.Find(p=>(p.relation_id == relation_id));

			if(parts != null){
				// The spot's local y plus the action offset, changed to world space through the
				// region's parent transform.
				Vector2 v = new Vector2(0f, region.transform.localPosition.y + pos_offset.y);
				o = parts.transform.position.y - region.transform.parent.TransformPoint(v).y;
				o -= 0.01f;
			}

			return o;
		}

		/// <summary>
		/// Offset for a part of furniture placed on this spot. Example: if the matching parent is
		/// at y 1.0 with sort_offset 0 and the placed part is at 1.2, then o is -0.2, which becomes
		/// -0.21. A positive result is clamped to 0.
		/// </summary>
		public float SortOffset(Furniture self, FurnitureParts other)
		{
			float o = 0f;
			FurnitureParts search = furniture.sort_targets.Find(p=>(p.relation_id == relation_id));

			if(search != null){
				o = search.transform.position.y - other.transform.position.y + search.sort_offset;
				o = o <= 0f ? o-0.01f : 0f;
			}

			return o;
		}

		public Vector2 CharacterPos(Target.Purpose purpose)
		{
			return node.CharacterPos(purpose);
		}

		public virtual void SetEnabled(bool enabled)
		{
			if(region != null){
				region.SetEnabled(enabled);
			}
		}
	}

	/// <summary>
	/// Leaves the spot this piece rests on before leaving the territory, so the host's spot list
	/// and sort offsets are reset. It then removes the marker and unregisters its lights before
	/// destroying the object.
	/// </summary>
	public void Destroy()
	{
		territory.RemoveRequiredFurniture(this);

		LeaveSpot();
		RemoveFromTerritory();
		DeleteMarker();
		m.GetTerritory(Territory.Type.LightUpper).RemoveLightObject(lights);
		Destroy(gameObject);
	}

	/// <summary>
	/// SetTerritory must come first, because SetRoute registers the nodes with the territory it
	/// sets.
	/// </summary>
	public void AddToTerritory(Territory territory)
	{
		SetTerritory(territory);
		SetRoute();
	}

	/// <summary>
	/// Unregisters the piece, its spot route nodes and its day and night callbacks from the current
	/// territory. The territory field itself is not changed.
	/// </summary>
	public void RemoveFromTerritory()
	{
		territory.RemoveFurniture(this);

		foreach(Spot spot in spots){
			if(spot.Node() != null){
				territory.RemoveRoute(spot.Node());
			}
		}

		RemoveDateEvent();
	}

	public void SetMaterial(MaterialData.Type material_type)
	{
		foreach(Renderer render in renderers){
			if(render != null){
				MaterialData.SetMaterial(material_type, render);
			}
		}
	}

	/// <summary>
	/// Holds the sprite renderers among renderers, then each shadow's sprite renderer.
	/// </summary>
	public List<SpriteRenderer> GetSpriteRendererList()
	{
		List<SpriteRenderer> list = new List<SpriteRenderer>();
		foreach(Renderer render in renderers){
			if(render.GetType() == typeof(SpriteRenderer)){
				list.Add(render as SpriteRenderer);
			}
		}
		foreach(FurnitureParts shadow in shadows){
			list.Add(shadow.GetSpriteRenderer());
		}
		return list;
	}

	/// <summary>
	/// Gives the character the nearest free spot whose node supports the purpose. It returns null
	/// when no such spot exists. Each candidate is stored as (distance × 100, spot index), and the
	/// distance is cut to an int for sorting. For example, 0.234 and 0.5 become 23 and 50, so
	/// distances closer than 0.01 count as equal.
	/// </summary>
	public Spot SetCharacter(Character character, Target.Purpose purpose)
	{
		List<Vector2> distance_list = new List<Vector2>();
		for(int i = 0; i < spots.Count; i++){
			if(spots[i].node != null){
				if(spots[i].node.Contains(purpose, Route.SpecificID.None)){
					distance_list.Add(new Vector2(Vector2.Distance(character.transform.localPosition, spots[i].CharacterPos(purpose))*100, i));
				}
			}
		}
		distance_list.Sort((Vector2 a, Vector2 b)=>((int)a.x - (int)b.x));

		for(int i = 0; i < distance_list.Count; i++){
			Furniture.Spot spot = spots[(int)distance_list[i].y];
			if(!spot.node.IsOccupied(character)){
				spot.node.Use(character);
				// The character is layered against the spot's parent part from then on, until
				// DelCharacter sets the offset back to 0.
				character.SetSortOffset(spot.SortOffset(purpose));

				return spot;
			}
		}
		return null;
	}

	public void ReleaseSpotAll()
	{
		foreach(Spot spot in spots){
			DelCharacter(spot);
		}
	}
	/// <summary>
	/// Resets the node character's sort offset, then releases that character from the node. It does
	/// nothing for a null spot or a spot without a node.
	/// </summary>
	public void DelCharacter(Spot spot)
	{
		if(spot != null){
			if(spot.node != null){
				if(spot.node.character != null){
					spot.node.character.SetSortOffset(0f);
				}
				spot.node.Release(spot.node.character);
			}
		}
	}

	/// <summary>
	/// Places the furniture on the first spot that accepts it, in spots order.
	/// </summary>
	public Spot AddFurniture(Furniture furniture)
	{
		for(int i = 0; i < spots.Count; i++){
			Spot spot = AddFurniture(spots[i], furniture);
			if(spot != null){
				return spot;
			}
		}

		return null;
	}

	/// <summary>
	/// Puts a furniture on one spot. When the spot has a node that is occupied, it returns null and
	/// changes nothing. Otherwise each parent part of the placed furniture gets a sort offset
	/// against this spot.
	/// </summary>
	public Spot AddFurniture(Spot spot, Furniture furniture)
	{
		if(spot.node != null){
			if(!spot.node.IsOccupied(this)){
				spot.node.Use(furniture);
			}else{
				return null;
			}
		}

		foreach(FurnitureParts parts in furniture.sort_targets){
			parts.SetSortOffset(spot.SortOffset(this, parts));
		}

		Utils.CheckAdd(spot.put_furnitures, furniture);
		return spot;
	}

	/// <summary>
	/// Undoes AddFurniture. It releases the node, removes the furniture from put_furnitures, and
	/// sets all its sort offsets back to 0.
	/// </summary>
	public void RemoveFurniture(Spot spot, Furniture furniture)
	{
		if(spot.node != null){
			spot.node.Release(furniture);
		}
		spot.put_furnitures.Remove(furniture);

		foreach(FurnitureParts parts in furniture.sort_targets){
			parts.SetSortOffset(0f);
		}
		furniture.SetSortOffset(0f);
	}

	/// <summary>
	/// True when no spot holds a furniture and no spot node is occupied, and also when there are no
	/// spots. OnTouch only lets a piece be selected when this is true.
	/// </summary>
	public bool IsOpenSpot()
	{
		bool is_open = true;
		if(spots.Count != 0){
			for(int i = 0; i < spots.Count && is_open; i++){
				if(spots[i].put_furnitures.Count != 0 || ((spots[i].node != null) && spots[i].node.IsOccupied(null))){
					is_open = false;
				}
			}
		}
		return is_open;
	}

	/// <summary>
	/// True when at least one spot has nothing on it and a node that is not occupied. Spots without
	/// a node never count as free.
	/// </summary>
	public bool IsFreeSpot()
	{
		bool is_free = false;
		if(spots.Count != 0){
			for(int i = 0; i < spots.Count && !is_free; i++){
				if(spots[i].put_furnitures.Count == 0 && ((spots[i].node != null) && !spots[i].node.IsOccupied(null))){
					is_free = true;
				}
			}
		}
		return is_free;
	}

	public void SetRegionEnabled(bool enabled)
	{
		if(region != null){
			region.SetEnabled(enabled);
		}
	}

	public void SetSpotEnabled(bool enabled)
	{
		foreach(Spot spot in spots){
			spot.SetEnabled(enabled);
		}
	}

	public bool SpotExist(Target.Purpose purpose, Route.SpecificID id)
	{
		foreach(Spot spot in spots){
			RouteNode node = spot.Node();
			if(node != null && node.Contains(purpose, id)){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Skipped in the shop field. Otherwise each specific part is set to the current time zone's
	/// look, and its handlers are registered for Morning, Daytime and Night.
	/// </summary>
	void AddDateEvent()
	{
		if((m.scene_type != Manager.SceneType.Field) || ((Field)m).type != Field.Type.Shop){
			for(int i = 0; i < specific_parts.Count; i++){
				if(DateManager.GetTimeZone() == DateManager.TimeZone.Morning || DateManager.GetTimeZone() == DateManager.TimeZone.Daytime){
					specific_parts[i].SetDaytime();
				}
				else if(DateManager.GetTimeZone() == DateManager.TimeZone.Night){
					specific_parts[i].SetNight();
				}
				DateManager.Add(DateManager.TimeZone.Morning, specific_parts[i].SetDaytime);
				DateManager.Add(DateManager.TimeZone.Daytime, specific_parts[i].SetDaytime);
				DateManager.Add(DateManager.TimeZone.Night, specific_parts[i].SetNight);
			}
		}
	}

	void RemoveDateEvent()
	{
		if((m.scene_type != Manager.SceneType.Field) || ((Field)m).type != Field.Type.Shop){
			for(int i = 0; i < specific_parts.Count; i++){
				DateManager.Remove(DateManager.TimeZone.Morning, specific_parts[i].SetDaytime);
				DateManager.Remove(DateManager.TimeZone.Daytime, specific_parts[i].SetDaytime);
				DateManager.Remove(DateManager.TimeZone.Night, specific_parts[i].SetNight);
			}
		}
	}

	public void SetVisibility(bool visibility)
	{
		foreach(FurnitureParts sorts in sort_targets){
			sorts.SetVisibility(visibility);
		}
		foreach(FurnitureParts sorts in shadows){
			sorts.SetVisibility(visibility);
		}
	}

	/// <summary>
	/// Checks whether the region's corners, at this local position, fit inside the screen corners
	/// using a 0.4 argument.
	/// </summary>
	public bool IsFitScreen()
	{
		return UI.screen_corner.FitIn(region.Corner(transform.localPosition), 0.4f);
	}

	/// <summary>
	/// Finds the spot whose route node is the given route, or returns null.
	/// </summary>
	public Spot IsMySpot(Route route)
	{
		foreach(Spot spot in spots){
			if(spot.Node() == route){
				return spot;
			}
		}
		return null;
	}

	/// <summary>
	/// Makes the piece visible only inside the Field mask layer. When it has a region, the region's
	/// layer becomes Field Furniture.
	/// </summary>
	public void FieldMask(MaterialData.Type material_type = MaterialData.Type.None)
	{
		int mask_layer = LayerMask.NameToLayer("Field");

		if(region != null){
			region.gameObject.layer = LayerMask.NameToLayer("Field Furniture");
		}

		CustomMask(SpriteMaskInteraction.VisibleInsideMask, mask_layer, material_type);
	}

	/// <summary>
	/// Disabled parts are skipped. Shadows keep their material because None is passed, while lights
	/// get only the layer and mask change.
	/// </summary>
	public void CustomMask(SpriteMaskInteraction mask, int layer, MaterialData.Type material_type)
	{
		foreach(FurnitureParts sorts in sort_targets){
			if(sorts.enabled){
				sorts.CustomMask(mask, layer, material_type);
			}
		}
		foreach(FurnitureParts sorts in shadows){
			if(sorts.enabled){
				sorts.CustomMask(mask, layer, MaterialData.Type.None);
			}
		}
		foreach(LightObject light in lights){
			light.renderer.gameObject.layer = layer;
			light.renderer.maskInteraction = mask;
		}
	}

	[HideInInspector] public Transform ui_pos_obj;
	public enum State
	{
		None     = 0,
		Select   = 1,
		Carry    = 2,
		Error    = 3,
	}
	/// <summary>
	/// Z depth used while a piece is selected or carried. Leaving select mode sets z back to 0.
	/// </summary>
	private const float MOVE_Z = -1.5f;

	public State state = State.None;

	public TouchEvent touch;
	public Common.RegionMarker region_marker;
	/// <summary>
	/// The spot this piece currently rests on. It is set by PutSpot and cleared by LeaveSpot.
	/// </summary>
	private Furniture.Spot stay_spot;
	/// <summary>
	/// Distance from the touch point to the piece's position when a drag starts. It keeps the piece
	/// from jumping under the finger.
	/// </summary>
	private Vector2 touch_offset;
	/// <summary>
	/// The territory that placement is checked against while selected. CheckSafeRegion may replace
	/// it, and it is null outside select mode.
	/// </summary>
	public Territory now_territory;

	/// <summary>
	/// Height the piece is raised on select and lowered on release. Shadows move the opposite way.
	/// </summary>
	const float SELECT_ON_Y = 0.05f;
	const float SELECT_OFF_Y = -0.05f;
	/// <summary>
	/// Selects the piece on a click, but only in makeover mode. The piece must be idle with nothing
	/// on or using its spots, and the controller must accept it.
	/// </summary>
	private void OnTouch(TouchEvent touch)
	{
		if(FurnitureController.IsMakeover()){
			if(state == State.None){
				if(IsOpenSpot()){
					if(FurnitureController.Regist(this)){
						other_spots.Clear();
						SetSelectMode(true);
						FurnitureController.SetButtonSelected(region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(this.type, this.id, 1));
						SetCursor();
						Sound.PlaySe(Sound.SeType.Character_Touch);
					}
				}
			}
		}
	}

	protected virtual void OnCarry(TouchEvent touch)
	{
		if(state == State.Carry){
			// Changes the touch point, less the drag offset, into manager-local space, and sets
			// the carry depth.
			Vector2 pos = m.transform.InverseTransformPoint(new Vector2(touch.param.pos.x - touch_offset.x, touch.param.pos.y - touch_offset.y));
			Utils.SetPosition(transform, Utils.Ceil3rd(new Vector3(pos.x, pos.y, MOVE_Z)));
			CheckSafeRegion();
		}
	}

	protected virtual void OnCarryStart(TouchEvent touch)
	{
		if(state == State.Select){
			state = State.Carry;
			touch_offset = new Vector2(touch.param.pos.x - this.transform.position.x, touch.param.pos.y - this.transform.position.y);
			FurnitureController.SetButtonCarry();
		}
	}

	/// <summary>
	/// Checks the position once more on release, then returns to Select and refreshes the
	/// controller buttons.
	/// </summary>
	protected virtual void OnCarryEnd(TouchEvent touch)
	{
		if(state == State.Carry){
			CheckSafeRegion();
			state = State.Select;
			FurnitureController.SetButtonSelected(region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(this.type, this.id, 1));
		}
	}

	/// <summary>
	/// Nudges a selected piece by 0.01 in the direction pressed, then checks the new position
	/// again.
	/// </summary>
	public void OnMove(Dir dir)
	{
		if(state == State.Select){
			float off_x = dir == Dir.Left ? -0.01f : dir == Dir.Right ? 0.01f : 0f;
			float off_y = dir == Dir.Down ? -0.01f : dir == Dir.Up    ? 0.01f : 0f;
			Utils.SetPosition(transform, new Vector3(transform.localPosition.x+off_x, transform.localPosition.y+off_y, MOVE_Z));
			CheckSafeRegion();

			FurnitureController.SetButtonSelected(region_marker.IsAvailable(), m.data.furniture_stock.IsPossibleAdd(this.type, this.id, 1));
		}
	}

	/// <summary>
	/// Switching on raises the piece and makes the MakeoverCarry territory its home after it leaves
	/// its spot and territory. Switching off lowers it and puts it into a spot it fits or into the
	/// first territory that accepts it.
	/// </summary>
	public void SetSelectMode(bool on)
	{
		state = on ? State.Select : State.None;
		// The region's world position is saved and restored, so raising the sprite does not move
		// the collision area used for the placement checks.
		Vector2 v2 = region.transform.position;

		Utils.SetPosition(transform, new Vector3(transform.localPosition.x, transform.localPosition.y + (on ? SELECT_ON_Y : SELECT_OFF_Y), on ? MOVE_Z : 0f));

		foreach(FurnitureParts shadow in shadows){
			Utils.SetPosition(shadow.transform, new Vector2(shadow.transform.localPosition.x, shadow.transform.localPosition.y + (on ? SELECT_OFF_Y : SELECT_ON_Y)));
		}

		region.transform.position = v2;

		if(on){
			if(stay_spot != null){
				// The spot it is leaving is kept as a candidate, so the piece can be dropped back
				// where it was.
				other_spots.Add(stay_spot);
			}
			LeaveSpot();
			now_territory = territory;
			RemoveFromTerritory();
			SetTerritory(m.GetTerritory(Territory.Type.MakeoverCarry));
			CreateMarker();
			CheckSafeRegion();
		}else{
			// Taken out of MakeoverCarry before placement. In the spot case, PutSpot runs before
			// AddToTerritory joins the host's territory.
			territory.RemoveFurniture(this);
			Spot in_spot = GetFitInSpot();
			if(in_spot != null){
				PutSpot(in_spot);
				AddToTerritory(in_spot.region.entity.territory);
			}else{
				AddToTerritory(SearchTerritory());
			}
			RemoveDateEvent();
			now_territory = null;
			DeleteMarker();
		}
	}

	public bool IsAvailableSetting()
	{
		return region_marker.IsAvailable();
	}

	/// <summary>
	/// The host is the entity that owns the spot's region. reference_unique_id records the host's
	/// unique_id.
	/// </summary>
	public void PutSpot(Spot spot)
	{
		Furniture furniture = (Furniture)spot.region.entity;
		stay_spot = furniture.AddFurniture(spot, this);
		reference_unique_id = furniture.unique_id;
	}

	public void LeaveSpot()
	{
		if(stay_spot != null){
			stay_spot.furniture.RemoveFurniture(stay_spot, this);
			stay_spot = null;
			reference_unique_id = -1;
		}
	}

	public Spot GetStaySpot()
	{
		return stay_spot;
	}

	/// <summary>
	/// Returns the first territory in the manager's list that accepts this piece's region corners,
	/// or null.
	/// </summary>
	Territory SearchTerritory()
	{
		Utils.Corner corner = region.Corner();
		List<Territory> territories = m.GetTerritoryList();
		Territory territory = null;
		for(int i = 0; i < territories.Count && territory == null; i++){
			if(territories[i].IsAvailable(this, corner)){
				territory = territories[i];
			}
		}
		return territory;
	}

	/// <summary>
	/// Colours the marker. Blue means a fitting spot with no overlapping furniture and no character
	/// using it, or a free area that overlaps no other furniture, though carpets may overlap. Red
	/// means any other case.
	/// </summary>
	void CheckSafeRegion()
	{
		if(!now_territory.IsAvailable(this, region.Corner())){
			Spot spot = GetFitInSpot();

			if(spot != null){
				if(OverlapSpotFurniture(spot) == null && UseSpotCharacter(spot) == null){
					SetMarkerBlue();
				}else{
					SetMarkerRed();
				}
			}else{
				// A territory found here passed the IsAvailable test on the same corners, so the
				// recursive call goes to the available branch.
				Territory territory = SearchTerritory();
				if(territory == null){
					SetMarkerRed();
				}else{
					now_territory = territory;
					CheckSafeRegion();
				}
			}
		}else{
			Spot spot = GetFitInSpot();

			if(spot != null){
				if(OverlapSpotFurniture(spot) == null && UseSpotCharacter(spot) == null){
					SetMarkerBlue();
				}else{
					SetMarkerRed();
				}
			}else{
				Furniture furniture = OverlapFurniture();
				if(null != furniture && type != Type.Carpet){
					SetMarkerRed();
				}else{
					SetMarkerBlue();
				}
			}
		}
	}

	Furniture OverlapFurniture()
	{
		List<Territory> territories = m.GetTerritoryList();
		foreach(Territory territory in territories){
			Furniture furniture = territory.OverlapFurniture(this);
			if(furniture != null) return furniture;
		}
		return null;
	}

	/// <summary>
	/// Checks only the spots collected by the collision callbacks, in their sorted order. It
	/// returns the first whose region corners fit this piece's region corners.
	/// </summary>
	Spot GetFitInSpot()
	{
		if(other_spots.Count != 0){
			foreach(Spot spot in other_spots){
				if(spot.region.Corner().FitIn(region.Corner())){
					return spot;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The same fit test as above, but over all spots of the given furniture.
	/// </summary>
	public Spot GetFitInSpot(Furniture other_furniture)
	{
		foreach(Spot spot in other_furniture.spots){
			if(spot.region.Corner().FitIn(region.Corner())){
				return spot;
			}
		}
		return null;
	}

	void CreateMarker()
	{
		region_marker = Common.CreateRegionMarker(m, this);
		// Needs at least one renderer. The marker uses the first and last renderers' sorting
		// orders as its range.
		region_marker.SetOrder(renderers[0].sortingOrder, renderers[renderers.Count-1].sortingOrder);

		SetMaterial(MaterialData.Type.CharacterNoLighting);
	}

	void DeleteMarker()
	{
		SetMaterial(MaterialData.Type.Character);

		if(region_marker != null){
			region_marker.Remove();
			region_marker = null;
		}
	}

	void SetMarkerBlue()
	{
		SetMaterial(MaterialData.Type.CharacterNoLighting);
		region_marker.SetAvailable(true, Territory.Type.MakeoverBottom);
	}

	void SetMarkerRed()
	{
		SetMaterial(MaterialData.Type.UIOutlineRed);
		// A red marker reports the territory type being checked. A blue one always reports
		// MakeoverBottom.
		region_marker.SetAvailable(false, now_territory.type);
	}

	/// <summary>
	/// Spots whose regions the selected or carried piece is touching, kept ordered by their host's
	/// local y.
	/// </summary>
	public List<Spot> other_spots =  new List<Spot>();

	public override void OccurCollisionEnter(Region region, Entity other, Collider2D col)
	{
		if(other.gameObject != this.gameObject){
			if(state == State.Carry || state == State.Select){
				Spot other_spot = GetOtherSpot(col);
				if(other_spot != null){
					Utils.CheckAdd(other_spots, other_spot);
					// Sorted by the host's local y from low to high, so GetFitInSpot tries the
					// lowest host first.
					other_spots.Sort((Spot a, Spot b)=>a.furniture.transform.localPosition.y.CompareTo(b.furniture.transform.localPosition.y));
				}
			}
		}
	}
	
	public override void OccurCollisionExit(Region region, Entity other, Collider2D col)
	{
		if(other.gameObject != this.gameObject){
			if(state == State.Carry || state == State.Select){
				Spot other_spot = GetOtherSpot(col);
				if(other_spot != null){
					other_spots.Remove(other_spot);
				}
			}
		}
	}

	/// <summary>
	/// An idle piece that rests on no spot snaps onto another piece's spot when its own region fits
	/// inside it. The other piece must not be itself and must not be selected or carried. It then
	/// moves into that host's territory.
	/// </summary>
	public override void OccurCollisionStay(Region region, Entity other, Collider2D col)
	{
		if(other.gameObject != this.gameObject){
			if(state == State.None && stay_spot == null){
				if(region == this.region){
					Spot other_spot = GetOtherSpot(col);
					if(other_spot != null){
						if(other_spot.region.entity != this && ((Furniture)other_spot.region.entity).state != State.Select && ((Furniture)other_spot.region.entity).state != State.Carry){
							if(other_spot.region.Corner().FitIn(region.Corner())){
								PutSpot(other_spot);
								RemoveFromTerritory();
								AddToTerritory(other_spot.region.entity.territory);
							}
						}
					}
				}

			}
		}
	}

	/// <summary>
	/// Returns a spot only when the collider's Region is an upper region owned by a furniture. The
	/// collider must carry a Region component.
	/// </summary>
	public Spot GetOtherSpot(Collider2D col)
	{
		Region comp = col.GetComponent<Region>();
		if(comp.type == Region.Type.Upper && comp.entity.usage == Usage.Furniture){
			 foreach(Furniture.Spot spot in ((Furniture)comp.entity).spots){
				if(spot.region == comp){
					return spot;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first furniture already on the spot that overlaps this piece's region corners.
	/// </summary>
	public Furniture OverlapSpotFurniture(Spot spot)
	{
		Utils.Corner own_c = region.Corner();
		foreach(Furniture furniture in spot.put_furnitures){
			if(furniture.Overlap(own_c)){
				return furniture;
			}
		}
		return null;
	}

	public Character UseSpotCharacter(Spot spot)
	{
		if(spot.node != null){
			return spot.node.character;
		}
		return null;
	}

	/// <summary>
	/// The parent part with the lowest local y. Aggregate throws on an empty sequence, so
	/// sort_targets must not be empty.
	/// </summary>
	public FurnitureParts GetBottomParts()
	{
		return sort_targets.Aggregate((result, next) => result.transform.localPosition.y < next.transform.localPosition.y ? result : next);
	}

	SpriteRenderer cursor;
	/// <summary>
	/// Places the direction cursor next to the touch collider. For Down it is rotated 90 degrees
	/// and placed below the collider, by half the collider height plus the cursor width plus 0.1.
	/// It is drawn one order above the manager's last order.
	/// </summary>
	public void SetCursor()
	{
		RemoveCursor();

		cursor = Utils.Load("Prefab/Common/furniture_dir", transform).GetComponent<SpriteRenderer>();
		cursor.sortingOrder = m.last_order_in_layer + 1;

		Vector2 t_pos = touch.transform.localPosition;
		Vector2 size = touch.GetColliderSize();
		Vector2 offset = touch.GetColliderOffset();

		float x = 0f;
		float y = 0f;
		if(dir == Dir.Down)
		{
			cursor.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			x = t_pos.x+offset.x + (cursor.size.y/2);
			y = t_pos.y+offset.y - (size.y/2 + cursor.size.x + 0.1f);
		}else if(dir == Dir.Up){
			cursor.transform.rotation = Quaternion.Euler(0f, 0f, 270f);
			x = t_pos.x+offset.x - (cursor.size.y/2);
			y = t_pos.y+offset.y + (size.y/2 + cursor.size.x + 0.02f);
		}else if(dir == Dir.Left){
			x = t_pos.x+offset.x - (size.x/2 + cursor.size.y + 0.02f);
			y = t_pos.y+offset.y - (cursor.size.x/2);
		}else if(dir == Dir.Right){
			x = t_pos.x+offset.x - (size.x/2 + cursor.size.y + 0.02f);
			y = t_pos.y+offset.y - (cursor.size.x/2);
		}

		Utils.SetPosition(cursor.transform, new Vector2(x, y));
	}

	public void RemoveCursor()
	{
		if(cursor != null){
			Destroy(cursor.gameObject);
			cursor = null;
		}
	}

	public static int FurnitureCount()
	{
		int count = 0;
		// Adds up MAX over every type from 0 to Max - 1.
		for(int i = 0; i < (int)Type.Max; i++) count += Furniture.MAX[i];
		return count;
	}


	public static Data.AreaData.eArea GetSaleArea(Type type, int id)
	{
		// Returns the sale area stored in the parts data for this type and id.
		return FurnitureData.GetPartsData(type, id).area;
	}
}
