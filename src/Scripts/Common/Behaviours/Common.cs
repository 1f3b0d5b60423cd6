/*
 * Shared helpers and small self-managing visual objects for the game scenes. Static predicates
 * sort ParttimeManager and customer states into groups such as harvesting, flyer work, cooking or
 * status faults, and map harvest states and fields to food types. Factory methods load prefabs
 * from Resources and position them under a given parent. Nested classes wrap spawned objects such
 * as bones, balloons, smoke, lock icons and markers. Most derive from Owner, whose Behavior
 * component counts down a time limit each frame and then destroys the object through
 * Owner.Timeout, while subclasses hook per-frame logic into Post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Common : MonoBehaviour
{
	/// <summary>
	/// Gives obj a kinematic Rigidbody2D and a trigger BoxCollider2D with the given offset and
	/// size. The body is required for Unity to report trigger contacts, and kinematic keeps physics
	/// from moving the object. Calling this twice on the same object adds a second collider.
	/// </summary>
	public static void AddCollider(GameObject obj, Vector2 offset, Vector2 size)
	{
		Rigidbody2D rigidbody2D = obj.AddComponent<Rigidbody2D>();
		rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
		rigidbody2D.simulated = true;
		BoxCollider2D boxCollider2D = obj.AddComponent<BoxCollider2D>();
		boxCollider2D.offset = offset;
		boxCollider2D.size = size;
		boxCollider2D.isTrigger = true;
	}

	public static bool IsHarvestStrawberry(ParttimeManager.eState state)
	{
		// A state counts as strawberry harvesting in all three phases: on the way (GO_), working
		// (FARM_) and staying (STAY_). The banana, grape, fish and mushroom checks below follow
		// the same three-phase pattern.
		return state == ParttimeManager.eState.GO_FARM_STRAWBERRY || state == ParttimeManager.eState.FARM_STRAWBERRY || state == ParttimeManager.eState.STAY_FARM_STRAWBERRY;
	}

	public static bool IsHarvestBanana(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.GO_FARM_BANANA || state == ParttimeManager.eState.FARM_BANANA || state == ParttimeManager.eState.STAY_FARM_BANANA;
	}

	public static bool IsHarvestGrape(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.GO_FARM_GRAPE || state == ParttimeManager.eState.FARM_GRAPE || state == ParttimeManager.eState.STAY_FARM_GRAPE;
	}

	public static bool IsHarvestFish(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.GO_FARM_FISH || state == ParttimeManager.eState.FARM_FISH || state == ParttimeManager.eState.STAY_FARM_FISH;
	}

	public static bool IsHarvestMushroom(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.GO_FARM_MUSHROOM || state == ParttimeManager.eState.FARM_MUSHROOM || state == ParttimeManager.eState.STAY_FARM_MUSHROOM;
	}

	public static bool IsHarvest(ParttimeManager.eState state)
	{
		// True for any of the five crops in any phase. IsStayHarvest below keeps only the STAY_
		// phase.
		return Common.IsHarvestStrawberry(state) || Common.IsHarvestBanana(state) || Common.IsHarvestGrape(state) || Common.IsHarvestFish(state) || Common.IsHarvestMushroom(state);
	}

	public static bool IsStayHarvest(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.STAY_FARM_STRAWBERRY || state == ParttimeManager.eState.STAY_FARM_BANANA || state == ParttimeManager.eState.STAY_FARM_GRAPE || state == ParttimeManager.eState.STAY_FARM_FISH || state == ParttimeManager.eState.STAY_FARM_MUSHROOM;
	}

	/// <summary>
	/// Maps any phase of a crop to its harvest field, e.g. STAY_FARM_GRAPE gives
	/// Field.Type.HarvestGrape. Non-harvest states give Field.Type.None.
	/// </summary>
	public static Field.Type GetHarvestPlace(ParttimeManager.eState state)
	{
		Field.Type result = Field.Type.None;
		if (Common.IsHarvestStrawberry(state))
		{
			result = Field.Type.HarvestStrawberry;
		}
		else if (Common.IsHarvestBanana(state))
		{
			result = Field.Type.HarvestBanana;
		}
		else if (Common.IsHarvestGrape(state))
		{
			result = Field.Type.HarvestGrape;
		}
		else if (Common.IsHarvestFish(state))
		{
			result = Field.Type.HarvestFish;
		}
		else if (Common.IsHarvestMushroom(state))
		{
			result = Field.Type.HarvestMushroom;
		}
		return result;
	}

	public static bool IsGoHarvest(ParttimeManager.eState state)
	{
		// This is a range test on the numeric enum values, so every eState declared between
		// GO_FARM_STRAWBERRY and GO_FARM_BANANA also counts. Reordering the enum changes the
		// result.
		return state >= ParttimeManager.eState.GO_FARM_STRAWBERRY && state <= ParttimeManager.eState.GO_FARM_BANANA;
	}

	public static bool IsFlyer(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.GO_FLYER || state == ParttimeManager.eState.FLYER || state == ParttimeManager.eState.STAY_FLYER;
	}

	public static bool IsStayFlyer(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.STAY_FLYER;
	}

	public static bool IsCooking(ParttimeManager.eState state)
	{
		// TRASH, GIFT_CREPE and GIFT_DRINK count as cooking along with GO_COOKING and COOKING.
		return state == ParttimeManager.eState.GO_COOKING || state == ParttimeManager.eState.COOKING || state == ParttimeManager.eState.TRASH || state == ParttimeManager.eState.GIFT_CREPE || state == ParttimeManager.eState.GIFT_DRINK;
	}

	/// <summary>
	/// Customer states for the first purchase slot: walking to it or waiting at it. IsOrder2 and
	/// IsOrder3 do the same for slots 2 and 3.
	/// </summary>
	public static bool IsOrder1(Data.StoreData.Customer.eState state)
	{
		return state == Data.StoreData.Customer.eState.GO_PURCHASE_1 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_1;
	}

	public static bool IsOrder2(Data.StoreData.Customer.eState state)
	{
		return state == Data.StoreData.Customer.eState.GO_PURCHASE_2 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_2;
	}

	public static bool IsOrder3(Data.StoreData.Customer.eState state)
	{
		return state == Data.StoreData.Customer.eState.GO_PURCHASE_3 || state == Data.StoreData.Customer.eState.WAIT_PURCHASE_3;
	}

	public static bool IsGoPurchase(Data.StoreData.Customer.eState state)
	{
		return state == Data.StoreData.Customer.eState.GO_PURCHASE_1 || state == Data.StoreData.Customer.eState.GO_PURCHASE_2 || state == Data.StoreData.Customer.eState.GO_PURCHASE_3;
	}

	public static Transform CreateTargetCursor(Transform parent)
	{
		// Instantiates the target prefab as a child of parent. The cast throws if the loaded asset
		// is not a GameObject.
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefab/Common/target"), parent);
		return gameObject.transform;
	}

	public static bool IsHarvestField(Field.Type type)
	{
		return type == Field.Type.HarvestStrawberry || type == Field.Type.HarvestBanana || type == Field.Type.HarvestGrape || type == Field.Type.HarvestFish || type == Field.Type.HarvestMushroom;
	}

	/// <summary>
	/// Inverse of the harvest field mapping, e.g. HarvestFish gives FISH. Any non-harvest field
	/// gives NONE.
	/// </summary>
	public static Data.eFoodType FieldToFoodType(Field.Type type)
	{
		Data.eFoodType result = Data.eFoodType.NONE;
		if (type == Field.Type.HarvestStrawberry)
		{
			result = Data.eFoodType.STRAWBERRY;
		}
		else if (type == Field.Type.HarvestBanana)
		{
			result = Data.eFoodType.BANANA;
		}
		else if (type == Field.Type.HarvestGrape)
		{
			result = Data.eFoodType.GRAPE;
		}
		else if (type == Field.Type.HarvestFish)
		{
			result = Data.eFoodType.FISH;
		}
		else if (type == Field.Type.HarvestMushroom)
		{
			result = Data.eFoodType.MUSHROOM;
		}
		return result;
	}

	/// <summary>
	/// Only the working FARM_ states yield a food. GO_FARM_BANANA or STAY_FARM_BANANA give NONE,
	/// unlike GetHarvestPlace, which accepts all three phases.
	/// </summary>
	public static Data.eFoodType StateToFoodType(ParttimeManager.eState state)
	{
		Data.eFoodType result = Data.eFoodType.NONE;
		if (state == ParttimeManager.eState.FARM_STRAWBERRY)
		{
			result = Data.eFoodType.STRAWBERRY;
		}
		else if (state == ParttimeManager.eState.FARM_BANANA)
		{
			result = Data.eFoodType.BANANA;
		}
		else if (state == ParttimeManager.eState.FARM_GRAPE)
		{
			result = Data.eFoodType.GRAPE;
		}
		else if (state == ParttimeManager.eState.FARM_FISH)
		{
			result = Data.eFoodType.FISH;
		}
		else if (state == ParttimeManager.eState.FARM_MUSHROOM)
		{
			result = Data.eFoodType.MUSHROOM;
		}
		return result;
	}

	public static bool IsStatusSLeep(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.SLEEPY || state == ParttimeManager.eState.SLEEPING;
	}

	public static bool IsStatusHungry(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.HUNGRY || state == ParttimeManager.eState.WAIT_CATERING || state == ParttimeManager.eState.EATING;
	}

	public static bool IsStatusShower(ParttimeManager.eState state)
	{
		return state == ParttimeManager.eState.SHOWER || state == ParttimeManager.eState.FILTHY;
	}

	public static bool IsStatusFault(ParttimeManager.eState state)
	{
		// A fault is any sleep, hunger or shower status. Hunger includes waiting for catering and
		// eating.
		return Common.IsStatusSLeep(state) || Common.IsStatusHungry(state) || Common.IsStatusShower(state);
	}

	/// <summary>
	/// The marker is created under the parent entity and sized from its region collider; see
	/// RegionMarker. The instance name is reset to the prefab name so it carries no "(Clone)"
	/// suffix.
	/// </summary>
	public static Common.RegionMarker CreateRegionMarker(Manager m, Entity parent)
	{
		GameObject original = (GameObject)Resources.Load("Prefab/Common/marker");
		Common.RegionMarker regionMarker = new Common.RegionMarker(m, UnityEngine.Object.Instantiate<GameObject>(original, parent.transform).GetComponent<Transform>(), parent);
		regionMarker.obj.name = original.name;
		return regionMarker;
	}

	/// <summary>
	/// Copies the prefab name onto the instance, then places it at pos in parent-local space.
	/// </summary>
	public static GameObject CreateLockIcon(Transform parent, Vector2 pos)
	{
		GameObject lockIcon = PrefabData.GetLockIcon();
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(lockIcon, parent);
		gameObject.name = lockIcon.name;
		Utils.SetPosition(gameObject.transform, pos);
		return gameObject;
	}

	public static bool IsHeadParts(CharacterParts.Parts parts)
	{
		// Range test on CharacterParts.Parts: Bangs and every part declared before it count as
		// head parts, so the enum order matters.
		return parts <= CharacterParts.Parts.Bangs;
	}

	/// <summary>
	/// Loads the recommendation banner under t at pos and sets its title sprite for the given
	/// language. Releasing a click on it forwards to LinkEvent.PushedRecommend with index 0.
	/// </summary>
	public static void SetBannerPixelfarm(Transform t, Vector2 pos, Data.eLang lang)
	{
		GameObject gameObject = Utils.Load("Prefab/Recommend/recommend_pixelfarm_banner", t);
		Utils.SetPosition(gameObject.transform, pos);
		TouchEvent touch = gameObject.GetComponent<TouchEvent>();
		touch.ClickUp.AddListener(delegate
		{
			Common.OnClickupPixelFarmBanner(touch);
		});
		SpriteRenderer component = gameObject.transform.Find("title").GetComponent<SpriteRenderer>();
		component.sprite = SpriteCommon.GetPixelFarmTitle(lang);
	}

	private static void OnClickupPixelFarmBanner(TouchEvent touch)
	{
		LinkEvent.PushedRecommend(0);
	}

	/// <summary>
	/// Adds a bone_plus prefab under root and lets BonePlus configure its level display for the
	/// given button.
	/// </summary>
	public static void SetBonePlus(Manager manager, ButtonObject button, GameObject root)
	{
		BonePlus component = Utils.Load("Prefab/Common/bone_plus", root.transform).GetComponent<BonePlus>();
		component.SetLevel(manager, button, root);
	}

	/// <summary>
	/// Overload that attaches bone_plus to a drink and configures it with the area and the drink's
	/// id.
	/// </summary>
	public static void SetBonePlus(Manager m, Data.AreaData.eArea area, Drink drink)
	{
		BonePlus component = Utils.Load("Prefab/Common/bone_plus", drink.transform).GetComponent<BonePlus>();
		component.SetDrink(m, area, drink.id, drink);
	}

	public static bool IsFeelTypeCrepe(Feels.Type type)
	{
		// Feel types for the five crepe foods. Drinks are tested separately below, so a DrinkGrape
		// feel is not a crepe feel.
		return type == Feels.Type.Strawberry || type == Feels.Type.Banana || type == Feels.Type.Grape || type == Feels.Type.Fish || type == Feels.Type.Mushroom;
	}

	public static bool IsFeelTypeDrink(Feels.Type type)
	{
		return type == Feels.Type.DrinkCoke || type == Feels.Type.DrinkGinger || type == Feels.Type.DrinkGrape || type == Feels.Type.DrinkBanana || type == Feels.Type.DrinkVanilla || type == Feels.Type.DrinkChocolate;
	}

	/// <summary>
	/// A pin sprite placed under root with a line stretched back toward owner. Update must be
	/// called whenever the target or the owner moves.
	/// </summary>
	public class Pin
	{
		public GameObject obj;

		public SpriteRenderer line;

		private Transform root;

		private Transform owner;

		public Pin(Transform _root, Transform _owner)
		{
			this.root = _root;
			this.owner = _owner;
			GameObject pin = PrefabData.GetPin();
			this.obj = UnityEngine.Object.Instantiate<GameObject>(pin, this.root, false);
			this.obj.name = pin.name;
			// The line renderer is a "line" child of the pin prefab. Update resizes and rotates
			// it.
			this.line = this.obj.transform.Find("line").GetComponent<SpriteRenderer>();
		}

		/// <summary>
		/// Moves the pin to target in root-local space and stretches the line over the distance to
		/// the owner, also measured in root space, minus 0.1. For example, a distance of 2.0 gives
		/// a line width of 1.9. The line is then rotated by the angle Utils.GetAngle computes from
		/// the line's world position to the owner.
		/// </summary>
		public void Update(Vector2 target)
		{
			Utils.SetPosition(this.obj.transform, target);
			float num = Vector2.Distance(target, this.root.InverseTransformPoint(this.owner.transform.position));
			this.line.size = new Vector2(num - 0.1f, this.line.size.y);
			float angle = Utils.GetAngle(this.line.transform.position, this.owner.transform.position);
			this.line.transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}

		public void Destroy()
		{
			// obj is cleared after Destroy, so calling Update afterwards throws.
			UnityEngine.Object.Destroy(this.obj);
			this.obj = null;
		}
	}

	/// <summary>
	/// A collectible bone spawned in the scene. The static lists track every live bone and those
	/// flying to the UI bone box, and the callback runs once the bone has been collected and
	/// destroyed.
	/// </summary>
	public class Bone : Common.Owner
	{
		/// <summary>
		/// Drives a bone through three states: idle until touched, Run while it flies to the bone
		/// box, and Finish while it waits briefly before removing itself.
		/// </summary>
		public class BoneBehavior : Common.Owner.Behavior
		{
			private enum State
			{
				None = -1,
				Run,
				Finish
			}

			private SpriteRenderer sr;

			private GameObject shadow;

			private TouchEvent touch;

			public Transform target;

			private Common.Bone.BoneBehavior.State state = Common.Bone.BoneBehavior.State.None;

			private Data data;

			private GameObject glitter;

			public override Common.Owner.Behavior Init(Common.Owner _owner, float limit)
			{
				// Reads Data from the owning Bone, so the Bone's m must be set before Init runs.
				this.data = ((Common.Bone)_owner).m.data;
				this.glitter = Utils.Load("Prefab/UI/glitter", base.transform);
				// The sprite and shadow start on the Default layer. OnTouch later moves the sprite
				// to the UI layer so it can fly over the interface.
				int layer = LayerMask.NameToLayer("Default");
				this.sr = base.transform.Find("parent").GetComponent<SpriteRenderer>();
				this.sr.gameObject.layer = layer;
				MaterialData.SetMaterial(MaterialData.Type.CharacterNoLighting, this.sr);
				this.shadow = base.transform.Find("shadow").gameObject;
				this.shadow.layer = layer;
				this.touch = base.transform.Find("touch").GetComponent<TouchEvent>();
				this.touch.ClickUp.AddListener(delegate
				{
					this.OnTouch(this.touch);
				});
				// The Bone constructor passes -1 as the limit, so the base Update never times a
				// bone out; only the Finish state removes it.
				return base.Init(_owner, limit);
			}

			protected override void Post()
			{
				// While idle, plays the CatchFood sound every 5 seconds, but only while fewer than
				// 3 bones exist. The timer is reset only when the sound plays, so after more than
				// 5 seconds with 3 or more bones it fires as soon as the count drops below 3.
				if (this.state == Common.Bone.BoneBehavior.State.None)
				{
					this.elapsed_time += Time.deltaTime;
					if (this.elapsed_time >= 5f && Common.Bone.bones.Count < 3)
					{
						Sound.PlaySe(Sound.SeType.CatchFood);
						this.elapsed_time = 0f;
					}
				}
				else if (this.state == Common.Bone.BoneBehavior.State.Run && UI.IsEnabledBoneBox())
				{
					// The bone-box transform is in UI space, so its world position is converted
					// into the bone's parent space before moving toward it with a step of 0.08.
					Vector2 target = base.transform.parent.InverseTransformPoint(this.target.position);
					if (Utils.MoveTowards(base.transform, target, 0.08f))
					{
						// On arrival the sprite is hidden, not destroyed, so the GameObject lives
						// through the 0.5 second Finish delay.
						this.sr.enabled = false;
						UI.SetBoneBoneText(this.data.bone);
						Sound.PlaySe(Sound.SeType.Gift);
						this.elapsed_time = 0f;
						this.state = Common.Bone.BoneBehavior.State.Finish;
					}
				}
				else if (this.state == Common.Bone.BoneBehavior.State.Finish)
				{
					this.elapsed_time += Time.deltaTime;
					if (this.elapsed_time >= 0.5f)
					{
						// Removes this bone from both static lists. IndexOf returns -1 for a bone
						// that is not in a list, and RemoveAt(-1) throws, so each finishing bone
						// must be in both bones and move_bones. OnTouch adds it to move_bones, and
						// SetBone adds it to bones.
						int index = Common.Bone.bones.IndexOf((Common.Bone)this.owner);
						Common.Bone.bones.RemoveAt(index);
						index = Common.Bone.move_bones.IndexOf((Common.Bone)this.owner);
						Common.Bone.move_bones.RemoveAt(index);
						UnityEngine.Object.Destroy(base.gameObject);
						// The bone box is closed only when no other bone is still flying. After
						// that, the owner's callback runs.
						if (Common.Bone.move_bones.Count == 0)
						{
							UI.SetBoneBox(false, false);
						}
						((Common.Bone)this.owner).callback.Invoke();
					}
				}
			}

			/// <summary>
			/// Collects the bone. Touch is disabled so the bone can be counted only once, the count
			/// is incremented and saved right away, and then the Run state is entered.
			/// </summary>
			private void OnTouch(TouchEvent touch)
			{
				if (this.glitter != null)
				{
					UnityEngine.Object.Destroy(this.glitter);
					this.glitter = null;
				}
				touch.SetEnabled(false);
				Sound.PlaySe(Sound.SeType.Click);
				// The bottom-centre point of the screen in UI-camera world space. Its x decides
				// which side the bone box opens on: a bone left of centre opens it with the flag
				// true.
				Vector2 vector = UI.GetUICamera().ScreenToWorldPoint(new Vector2((float)(Screen.width / 2), 0f));
				if (UI.IsBoneBox())
				{
					// Reuses an open bone box, so several bones in flight share one target. A new
					// box is opened only when none is available.
					this.target = UI.GetBoneBox();
					if (this.target == null)
					{
						this.target = UI.SetBoneBox(true, base.transform.position.x < vector.x);
					}
				}
				else
				{
					this.target = UI.SetBoneBox(true, base.transform.position.x < vector.x);
				}
				base.GetComponent<Animation>().Stop();
				this.shadow.SetActive(false);
				this.sr.gameObject.layer = LayerMask.NameToLayer("UI");
				this.data.IncreaseBone(1);
				this.data.Save();
				Common.Bone.move_bones.Add((Common.Bone)this.owner);
				this.state = Common.Bone.BoneBehavior.State.Run;
			}
		}

		private const int BONE_PER = 5;

		public const int BONE_MAX = 10;

		private Manager m;

		private UnityAction callback;

		public static List<Common.Bone> bones = new List<Common.Bone>();

		public static List<Common.Bone> move_bones = new List<Common.Bone>();

		public static int count;

		/// <summary>
		/// Loads the bone prefab under the manager and attaches a BoneBehavior with no time limit.
		/// The constructor does not add the bone to the static bones list; SetBone does that.
		/// </summary>
		public Bone(Manager _m, Vector2 pos, UnityEngine.Events.UnityAction _callback)
		{
			this.m = _m;
			GameObject gameObject = Utils.Load("Prefab/Common/Bone", this.m.transform);
			Utils.SetPosition(gameObject.transform, pos);
			this.behavior = gameObject.AddComponent<Common.Bone.BoneBehavior>().Init(this, -1f);
			this.callback = _callback;
		}

		/// <summary>
		/// Returns a new bone or null. A first bone is guaranteed when the player has never
		/// collected one, none are live and at least two customers have been served. Otherwise a
		/// bone appears only when Utils.DetectFromPercent(5) returns true. Each callback clears
		/// only the local captured variable, not the caller's reference.
		/// </summary>
		public static Common.Bone SetBone(Manager m, Vector2 pos)
		{
			Common.Bone bone = null;
			if (m.data.total_bone == 0 && Common.Bone.bones.Count == 0 && m.data.total_cusutomer >= 2)
			{
				bone = new Common.Bone(m, pos, delegate
				{
					bone = null;
				});
				Common.Bone.bones.Add(bone);
				return bone;
			}
			if (Common.Bone.IsAvailable(m))
			{
				bone = new Common.Bone(m, pos, delegate
				{
					bone = null;
				});
				Common.Bone.bones.Add(bone);
				return bone;
			}
			return null;
		}

		private static bool IsAvailable(Manager m)
		{
			return Utils.DetectFromPercent(5);
		}
	}

	/// <summary>
	/// A balloon showing up to five food icons that removes itself after a time limit through
	/// Owner.Timeout.
	/// </summary>
	public class FridgeBalloon : Common.Owner
	{
		/// <summary>
		/// The two flash colours are built with Utils.Color from 0-255 channel values.
		/// </summary>
		public static readonly Color FlashON = Utils.Color(241f, 58f, 60f, 1f);

		public static readonly Color FlashOFF = Utils.Color(255f, 137f, 86f, 1f);

		private Animation anim;

		private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

		/// <summary>
		/// foods must hold at least five entries: slot i drives the "food_(i+1)" child, and NONE
		/// hides that slot. The lifetime grows with the icons shown, 1.5 + 0.2 per food, so three
		/// foods give 2.1 seconds.
		/// </summary>
		public static Common.FridgeBalloon Create(Transform t, Vector2 pos, List<Data.eFoodType> foods)
		{
			Common.FridgeBalloon fridgeBalloon = new Common.FridgeBalloon();
			GameObject gameObject = Resources.Load("Prefab/UI/fridge_balloon") as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(gameObject, t, false);
			Utils.SetPosition(gameObject2.transform, pos);
			gameObject2.name = gameObject.name;
			fridgeBalloon.anim = gameObject2.GetComponent<Animation>();
			Utils.Play(fridgeBalloon.anim, "StockFridge", 1f, 0f);
			int num = 0;
			for (int i = 0; i < 5; i++)
			{
				Transform transform = gameObject2.transform.Find("food_" + (i + 1));
				if (foods[i] == Data.eFoodType.NONE)
				{
					transform.gameObject.SetActive(false);
				}
				else
				{
					SpriteRenderer component = transform.GetComponent<SpriteRenderer>();
					component.sprite = SpriteCommon.GetFoodUI(foods[i]);
					num++;
				}
			}
			fridgeBalloon.behavior = gameObject2.AddComponent<Common.Owner.Behavior>().Init(fridgeBalloon, 1.5f + (float)num * 0.2f);
			// The renderers list is filled from the balloon's transform after the food slots are
			// set, so SetOrderInLayer can offset them later.
			Utils.SetList<SpriteRenderer>(fridgeBalloon.behavior.transform, fridgeBalloon.renderers, true, new Type[0]);
			return fridgeBalloon;
		}

		/// <summary>
		/// Variant that hides all five food slots, plays FlashBalloon instead of StockFridge and
		/// lives a fixed 3 seconds.
		/// </summary>
		public static Common.FridgeBalloon CreateEmpty(Transform t, Vector2 pos)
		{
			Common.FridgeBalloon fridgeBalloon = new Common.FridgeBalloon();
			GameObject gameObject = Resources.Load("Prefab/UI/fridge_balloon") as GameObject;
			GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(gameObject, t, false);
			Utils.SetPosition(gameObject2.transform, pos);
			gameObject2.name = gameObject.name;
			fridgeBalloon.anim = gameObject2.GetComponent<Animation>();
			Utils.Play(fridgeBalloon.anim, "FlashBalloon", 1f, 0f);
			for (int i = 0; i < 5; i++)
			{
				Transform transform = gameObject2.transform.Find("food_" + (i + 1));
				SpriteRenderer component = transform.GetComponent<SpriteRenderer>();
				component.gameObject.SetActive(false);
			}
			fridgeBalloon.behavior = gameObject2.AddComponent<Common.Owner.Behavior>().Init(fridgeBalloon, 3f);
			Utils.SetList<SpriteRenderer>(fridgeBalloon.behavior.transform, fridgeBalloon.renderers, true, new Type[0]);
			return fridgeBalloon;
		}

		/// <summary>
		/// Adds the value to each renderer's current sortingOrder rather than replacing it, so
		/// calling this twice applies the offset twice.
		/// </summary>
		public void SetOrderInLayer(int order_in_layer)
		{
			foreach (SpriteRenderer spriteRenderer in this.renderers)
			{
				spriteRenderer.sortingOrder += order_in_layer;
			}
		}
	}

	/// <summary>
	/// Wraps a stock display with an icon, a coloured background and a "count/capacity" text for
	/// furniture or clothes stock.
	/// </summary>
	public class StockImage
	{
		public enum Type
		{
			Furniture,
			Clothes,
			Max
		}

		/// <summary>
		/// Indexed by Type, Furniture then Clothes. Type.Max has no entry and would throw in
		/// SetColor.
		/// </summary>
		private static readonly Color[] BgColors = new Color[]
		{
			new Color(0.45f, 0.69f, 0.65f),
			new Color(0.47f, 0.66f, 0.77f)
		};

		private Data data;

		public SpriteRenderer icon;

		public SpriteRenderer bg;

		public CustomText text;

		/// <summary>
		/// obj must have a SpriteRenderer plus "bg" and "text" children. The text is initialised
		/// before SetType runs.
		/// </summary>
		public StockImage(Common.StockImage.Type type, GameObject obj, Data _data)
		{
			this.data = _data;
			this.icon = obj.GetComponent<SpriteRenderer>();
			this.bg = obj.transform.Find("bg").GetComponent<SpriteRenderer>();
			this.text = obj.transform.Find("text").GetComponent<CustomText>();
			this.text.Init();
			this.SetType(type);
		}

		public void SetType(Common.StockImage.Type type)
		{
			this.icon.sprite = SpriteCommon.GetStockIcon(type);
			float a = this.bg.color.a;
			Common.StockImage.SetColor(this.bg, type);
		}

		public static void SetColor(SpriteRenderer _bg, Common.StockImage.Type type)
		{
			_bg.color = Common.StockImage.BgColors[(int)type];
			float a = _bg.color.a;
			_bg.color = Utils.Alpha(_bg.color, a);
		}

		/// <summary>
		/// Capacity is 100 per stock level, so level 2 with 42 items shows " 42/200".
		/// </summary>
		public void SetFurnitureStockText()
		{
			this.SetText(this.data.furniture_stock.total_count, 100 * this.data.furniture_stock.level);
		}

		public void SetClothesStockText()
		{
			this.SetText(this.data.clothes_stock.total_count, 100 * this.data.clothes_stock.level);
		}

		/// <summary>
		/// Both numbers are padded to three characters, so the text keeps its width until a value
		/// reaches four digits, e.g. 5 of 100 shows "  5/100".
		/// </summary>
		private void SetText(int value, int max)
		{
			this.text.SetText(value.ToString().PadLeft(3, ' ') + "/" + max.ToString().PadRight(3, ' '));
		}
	}

	/// <summary>
	/// A selection frame that starts at size max and shrinks to min in three quick steps. It keeps
	/// an arbitrary selected object for the caller.
	/// </summary>
	public class Select
	{
		public Transform root;

		public SpriteRenderer sr;

		private Vector2 min;

		private Vector2 max;

		public object selected;

		private const float Times = 3f;

		/// <summary>
		/// Standard selection built from PrefabData's select prefab. CreateDogSelect below loads a
		/// separate prefab and stores no selected object.
		/// </summary>
		public static Common.Select Create(Transform parent, Vector2 pos, Vector2 min, Vector2 max, object selected)
		{
			Common.Select select = new Common.Select();
			select.root = parent;
			GameObject select2 = PrefabData.GetSelect();
			select.sr = UnityEngine.Object.Instantiate<GameObject>(select2, parent, false).GetComponent<SpriteRenderer>();
			select.sr.gameObject.name = select2.name;
			return select.Init(pos, min, max, selected);
		}

		public static Common.Select CreateDogSelect(Transform parent, Vector2 pos, Vector2 min, Vector2 max)
		{
			Common.Select select = new Common.Select();
			select.root = parent;
			select.sr = Utils.Load("Prefab/Common/select_dog", parent).GetComponent<SpriteRenderer>();
			return select.Init(pos, min, max, null);
		}

		/// <summary>
		/// The shrink coroutine runs on a Mono component added to the frame's own GameObject, so
		/// destroying the frame also stops the animation.
		/// </summary>
		private Common.Select Init(Vector2 pos, Vector2 min, Vector2 max, object selected)
		{
			this.sr.size = max;
			this.min = min;
			this.max = max;
			Utils.SetPosition(this.sr.transform, pos);
			this.sr.gameObject.AddComponent<Common.Mono>().StartCoroutine(this.SetSize());
			this.selected = selected;
			return this;
		}

		public void Remove()
		{
			if (this.sr != null)
			{
				UnityEngine.Object.Destroy(this.sr.gameObject);
				this.sr = null;
			}
		}

		/// <summary>
		/// Shrinks in three steps 0.01 seconds apart. With max (3,3) and min (1,1) the sizes are
		/// about 2.33, 1.67 and then 1.0. The null check lets Remove run during the animation.
		/// </summary>
		private IEnumerator SetSize()
		{
			Vector2 size = this.max - this.min;
			for (int i = 0; (float)i < 3f; i++)
			{
				yield return new WaitForSeconds(0.01f);
				if (this.sr != null)
				{
					this.sr.size = this.max - size * ((float)(i + 1) / 3f);
				}
			}
			yield break;
		}

		public void SetOrderInLayer(int order_in_layer)
		{
			this.sr.sortingOrder = order_in_layer;
		}
	}

	/// <summary>
	/// Empty MonoBehaviour used only as a host for coroutines started by plain classes such as
	/// Select.
	/// </summary>
	public class Mono : MonoBehaviour
	{
	}

	/// <summary>
	/// Three-part overlay (frame, top, bottom) sized to an entity's region collider. Its renderers
	/// are registered with makeover territories and recoloured to show whether a placement is
	/// allowed.
	/// </summary>
	public class RegionMarker
	{
		public enum Type
		{
			Frame,
			Top,
			Bottom,
			Max
		}

		/// <summary>
		/// Child names looked up by index, matching the order of Type.
		/// </summary>
		private string[] TypeStr = new string[]
		{
			"frame",
			"top",
			"bottom"
		};

		private Manager m;

		public Transform obj;

		public SpriteRenderer[] sr = new SpriteRenderer[3];

		public Renderer[] ren = new Renderer[3];

		public bool availabled;

		public Territory.Type bottom_type;

		/// <summary>
		/// Index 0 (frame) uses the full collider size, and the other two are 0.02 smaller in each
		/// axis. Indices 0 and 1 register with MakeoverTop and index 2 with MakeoverBottom, which
		/// bottom_type then records.
		/// </summary>
		public RegionMarker(Manager m, Transform self, Entity parent)
		{
			this.m = m;
			for (int i = 0; i < 3; i++)
			{
				this.sr[i] = self.Find(this.TypeStr[i]).GetComponent<SpriteRenderer>();
				this.ren[i] = this.sr[i].gameObject.GetComponent<Renderer>();
				float x = (i != 0) ? (parent.region.collider.size.x - 0.02f) : parent.region.collider.size.x;
				float y = (i != 0) ? (parent.region.collider.size.y - 0.02f) : parent.region.collider.size.y;
				this.sr[i].size = new Vector2(x, y);
				Territory.Type type = (i != 2) ? Territory.Type.MakeoverTop : Territory.Type.MakeoverBottom;
				m.GetTerritory(type).AddBg(this.ren[i]);
			}
			this.bottom_type = Territory.Type.MakeoverBottom;
			Utils.SetPosition(self, parent.region.transform.localPosition);
			// Moves the marker from the region's centre to its lower-left corner by subtracting
			// half the collider size. A 2x1 region at (5,5) puts it at (4,4.5).
			Utils.SetPosition(self, new Vector2(self.localPosition.x - parent.region.collider.size.x / 2f, self.localPosition.y - parent.region.collider.size.y / 2f));
			this.obj = self;
		}

		/// <summary>
		/// Frame and top share top_order, and the bottom part takes bottom_order.
		/// </summary>
		public void SetOrder(int top_order, int bottom_order)
		{
			for (int i = 0; i < 3; i++)
			{
				this.sr[i].sortingOrder = ((i != 2) ? top_order : bottom_order);
			}
		}

		/// <summary>
		/// Unregisters the bottom renderer from its current bottom_type, which SetAvailable may
		/// have changed, rather than from MakeoverBottom.
		/// </summary>
		public void Remove()
		{
			for (int i = 0; i < 3; i++)
			{
				Territory.Type type = (i != 2) ? Territory.Type.MakeoverTop : this.bottom_type;
				this.m.GetTerritory(type).RemoveBg(this.ren[i]);
				this.sr[i] = null;
				this.ren[i] = null;
			}
			UnityEngine.Object.Destroy(this.obj.gameObject);
			this.obj = null;
		}

		/// <summary>
		/// Moves the bottom renderer to a different territory only when bottom_type changes,
		/// keeping registration and bottom_type in step. Allowed placements show a cyan frame and
		/// yellow fills, and blocked ones a red frame and orange fills.
		/// </summary>
		public void SetAvailable(bool availabled, Territory.Type bottom_type = Territory.Type.MakeoverBottom)
		{
			this.availabled = availabled;
			if (this.bottom_type != bottom_type)
			{
				this.m.GetTerritory(this.bottom_type).RemoveBg(this.ren[2]);
				this.m.GetTerritory(bottom_type).AddBg(this.ren[2]);
				this.bottom_type = bottom_type;
			}
			if (availabled)
			{
				this.sr[0].color = new Color(0.15f, 0.88f, 0.94f, 0.8f);
				this.sr[1].color = new Color(1f, 0.97f, 0f, 0.3f);
				this.sr[2].color = new Color(1f, 0.97f, 0f, 0.8f);
			}
			else
			{
				this.sr[0].color = new Color(0.94f, 0.15f, 0.29f, 0.8f);
				this.sr[1].color = new Color(1f, 0.3f, 0f, 0.3f);
				this.sr[2].color = new Color(1f, 0.3f, 0f, 0.8f);
			}
		}

		public bool IsAvailable()
		{
			return this.availabled;
		}
	}

	/// <summary>
	/// Panel shown on a field with a countdown, a video button and a close button.
	/// EffectTimerShorteing animates the countdown to zero and then notifies the field.
	/// </summary>
	public class ExpressVideo
	{
		private const string AnimationName = "DeliveryVideo";

		public GameObject root;

		public ButtonObject watch;

		public ButtonObject close;

		public SpriteRenderer hourglass;

		public CustomText timer;

		public Animator animator;

		public Field field;

		public SpriteRenderer arrow;

		private int time;

		/// <summary>
		/// The video button starts disabled and the close button enabled. Clothes stock swaps the
		/// stock icon, while furniture keeps the prefab's default.
		/// </summary>
		public ExpressVideo(Common.StockImage.Type type, Field _field)
		{
			this.field = _field;
			GameObject original = Resources.Load("Prefab/Field/FieldDeliveryVideo") as GameObject;
			this.root = UnityEngine.Object.Instantiate<GameObject>(original, this.field.transform, false);
			this.animator = this.root.transform.Find("animation_area").GetComponent<Animator>();
			Utils.Play(this.animator, "DeliveryVideo", 1f, 0f);
			if (type == Common.StockImage.Type.Clothes)
			{
				SpriteRenderer component = this.animator.transform.Find("stock_icon").GetComponent<SpriteRenderer>();
				component.sprite = SpriteCommon.GetStockIcon(Common.StockImage.Type.Clothes);
			}
			this.hourglass = this.animator.transform.Find("hourglass").GetComponent<SpriteRenderer>();
			this.timer = this.animator.transform.Find("text").GetComponent<CustomText>();
			this.timer.Init();
			this.timer.SetText(string.Empty);
			this.arrow = this.root.transform.Find("arrow").GetComponent<SpriteRenderer>();
			this.arrow.gameObject.SetActive(false);
			this.watch = this.root.transform.Find("video_button").GetComponent<ButtonObject>();
			Field.ButtonDisabled(this.watch, 0.6f, true);
			this.close = this.root.transform.Find("close_button").GetComponent<ButtonObject>();
			this.close.Init();
			Field.ButtonEnabled(this.close);
		}

		/// <summary>
		/// Stores the seconds for EffectTimer and shows them through Utils.SecToMinute.
		/// </summary>
		public void SetTimer(int reminder_time)
		{
			this.time = reminder_time;
			this.timer.SetText(Utils.SecToMinute(reminder_time));
		}

		public void SetVideoEnabled(bool enabled)
		{
			if (enabled)
			{
				Field.ButtonEnabled(this.watch);
			}
			else
			{
				Field.ButtonDisabled(this.watch, 0.6f, false);
			}
		}

		/// <summary>
		/// Replays the animation at speed 0 from normalized time 0.9, then runs the countdown on
		/// the field, so it stops if the field is destroyed.
		/// </summary>
		public void EffectTimerShorteing()
		{
			Utils.Play(this.animator, "DeliveryVideo", 0f, 0.9f);
			this.field.StartCoroutine(this.EffectTimer());
		}

		/// <summary>
		/// Counts down 10 seconds per tick with about 0.01 seconds between ticks, clamping at zero:
		/// 95 takes 10 ticks (85, 75, ... 5, 0). After a further second, only Shop, Furniture and
		/// Clothes fields are told the shortening finished, by casting to FieldShop or
		/// FieldFurniture.
		/// </summary>
		private IEnumerator EffectTimer()
		{
			while (this.time > 0)
			{
				this.time -= 10;
				if (this.time < 0)
				{
					this.time = 0;
				}
				if (this.timer != null)
				{
					this.timer.SetText(Utils.SecToMinute(this.time));
				}
				yield return new WaitForSeconds(0.01f);
			}
			if (this.field != null)
			{
				yield return new WaitForSeconds(1f);
				if (this.field.type == Field.Type.Shop)
				{
					(this.field as FieldShop).FinishedShorteningTimer();
				}
				else if (this.field.type == Field.Type.Furniture || this.field.type == Field.Type.Clothes)
				{
					(this.field as FieldFurniture).FinishedShorteningTimer();
				}
			}
			yield break;
		}

		/// <summary>
		/// Destroys the panel, but root keeps its reference.
		/// </summary>
		public void Remove()
		{
			if (this.root != null)
			{
				UnityEngine.Object.Destroy(this.root);
			}
		}
	}

	/// <summary>
	/// A framed character portrait, either rectangular or a popup. It can remove itself after a
	/// timeout and invoke a callback.
	/// </summary>
	public class CharacterArea
	{
		public enum Type
		{
			Rect,
			Popup
		}

		/// <summary>
		/// Adds Time.deltaTime each frame and calls TimeOut once the total reaches timeout. TimeOut
		/// destroys the root that carries this component.
		/// </summary>
		public class CharacterAreaBehaviour : MonoBehaviour
		{
			private Common.CharacterArea root;

			public float timeout;

			public float timer;

			public CharacterAreaBehaviour Init(Common.CharacterArea root, float timeout)
			{
				this.root = root;
				this.timeout = timeout;
				return this;
			}

			private void Update()
			{
				this.timer += Time.deltaTime;
				if (this.timer >= this.timeout)
				{
					this.root.TimeOut();
				}
			}
		}

		public GameObject root;

		public CharacterUI character;

		private UnityAction callback;

		/// <summary>
		/// Builds a Character.Type.Dog UI with the given id. Popup frames nudge the character to
		/// (0.02, -0.08).
		/// </summary>
		public CharacterArea(Common.CharacterArea.Type form_type, Manager m, Transform t, Character.Type type, int id, CharacterUI.UIType uIType = CharacterUI.UIType.Field)
		{
			this.root = UnityEngine.Object.Instantiate<GameObject>(this.GetPrefab(form_type), t, false);
			this.FrameCustomLayer(this.root, uIType);
			this.character = CharacterUI.CreateUI(m, this.root.transform, uIType, Character.Type.Dog, id);
			if (form_type == Common.CharacterArea.Type.Popup)
			{
				Utils.SetPosition(this.character.transform, new Vector2(0.02f, -0.08f));
			}
		}

		/// <summary>
		/// Looks up the customer in the main area by id and uses its type, id and clothes for the
		/// character.
		/// </summary>
		public CharacterArea(Common.CharacterArea.Type form_type, Manager m, Transform t, int customer_id, CharacterUI.UIType uIType = CharacterUI.UIType.Field)
		{
			this.root = UnityEngine.Object.Instantiate<GameObject>(this.GetPrefab(form_type), t, false);
			this.FrameCustomLayer(this.root, uIType);
			Data.StoreData.Customer customer = CustomerManager.GetCustomer(m.data.main_area, customer_id);
			this.character = CharacterUI.CreateUI(m, this.root.transform, uIType, customer.type, customer.id, customer.clothes);
			if (form_type == Common.CharacterArea.Type.Popup)
			{
				Utils.SetPosition(this.character.transform, new Vector2(0.02f, -0.08f));
			}
		}

		/// <summary>
		/// Explicit type, id and clothes. Popup frames use an offset of -0.07 in y here instead of
		/// -0.08.
		/// </summary>
		public CharacterArea(Common.CharacterArea.Type form_type, Manager m, Transform t, Character.Type type, int id, Clothes.Set clothes, CharacterUI.UIType uIType = CharacterUI.UIType.Field)
		{
			this.root = UnityEngine.Object.Instantiate<GameObject>(this.GetPrefab(form_type), t, false);
			this.FrameCustomLayer(this.root, uIType);
			this.character = CharacterUI.CreateUI(m, this.root.transform, uIType, type, id, clothes);
			if (form_type == Common.CharacterArea.Type.Popup)
			{
				Utils.SetPosition(this.character.transform, new Vector2(0.02f, -0.07f));
			}
		}

		/// <summary>
		/// Sets the layer on the frame's direct children only, Field for field UI and UI otherwise.
		/// Deeper descendants keep their prefab layer.
		/// </summary>
		private void FrameCustomLayer(GameObject frame, CharacterUI.UIType uIType)
		{
			LayerMask layerMask = (uIType == CharacterUI.UIType.Field) ? LayerMask.NameToLayer("Field") : LayerMask.NameToLayer("UI");
			foreach (object obj in frame.transform)
			{
				Transform transform = (Transform)obj;
				transform.gameObject.layer = layerMask;
			}
		}

		private GameObject GetPrefab(Common.CharacterArea.Type form_type)
		{
			GameObject result;
			if (form_type == Common.CharacterArea.Type.Rect)
			{
				result = PrefabData.GetCharacterArea();
			}
			else
			{
				result = PrefabData.GetCharacterPopup();
			}
			return result;
		}

		public void SetPosition(Vector2 pos)
		{
			Utils.SetPosition(this.root.transform, pos);
		}

		/// <summary>
		/// Attaches the timer component to root. Calling this again adds a second timer and
		/// replaces the stored callback.
		/// </summary>
		public void SetRemoveTimer(float timeout, UnityAction callback)
		{
			this.callback = callback;
			this.root.AddComponent<Common.CharacterArea.CharacterAreaBehaviour>().Init(this, timeout);
		}

		/// <summary>
		/// The character is destroyed separately, and root is cleared so later calls do nothing.
		/// </summary>
		public void Remove()
		{
			if (this.root != null)
			{
				UnityEngine.Object.Destroy(this.character.gameObject);
				UnityEngine.Object.Destroy(this.root);
				this.root = null;
			}
		}

		/// <summary>
		/// The callback runs before the portrait is destroyed, so it can still read the character.
		/// </summary>
		public void TimeOut()
		{
			if (this.callback != null)
			{
				this.callback.Invoke();
			}
			this.Remove();
		}

		/// <summary>
		/// Moves the mask's front and back range, the area and frame renderers and the character
		/// with its speech onto one sorting layer.
		/// </summary>
		public void SetCustomSortingLayer(string layer_name)
		{
			int num = SortingLayer.NameToID(layer_name);
			SpriteMask component = this.root.transform.Find("area").GetComponent<SpriteMask>();
			component.frontSortingLayerID = num;
			component.backSortingLayerID = num;
			component.gameObject.GetComponent<SpriteRenderer>().sortingLayerID = num;
			this.root.transform.Find("frame").GetComponent<SpriteRenderer>().sortingLayerID = num;
			this.character.CustomSortingLayer(num);
			this.character.SetSpeechSortingLayer(num);
		}

		public void SetCustomRange(int front_order_in_layer)
		{
			SpriteMask component = this.root.transform.Find("area").GetComponent<SpriteMask>();
			component.frontSortingOrder = front_order_in_layer;
		}

		/// <summary>
		/// Stacks frame, area and character in consecutive orders: 10 puts the frame at 10, the
		/// area at 11 and the character at 12.
		/// </summary>
		public void SetOrderInLayer(int order_in_layer)
		{
			this.root.transform.Find("frame").GetComponent<SpriteRenderer>().sortingOrder = order_in_layer;
			this.root.transform.Find("area").GetComponent<SpriteRenderer>().sortingOrder = order_in_layer + 1;
			this.character.SetOrderInLayer(order_in_layer + 2);
		}
	}

	/// <summary>
	/// Coin reward popup that puts touch handling into occupied mode while shown. Remove must be
	/// called to restore the main mode.
	/// </summary>
	public class UICoinPresent
	{
		public GameObject root;

		public UICoinPresent(Manager m, int coin)
		{
			m.tm.SetMode(TouchManager.OccupiedMode);
			this.root = Utils.Load("Prefab/UI/UICoinPresent", Camera.main.transform);
			ButtonObject component = this.root.transform.Find("ok_button").GetComponent<ButtonObject>();
			Field.ButtonDisabled(component, true);
			Field.ButtonEnabled(component);
			component = this.root.transform.Find("close_button").GetComponent<ButtonObject>();
			Field.ButtonDisabled(component, true);
			Field.ButtonEnabled(component);
			CustomText component2 = this.root.transform.Find("price/text").GetComponent<CustomText>();
			component2.Init();
			// Concatenating with string.Empty turns the coin amount into its decimal text.
			component2.SetText(string.Empty + coin);
			// The price text is put on the MissionArea sorting layer.
			component2.GetRenderer().sortingLayerID = SortingLayer.NameToID("MissionArea");
			Sound.PlaySe(Sound.SeType.FieldOpen);
		}

		public void Remove(Manager m)
		{
			m.tm.SetMode(TouchManager.MainMode);
			UnityEngine.Object.Destroy(this.root);
		}
	}

	/// <summary>
	/// Base for objects that remove themselves after a time. The Behavior component on the spawned
	/// object counts elapsed time and calls Timeout once Limit is reached.
	/// </summary>
	public class Owner
	{
		public class Behavior : MonoBehaviour
		{
			public Common.Owner owner;

			public float elapsed_time;

			public float Limit;

			/// <summary>
			/// A negative limit disables the countdown. Subclasses override Init to fetch
			/// components and then call this base version.
			/// </summary>
			public virtual Common.Owner.Behavior Init(Common.Owner _owner, float limit)
			{
				this.owner = _owner;
				this.Limit = limit;
				return this;
			}

			/// <summary>
			/// Timeout is called every frame while elapsed_time is past Limit, but Destroy takes
			/// effect at the end of the frame, so it normally fires once. Post still runs in that
			/// last frame.
			/// </summary>
			private void Update()
			{
				if (this.Limit >= 0f)
				{
					this.elapsed_time += Time.deltaTime;
					if (this.elapsed_time >= this.Limit)
					{
						this.owner.Timeout();
					}
				}
				this.Post();
			}

			protected virtual void Post()
			{
			}
		}

		protected Common.Owner.Behavior behavior;

		/// <summary>
		/// Destroys the GameObject holding the behaviour and clears behavior. Total.IsRunning reads
		/// this cleared field to see whether the timeout has passed.
		/// </summary>
		protected virtual void Timeout()
		{
			UnityEngine.Object.Destroy(this.behavior.gameObject);
			this.behavior = null;
		}
	}

	/// <summary>
	/// A smoke effect that removes itself after limit seconds. Its renderers are collected so
	/// masking, material and sorting can be applied to all of them.
	/// </summary>
	public class Smoke : Common.Owner
	{
		public GameObject root;

		private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

		public static Common.Smoke Create(Transform t, Vector2 pos, float limit)
		{
			Common.Smoke smoke = new Common.Smoke();
			GameObject gameObject = Resources.Load("Prefab/Common/smoke") as GameObject;
			smoke.root = UnityEngine.Object.Instantiate<GameObject>(gameObject, t, false);
			Utils.SetPosition(smoke.root.transform, pos);
			smoke.root.name = gameObject.name;
			smoke.behavior = smoke.root.AddComponent<Common.Owner.Behavior>().Init(smoke, limit);
			Utils.SetList<SpriteRenderer>(smoke.behavior.transform, smoke.renderers, true, new Type[0]);
			return smoke;
		}

		/// <summary>
		/// The Field layer is applied in any case, and the inside-mask interaction only when mask
		/// is true.
		/// </summary>
		public void SetFieldMask(bool mask = true)
		{
			foreach (SpriteRenderer spriteRenderer in this.renderers)
			{
				if (mask)
				{
					spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
				}
				spriteRenderer.gameObject.layer = LayerMask.NameToLayer("Field");
			}
		}

		public void SetMaterial(MaterialData.Type material_type)
		{
			foreach (SpriteRenderer sr in this.renderers)
			{
				MaterialData.SetMaterial(material_type, sr);
			}
		}

		/// <summary>
		/// Adds the value to each renderer's existing order, like FridgeBalloon.SetOrderInLayer.
		/// </summary>
		public void SetOrderInLayer(int order_in_layer)
		{
			foreach (SpriteRenderer spriteRenderer in this.renderers)
			{
				spriteRenderer.sortingOrder += order_in_layer;
			}
		}
	}

	/// <summary>
	/// A lock icon that can play unlock or deny animations, be drawn inside the field mask, join a
	/// territory or react to touch.
	/// </summary>
	public class Lock : Common.Owner
	{
		public enum Types
		{
			None = -1,
			Controller,
			Work,
			Shop,
			Area,
			Puzzle,
			Dig,
			Bone
		}

		public Common.Lock.Types type;

		private Animation anim;

		private SpriteRenderer body;

		private SpriteRenderer handle;

		private Territory territory;

		public Lock(Transform t, Vector2 pos, Common.Lock.Types type)
		{
			this.type = type;
			this.anim = Utils.Load("Prefab/UI/lock_icon", t).GetComponent<Animation>();
			this.body = this.anim.transform.Find("body").GetComponent<SpriteRenderer>();
			this.handle = this.body.transform.Find("handle").GetComponent<SpriteRenderer>();
			Utils.SetPosition(this.anim.transform, pos);
		}

		/// <summary>
		/// The 3 second limit makes Owner.Timeout destroy the icon after the unlock animation. The
		/// two sound effects are passed to Sound.PlaySe together with 0.3.
		/// </summary>
		public void Unlock()
		{
			if (this.anim != null)
			{
				Utils.Play(this.anim, "Unlock", 1f, 0f);
				this.behavior = this.anim.gameObject.AddComponent<Common.Owner.Behavior>().Init(this, 3f);
				Sound.PlaySe(0.3f, new Sound.SeType[]
				{
					Sound.SeType.OpenKey,
					Sound.SeType.Unlock
				});
			}
		}

		public void Deny()
		{
			if (this.anim != null)
			{
				Utils.Play(this.anim, "LockDeny", 1f, 0f);
			}
		}

		/// <summary>
		/// Destroys the icon directly. It throws if anim is null.
		/// </summary>
		public void Remove()
		{
			UnityEngine.Object.Destroy(this.anim.gameObject);
		}

		/// <summary>
		/// Body and handle get the given order, and both halo sprites go one order below so they
		/// draw behind the lock.
		/// </summary>
		public void FieldMask(int order_in_layer)
		{
			this.FieldMask(this.body, order_in_layer);
			this.FieldMask(this.handle, order_in_layer);
			this.body.transform.Find("halo_1").GetComponent<SpriteRenderer>().sortingOrder = order_in_layer - 1;
			this.body.transform.Find("halo_2").GetComponent<SpriteRenderer>().sortingOrder = order_in_layer - 1;
		}

		private void FieldMask(SpriteRenderer sr, int order_in_layer)
		{
			sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
			sr.sortingOrder = order_in_layer;
			sr.gameObject.layer = LayerMask.NameToLayer("Field");
			sr.sortingLayerID = SortingLayer.NameToID("Default");
		}

		/// <summary>
		/// Registers body and handle with the territory. RemoveTerritory needs SetTerritory to have
		/// run first, or it dereferences a null territory.
		/// </summary>
		public void SetTerritory(Territory territory)
		{
			this.territory = territory;
			territory.AddBg(this.body);
			territory.AddBg(this.handle);
		}

		public void RemoveTerritory()
		{
			this.territory.RemoveBg(this.body);
			this.territory.RemoveBg(this.handle);
		}

		/// <summary>
		/// The BoxCollider2D gives the TouchEvent an area of the given size to detect clicks.
		/// </summary>
		public void SetTouchEvent(Vector2 size, UnityAction events)
		{
			this.anim.gameObject.AddComponent<BoxCollider2D>().size = size;
			TouchEvent touchEvent = this.anim.gameObject.AddComponent<TouchEvent>();
			touchEvent.ClickUp.AddListener(events);
		}
	}

	/// <summary>
	/// A tutorial finger. Drag stops its idle animation and makes it slide repeatedly toward a
	/// target.
	/// </summary>
	public class Finger
	{
		private GameObject obj;

		public GameObject owner;

		/// <summary>
		/// Created on the first Drag. Later calls only retarget it, so default_pos stays at the
		/// position from the first Drag.
		/// </summary>
		private Common.Finger.Behavior behavior;

		public Finger(Transform t, Vector2 pos)
		{
			this.obj = Utils.Load("Prefab/UI/finger", t);
			Utils.SetPosition(this.obj.transform, pos);
			this.owner = t.gameObject;
		}

		public void Drag(Vector2 target)
		{
			this.obj.GetComponent<Animation>().Stop();
			if (this.behavior == null)
			{
				this.behavior = this.obj.AddComponent<Common.Finger.Behavior>().Init(target);
			}
			else
			{
				this.behavior.target = target;
			}
		}

		public void Remove()
		{
			UnityEngine.Object.Destroy(this.obj);
			this.obj = null;
			this.owner = null;
		}

		public class Behavior : MonoBehaviour
		{
			public Vector2 target;

			private Vector2 default_pos;

			private float elapsed_time;

			private float StopTime;

			/// <summary>
			/// The current local position is kept as the point to return to after each slide.
			/// </summary>
			public Common.Finger.Behavior Init(Vector2 _target)
			{
				this.target = _target;
				this.default_pos = base.transform.localPosition;
				return this;
			}

			/// <summary>
			/// Every 0.01 seconds moves 0.01 toward the target. On arrival it pauses 0.2 seconds,
			/// then jumps back to default_pos and starts again, giving a looping drag gesture.
			/// </summary>
			private void Update()
			{
				this.elapsed_time += Time.deltaTime;
				if (this.StopTime > 0f)
				{
					if (this.elapsed_time >= this.StopTime)
					{
						Utils.SetPosition(base.transform, this.default_pos);
						this.StopTime = 0f;
						this.elapsed_time = 0f;
					}
				}
				else if (this.elapsed_time >= 0.01f)
				{
					this.elapsed_time = 0f;
					if (Utils.MoveTowards(base.transform, this.target, 0.01f))
					{
						this.StopTime = 0.2f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the required-furniture sprite for type under t and removes it after limit seconds.
	/// </summary>
	public class DenyFurniture : Common.Owner
	{
		public DenyFurniture(Furniture.Type type, Transform t, float limit)
		{
			SpriteRenderer component = Utils.Load("Prefab/UI/deny_makeover", t).GetComponent<SpriteRenderer>();
			component.sprite = SpriteCommon.GetRequiredFurniture(type);
			this.behavior = component.gameObject.AddComponent<Common.Owner.Behavior>().Init(this, limit);
		}
	}

	/// <summary>
	/// An avatar mission icon that slides between pos and a fixed UI point while its sprite grows
	/// or shrinks.
	/// </summary>
	public class AvatarMissionIcon : Common.Owner
	{
		/// <summary>
		/// Fixed end point of the slide in the parent's local space.
		/// </summary>
		private static readonly Vector2 TargetPos = new Vector2(-0.14f, 0.3f);

		public AvatarMissionIcon(Transform t, Vector2 pos, float limit, bool rewind = false)
		{
			GameObject gameObject = Utils.Load("Prefab/UI/avatar_mission", t);
			this.behavior = gameObject.AddComponent<Common.AvatarMissionIcon.AvatarBehavior>().Init(this, limit);
			if (!rewind)
			{
				// Forward mode starts at pos and heads to TargetPos. Rewind starts at TargetPos,
				// heads back to pos and shrinks.
				Utils.SetPosition(this.behavior.transform, pos);
				(this.behavior as Common.AvatarMissionIcon.AvatarBehavior).Set(Common.AvatarMissionIcon.TargetPos, rewind);
			}
			else
			{
				(this.behavior as Common.AvatarMissionIcon.AvatarBehavior).Set(pos, rewind);
				Utils.SetPosition(this.behavior.transform, Common.AvatarMissionIcon.TargetPos);
			}
		}

		public class AvatarBehavior : Common.Owner.Behavior
		{
			public Vector2 target;

			public bool rewind;

			private SpriteRenderer sr;

			private Vector2 TargetSize = new Vector2(0.8f, 0.1f);

			/// <summary>
			/// In rewind mode the sprite starts at 0.8 by 0.1 so Post has something to shrink.
			/// </summary>
			public void Set(Vector2 _target, bool _rewind)
			{
				this.target = _target;
				this.rewind = _rewind;
				this.sr = base.GetComponent<SpriteRenderer>();
				if (this.rewind)
				{
					this.sr.size = this.TargetSize;
					this.TargetSize = this.sr.size;
				}
			}

			/// <summary>
			/// Moves 0.2 per frame and destroys itself on arrival. Each frame otherwise grows or
			/// shrinks the size by (0.1, 0.01), and the shrinking size is zeroed once its width
			/// goes negative. The base time limit can also end it first.
			/// </summary>
			protected override void Post()
			{
				if (Utils.MoveTowards(base.transform, this.target, 0.2f))
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
				else if (this.rewind)
				{
					this.sr.size -= new Vector2(0.1f, 0.01f);
					if (this.sr.size.x < 0f)
					{
						this.sr.size = Vector2.zero;
					}
				}
				else
				{
					this.sr.size += new Vector2(0.1f, 0.01f);
				}
			}
		}
	}

	/// <summary>
	/// A number popup that removes itself after 1.5 seconds.
	/// </summary>
	public class Total : Common.Owner
	{
		private GameObject obj;

		public Total(Transform t, Vector2 pos, int value)
		{
			this.obj = Utils.Load("Prefab/UI/total_data", t);
			Utils.SetPosition(this.obj.transform, pos);
			this.behavior = this.obj.AddComponent<Common.Owner.Behavior>().Init(this, 1.5f);
			CustomText component = this.obj.transform.Find("text").GetComponent<CustomText>();
			component.Init();
			component.SetText(string.Empty + value);
		}

		/// <summary>
		/// True until the 1.5 second timeout has run Owner.Timeout.
		/// </summary>
		public bool IsRunning()
		{
			return this.behavior != null;
		}

		/// <summary>
		/// Destroys the popup at once. Called after the timeout has already destroyed it, this
		/// passes an already destroyed reference.
		/// </summary>
		public void Remove()
		{
			UnityEngine.Object.Destroy(this.obj);
			this.obj = null;
		}
	}

	/// <summary>
	/// A notice showing language-specific text that closes itself when touched.
	/// </summary>
	public class DevelopmentInfo
	{
		private GameObject root;

		public DevelopmentInfo(Transform t, Data.eLang lang)
		{
			this.root = Utils.Load("Prefab/Common/development", t);
			SpriteRenderer component = this.root.transform.Find("text_bg").GetComponent<SpriteRenderer>();
			SpriteRenderer component2 = component.transform.Find("text").GetComponent<SpriteRenderer>();
			TouchEvent component3 = this.root.GetComponent<TouchEvent>();
			component3.ClickUp.AddListener(new UnityAction(this.OnTouch));
			component2.sprite = SpriteCommon.GetDevelopmentText(lang);
			// The background is 0.15 wider than the text sprite and shifted left by half its
			// width, so a text 1.0 wide gives a 1.15 background at x -0.575.
			component.size = new Vector2(component2.sprite.bounds.size.x + 0.15f, component.size.y);
			Utils.SetPosition(component.transform, new Vector2(-(component.size.x / 2f), component.transform.localPosition.y));
		}

		/// <summary>
		/// A click release on the notice destroys it.
		/// </summary>
		private void OnTouch()
		{
			this.Remove();
		}

		public void Remove()
		{
			UnityEngine.Object.Destroy(this.root);
		}
	}
}
