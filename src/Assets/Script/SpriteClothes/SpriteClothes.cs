/*
 * Holds clothing sprites in a singleton: Init instantiates a prefab from Resources once and keeps
 * it across scenes, and static getters look up sprites and tints by item id, facing, pose, frame
 * and body part. Each ClothesSet is either Original, with its own sprites, or Replica, which
 * points at another entry's sprites and adds a tint. Sprite lookups go pose, then direction, then
 * frame (primitive), then part sprite. The sleep pose reads the pajama arrays, and several poses
 * return null to hide a layer. Init must run before any getter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SpriteClothes : MonoBehaviour {

	private static SpriteClothes instance;
	
	[Serializable]
	public class Primitive 
	{
		public Sprite[] sprite;
	}
	[Serializable]
	public class FrameSet
	{
		public Primitive[] primitive;
	}
	[Serializable]
	public class PrimitiveSet
	{
		public FrameSet[] dir = new FrameSet[3];

		/// <summary>
		/// Copies the arrays down to the sprite arrays, but the Sprite objects themselves are
		/// shared. Null directions or primitives stay unset in dst, and dst.dir needs at least as
		/// many slots as dir.
		/// </summary>
		public void Copy(PrimitiveSet dst)
		{
			for (int p = 0; p < dir.Length; p++) {
				if(dir[p]!= null){
					dst.dir[p] = new SpriteClothes.FrameSet ();
					dst.dir [p].primitive = new SpriteClothes.Primitive[dir [p].primitive.Length];
					for (int q = 0; q < dir [p].primitive.Length; q++) {
						if (dir [p].primitive [q] != null) {
							dst.dir [p].primitive [q] = new SpriteClothes.Primitive ();
							dst.dir [p].primitive [q].sprite = new Sprite[dir [p].primitive [q].sprite.Length];
							Array.Copy (dir [p].primitive [q].sprite, dst.dir [p].primitive [q].sprite, dir [p].primitive [q].sprite.Length);
						}
					}
				}
			}

		}
	}

	[Serializable]
	public class ClothesSet
	{
		public enum Type
		{
			Original,
			Replica,
		}
		[Serializable]
		public class Replica
		{
			public int id = -1;
			public Color color = Color.white;
		}

		public Type type;
		public Data.AreaData.eArea area = Data.AreaData.eArea.NONE;
		public PrimitiveSet[] pose;
		public Replica replica;

		/// <summary>
		/// Copies only the type plus either the sprite arrays (Original) or the replica id and
		/// color. Area is not copied, and dst keeps its old fields of the other kind.
		/// </summary>
		public void Copy(ClothesSet dst)
		{
			dst.type = type;

			if (type == Type.Original) {
				dst.pose = new PrimitiveSet[pose.Length];
				for (int p = 0; p < pose.Length; p++) 
				{
					dst.pose [p] = new PrimitiveSet ();
					pose [p].Copy (dst.pose [p]);
				}
			} else {
				dst.replica = new Replica ();
				dst.replica.id = replica.id;
				dst.replica.color = replica.color;
			}
		}
		
	}

	public ClothesSet[] head = new ClothesSet[32];
	public ClothesSet[] tops = new ClothesSet[24];
	public ClothesSet[] bottoms = new ClothesSet[0];
	public ClothesSet[] head_pajamas = new ClothesSet[3];
	public ClothesSet[] tops_pajamas = new ClothesSet[3];
	

	/// <summary>
	/// Maps a part value to its slot in a Primitive's sprite array (15–17 for tops, 18–20 for
	/// bottoms). The IndexTo maps are the reverse. Any other part value throws KeyNotFoundException
	/// in Tops or Bottoms.
	/// </summary>
	public static readonly Dictionary<int, int> TopsToIndex = new Dictionary<int, int>(3) {
		{15,0},
		{16,1},
		{17,2}
	};
	public static readonly Dictionary<int, int> IndexToTops = new Dictionary<int, int>(3) {
		{0,15},
		{1,16},
		{2,17}
	};
	public static readonly Dictionary<int, int> BottomsToIndex = new Dictionary<int, int>(3) {
		{18,0},
		{19,1},
		{20,2}
	};
	public static readonly Dictionary<int, int> IndexToBottoms = new Dictionary<int, int>(3) {
		{0,18},
		{1,19},
		{2,20}
	};
	
	/// <summary>
	/// Does nothing once an instance exists. The object is kept across scene loads only in play
	/// mode.
	/// </summary>
	public static void Init() {
		if (instance == null) 
		{
			var source = (GameObject)  Resources.Load("Prefab/Data/SpriteClothes");
			instance = GameObject.Instantiate(source).GetComponent<SpriteClothes>();
			instance.name = source.name;
			if (Application.isPlaying)
				GameObject.DontDestroyOnLoad(instance.gameObject);
		}
		
	}
	/// <summary>
	/// Acts only outside play mode: it destroys the object immediately and clears instance, so the
	/// next Init creates a fresh one.
	/// </summary>
	public static void Destroy()
	{
		if (!Application.isPlaying)
		{
			if (instance != null) {
				GameObject.DestroyImmediate(instance.gameObject);
				instance = null;
			}
		}
	}
	
	public static bool IsNothingHead(CharacterParts.Pose pose)
	{
		return pose == CharacterParts.Pose.ShakeOff_1
			|| pose == CharacterParts.Pose.Shower_1
			|| pose == CharacterParts.Pose.SwimmingStay_1
			|| pose == CharacterParts.Pose.SwimmingWalk_1;
	}
	public static bool IsNothingTops(CharacterParts.Pose pose)
	{
		return 
			   pose == CharacterParts.Pose.SwimmingStay_1
			|| pose == CharacterParts.Pose.ShakeOff_1
			|| pose == CharacterParts.Pose.Looking_1
			|| pose == CharacterParts.Pose.Shower_1
			|| pose == CharacterParts.Pose.SwimmingWalk_1;
	}

	/// <summary>
	/// Follows a single level of redirection. Example: if head[5] is a Replica with id 2, head[2]'s
	/// sprites are used. A replica pointing at another replica is not followed further.
	/// </summary>
	private static ClothesSet GetSet(ClothesSet[] array, int id)
	{
		ClothesSet result = array [id];
		if (result.type == ClothesSet.Type.Replica) {
			result = array [result.replica.id];
		}
		return result;
	}

	/// <summary>
	/// Always takes pose 0, frame 0, sprite 0, whatever the pose and frame. A pajama id beyond the
	/// array gives null, and Looking_2 shows a head only when facing right.
	/// </summary>
	public static Sprite Head(int id, Entity.Dir dir, CharacterParts.Pose pose, int frame)
	{
		if (IsNothingHead (pose)) {
			return null;
		}

		//パジャマ判定追加
		if( pose==CharacterParts.Pose.Sleep_1 )
		{
			if( id>instance.head_pajamas.Length-1 ) return null;
			return GetSet(instance.head_pajamas, id).pose [0].dir [(int)Entity.ConvertDir (dir)].primitive [0].sprite [0];
		}else
		if( pose==CharacterParts.Pose.Looking_2 && dir!=Entity.Dir.Right )
		{
			return null;
		}

		return GetSet(instance.head, id).pose [0].dir [(int)Entity.ConvertDir (dir)].primitive [0].sprite [0];
	}
	
	/// <summary>
	/// The pose enum value indexes the pose array directly. Pajamas always use pose 0 but keep the
	/// frame.
	/// </summary>
	public static Sprite Tops(int id, Entity.Dir dir, CharacterParts.Pose pose, CharacterParts.Parts parts,int frame)
	{
		//非表示の時はnullを返す
		if (IsNothingTops (pose)) {
			return null;
		}

		//パジャマ判定追加
		if( pose==CharacterParts.Pose.Sleep_1 )
		{
			if( id>instance.tops_pajamas.Length-1 ) return null;
			return GetSet(instance.tops_pajamas, id).pose [0].dir [(int)Entity.ConvertDir (dir)].primitive [frame].sprite [TopsToIndex[(int)parts]];
		}else
		if( pose==CharacterParts.Pose.Looking_2 && dir!=Entity.Dir.Right )
		{
			return null;
		}
		
		return GetSet(instance.tops, id).pose [(int)pose].dir [(int)Entity.ConvertDir (dir)].primitive [frame].sprite [TopsToIndex[(int)parts]];
	}
	
	/// <summary>
	/// Unlike Tops, SwimmingWalk_1 is not hidden here.
	/// </summary>
	public static Sprite Bottoms(int id, Entity.Dir dir, CharacterParts.Pose pose, CharacterParts.Parts parts,int frame)
	{
		//pose sleep, ShakeOff, Looking, Shower, SwimmingStayの時はnullを返す
		if (pose == CharacterParts.Pose.Sleep_1) {
			return null;
		}
		if( pose == CharacterParts.Pose.ShakeOff_1
		 || pose == CharacterParts.Pose.Looking_1
		 || pose == CharacterParts.Pose.Shower_1
		 || pose == CharacterParts.Pose.SwimmingStay_1
		 ) {
			return null;
		}
		
		return GetSet(instance.bottoms, id).pose [(int)pose].dir [(int)Entity.ConvertDir (dir)].primitive [frame].sprite [BottomsToIndex[(int)parts]];
	}
	/// <summary>
	/// Originals are untinted white, and a replica tints the referenced sprites with its own color.
	/// </summary>
	private static Color GetColor(ClothesSet set)
	{
		return (set.type == ClothesSet.Type.Original) ? Color.white : set.replica.color;
	}

	/// <summary>
	/// The tint comes from the entry at id itself, not from the entry GetSet redirects to. A pajama
	/// id out of range gives white.
	/// </summary>
	public static Color HeadColor(CharacterParts.Pose pose,int id)
	{
		if (pose == CharacterParts.Pose.Sleep_1) {
			if( id>instance.head_pajamas.Length-1 ) return Color.white;
			return GetColor(instance.head_pajamas [id]);
		}
		return GetColor(instance.head[id]);
	}
	public static Color TopsColor(CharacterParts.Pose pose,int id)
	{
		if (pose == CharacterParts.Pose.Sleep_1) {
			if( id>instance.tops_pajamas.Length-1 ) return Color.white;
			return GetColor(instance.tops_pajamas [id]);
		}
		return GetColor(instance.tops [id]);
	}

	public static Color BottomsColor(int id)
	{
		return GetColor(instance.bottoms[id]);
	}
	
	/// <summary>
	/// Reads the area of the entry at id without following a replica.
	/// </summary>
	public static Data.AreaData.eArea AreaHead(int id)
	{
		return instance.head[id].area;
	}
	
	public static Data.AreaData.eArea AreaTops(int id)
	{
		return instance.tops[id].area;
	}
}
