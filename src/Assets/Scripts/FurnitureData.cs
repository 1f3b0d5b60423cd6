/*
 * Holds all furniture definitions in one instance loaded from the Prefab/Data/FurnitureData
 * prefab. data_set is indexed by furniture type. Each entry lists PartsData by id, and each
 * PartsData keeps a four-entry set of per-direction PartsList with sprites, spot regions, lights
 * and a touch collider. Init must run before the static getters, because they dereference
 * instance. GetDimensionsList turns this data into per-type size lists for entries with a touch
 * collider.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FurnitureData : MonoBehaviour
{
	private static FurnitureData instance = null;

	//家具データタイプ単位
	[Serializable]
	public class DataSet
	{
		//家具データ
		public List<PartsData> data = new List<PartsData>();
	}

	//家具データセット
	public DataSet[] data_set = new DataSet[10];

	//初期化呼び出し
	public static void Init()
	{
		// Only the first call loads; later calls do nothing.
		if(instance == null)
		{
			GameObject go_tmp = (GameObject)Resources.Load("Prefab/Data/FurnitureData");
			//存在するならインスタンス
			instance = Instantiate(go_tmp).GetComponent<FurnitureData>();
			// Instantiate appends "(Clone)" to the name, so the prefab name is restored.
			instance.name = go_tmp.name;		
			// Kept across scene loads so the data stays available.
			DontDestroyOnLoad(instance.gameObject);
		}
	}

	//家具寸法リストゲット
	public static List<List<Data.DimensionsMeta>> GetDimensionsList()
	{
		List<List<Data.DimensionsMeta>> ret = new List<List<Data.DimensionsMeta>>();
		for(int i = 0; i < instance.data_set.Length; ++i)
		{
			List<Data.DimensionsMeta> list = new List<Data.DimensionsMeta>();
			for(int j = 0; j < instance.data_set[i].data.Count; ++j)
			{
				PartsData data = instance.data_set[i].data[j];
				// set is indexed by the UI direction's int value, so that value must lie from 0 to
				// 3.
				TouchCollider touch = data.set[(int)data.ui_dir].touch_collider;
				// Entries without a used collider are left out; j keeps the original id through
				// the sort.
				if(touch.use)
					list.Add( new Data.DimensionsMeta(j, data.width, data.height, touch.region.size.x) );
			}

			list.Sort(delegate(Data.DimensionsMeta a, Data.DimensionsMeta b){
				// Ascending by collider width; e.g. widths 3 and 5 give -2, so 3 comes first.
				// Equal widths may end up in any order.
				return a.collider_width - b.collider_width;
			});
			ret.Add(list);
		}
		return ret;
	}

	//指定のパーツデータゲット
	public static PartsData GetPartsData(Furniture.Type type, int id)
	{
		// An out-of-range type or id throws.
		return instance.data_set[(int)type].data[id];
	}

	//家具データ細管1つ分
	[Serializable]
	public class PartsData
	{
		//家具エリアタイプ
		public Data.AreaData.eArea area = Data.AreaData.eArea.NONE;

		//UIでの表示位置のY軸調整、方向
		public float ui_pos_y;
		public Entity.Dir ui_dir;

		//家具の寸法
		public Furniture.Dimensions width = Furniture.Dimensions.S;
		public Furniture.Dimensions height = Furniture.Dimensions.S;

		//家具のデフォルト使用意図
		public Target.Purpose default_purpose = Target.Purpose.None;

		//方向毎のセット情報
		public PartsList[] set = new PartsList[4];
	}

	//家具データリスト(方向単位)
	[Serializable]
	public class PartsList
	{
		public bool reg;//登録済みフラグ

		//スプライト情報のリスト
		public List<Parts> list = new List<Parts>();

		//スポットにするスプライトのリスト
		public List<RegionParts> region_list = new List<RegionParts>();

		//TrialObjectに作成するスポットの情報リスト
		public List<RegionSpot> spots = new List<RegionSpot>();

		//光の表示情報
		public List<LightParts> light_list = new List<LightParts>();

		//タッチ判定情報
		public TouchCollider touch_collider = new TouchCollider();

		//データ削除
		public void Delete()
		{
			// Returns the direction to an unregistered state; the new collider has use false, so
			// GetDimensionsList skips it.
			reg = false;
			list.Clear();
			region_list.Clear();
			spots.Clear();
			light_list.Clear();
			touch_collider = new TouchCollider();
		}
	}

	//Colliderのデータ
	[Serializable]
	public class TouchCollider
	{
		public bool use;//使用フラグ
		public RegionParts region = new RegionParts();//タッチ領域情報

		/// <summary>
		/// A collider built this way counts as unused.
		/// </summary>
		public TouchCollider()
		{
			use = false;
			region = new RegionParts();
		}

		public TouchCollider(Vector2 pos, Vector2 offset, Vector2 size)
		{
			// A collider built from a region counts as used.
			use = true;
			region = new RegionParts(pos, offset, size);
		}
	}

	//領域のパーツデータ
	[Serializable]
	public class RegionParts
	{
		//表示位置
		public Vector2 pos;
		
		//中心位置からの差分位置
		public Vector2 offset;
		
		//表示サイズ
		public Vector2 size;

		public RegionParts()
		{
		}

		public RegionParts(Vector2 pos, Vector2 offset, Vector2 size)
		{
			this.pos = pos;
			this.offset = offset;
			this.size = size;
		}
	}

	//スポットの情報
	[Serializable]
	public class RegionSpot
	{
		public bool unuse_collider = false;//接近判定専用
		public RouteNode.Motion motion = RouteNode.Motion.None;//行動モーション
		public int relation_id;//対応しているパーツ番号
		public RegionParts region;
		public List<Node> nodes = new List<Node>();

		public RegionSpot()
		{
		}

		/// <summary>
		/// Offset and size default to zero vectors when only a position is given.
		/// </summary>
		public RegionSpot(bool unuse_collider, RouteNode.Motion motion, int relation_id, Vector2 pos, Vector2 offset = default(Vector2), Vector2 size = default(Vector2))
		{
			this.unuse_collider = unuse_collider;
			this.motion = motion;
			this.region = new RegionParts(pos, offset, size);
			this.relation_id = relation_id;
		}

		//家具のノード情報
		[Serializable]
		public class Node
		{
			public Target.Purpose purpose = Target.Purpose.None;
			public RouteAction action;
			
			public Node()
			{
			}
			public Node(Target.Purpose purpose, RouteAction action)
			{
				this.purpose = purpose;
				this.action = action;
			}
		}
	}

	//家具のパーツスプライト情報
	[Serializable]
	public class Parts
	{
		public FurnitureParts.SortType type = FurnitureParts.SortType.None;//シートタイプ指定
		/// <summary>
		/// -1 marks a part with no related part number.
		/// </summary>
		public int relation_id = -1;//対応しているパーツ番号
		public string name;
		public Sprite sprite;
		public Vector2 pos;
		public int euler_z;
		public bool flipX;
		public bool flipY;
		public int order_in_layer;
		public SpriteDrawMode draw_mode;
		public Vector2 size;
		public Color color;
		public FurnitureParts.Specific specific = FurnitureParts.Specific.None;
		
		public Parts()
		{
		}

		public Parts(int relation_id, FurnitureParts.SortType type, Sprite sprite, Vector2 pos, int euler_z, bool flipX, bool flipY, int order_in_layer, SpriteDrawMode draw_mode, Vector2 size, Color color, FurnitureParts.Specific specific)
		{
			this.relation_id = relation_id;
			this.type = type;

			this.sprite = sprite;
			this.pos = pos;
			this.euler_z = euler_z;
			this.flipX = flipX;
			this.flipY = flipY;
			this.order_in_layer = order_in_layer;
			this.draw_mode = draw_mode;
			this.size = size;
			this.color = color;
			this.specific = specific;
		}
	}

	//家具のライト情報
	[Serializable]
	public class LightParts
	{
		public Sprite sprite;
		public Vector2 pos;
		public Vector2 size;
		
		public Color color;
		public float lightup_alpha;

		public LightParts()
		{
		}

		public LightParts(Sprite sprite, Vector2 pos, Vector2 size, Color color, float lightup_alpha)
		{
			this.sprite = sprite;
			this.pos = pos;
			this.size = size;

			this.color = color;
			this.lightup_alpha = lightup_alpha;
		}
	}
}
