/*
 * Holds the sprite tables for every character kind, loaded once from a Resources prefab into one
 * static instance that is kept across scene loads while playing. Get looks a sprite up by
 * character type, variant id, direction, pose, part and frame. Parts numbered 7 or lower come from
 * face patterns chosen by pose, and the rest from per-pose frame sets. Init must run before Get or
 * Tongue, since both read the static instance directly. The CopyTo methods build new arrays but
 * share the same Sprite references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//! キャラクターデータ.
public class SpriteCharacter : MonoBehaviour
{
	public enum TongueType
	{
		Down,	//!< 舌ペロ下.
		Side,	//!< 舌ペロ横.
		SleepRetrieverType,	//!< 舌ペロ眠り.

		Max
	};

	//! Dogの顔パターン.
	[Serializable]
	public class FacePattern
	{
		public enum Type
		{
			Normal,	//!< 通常状態.
			Sleep,	//!< 眠っている状態.
			Swimming_Looking_Down,	//!< 上から見下げている状態.

			Max
		};

		public FacePatternUnit[] units;	//!< 顔パターン構成単位.
		public FacePattern()
		{
			// One unit per FacePattern.Type entry, so units is indexed by that enum.
			units = new FacePatternUnit[(int)FacePattern.Type.Max];
		}

		public void CopyTo( FacePattern dst )
		{
			// dst gets fresh arrays sized to the source, and each unit is copied in turn, so every
			// source unit must be non-null.
			dst.units = new FacePatternUnit[this.units.Length];
			for ( int i = 0; i < this.units.Length; i++ )
			{
				dst.units[i] = new FacePatternUnit();
				this.units[i].CopyTo( dst.units[i] );
			}
		}
	};

	//! Dogの顔パターン構成単位.
	[Serializable]
	public class FacePatternUnit
	{
		public FacePrimitive[] primitive;	//!< 各方向からの見た目パターン群.
		public FacePatternUnit()
		{
			// Get indexes this by the direction that Entity.ConvertDir returns.
			primitive = new FacePrimitive[3];
		}

		public void CopyTo( FacePatternUnit dst )
		{
			dst.primitive = new FacePrimitive[this.primitive.Length];
			for ( int i = 0; i < this.primitive.Length; i++ )
			{
				dst.primitive[i] = new FacePrimitive();
				this.primitive[i].CopyTo( dst.primitive[i] );
			}
		}
	};

	//! Dogの顔プリミティブ.
	[Serializable]
	public class FacePrimitive
	{
		public Sprite[] sprite = new Sprite[8];	//!< 顔を構成するスプライト群.

		public void CopyTo( FacePrimitive dst )
		{
			// Only references are copied, so both patterns point at the same Sprite assets.
			dst.sprite = new Sprite[this.sprite.Length];
			for ( int i = 0; i < this.sprite.Length; i++ )
			{
				dst.sprite[i] = this.sprite[i];
			}
		}
	};

	[Serializable]
	public class Primitive
	{
		//! プリミティブ.
		public Sprite[] sprite = new Sprite[14];    //!< プリミティブ.
	};

	//!フレームセット
	[Serializable]
	public class FrameSet
	{
		public Primitive[]	primitive;	// ３フレーム分.
	};

	//!プリミティブセット.
	[Serializable]
	public class PrimitiveSet
	{
		public FrameSet[] dir =new FrameSet[4];  //!< 各方向のプリミティブ.
	}

	//!キャラクターポーズ.
	[Serializable]
	public class CharacterPose
	{
		/// <summary>
		/// Get indexes this by (int)CharacterParts.Pose.
		/// </summary>
		public PrimitiveSet[]	pose = new PrimitiveSet[20];	//!ポーズ.
		
		public void CopyTo( CharacterPose dst )
		{
			// Results are written into dst.pose in place, so dst.pose must be at least as long as
			// this.pose. Direction slots that are null in the source stay null in dst.
			for ( int i = 0; i < this.pose.Length; i++ )
			{
				dst.pose[i] = new PrimitiveSet();

				for ( int j = 0; j < this.pose[i].dir.Length; j++ )
				{
					if ( this.pose[i].dir[j] == null ) continue;

					dst.pose[i].dir[j] = new FrameSet();
					dst.pose[i].dir[j].primitive = new Primitive[this.pose[i].dir[j].primitive.Length];

					for ( int k = 0; k < this.pose[i].dir[j].primitive.Length; k++ )
					{
						dst.pose[i].dir[j].primitive[k] = new Primitive();
						for ( int l = 0; l < this.pose[i].dir[j].primitive[k].sprite.Length; l++ )
						{
							dst.pose[i].dir[j].primitive[k].sprite[l] = this.pose[i].dir[j].primitive[k].sprite[l];
						}
					}
				}
			}
		}
	};

	//! キャラクターセット.
	[Serializable]
	public class CharacterSet
	{
		public Character.Type type;	//!< キャラクター種類.
		public FacePattern[] faces;	//!< 顔パターン.
		public CharacterPose[] set;	//!< プリミティブセット.
	};

	/// <summary>
	/// Single shared instance that Init creates and that all static lookups read.
	/// </summary>
	private static SpriteCharacter instance = null;
	public CharacterSet dogs;      //!< dogのスプライトセット.
	public CharacterSet rabbits;   //!< rabbitのスプライトセット.
	public CharacterSet pigs;      //!< pigのスプライトセット.
	public CharacterSet frogs;     //!< frogのスプライトセット.
	public CharacterSet sheep;     //!< sheepのスプライトセット.
	public CharacterSet cow;       //!< cowのスプライトセット.
	public CharacterSet giraffe;   //!< giraffeのスプライトセット.
	public CharacterSet cats;      //!< catsのスプライトセット.
	public CharacterSet mannequin; //!< Mannequinのスプライトセット.
	private List<CharacterSet>	sprites;	//!< キャラクタースプライトセット.

	public Sprite[] tongue = new Sprite[(int)TongueType.Max];

	//! 初期化.
	public static void Init()
	{
		if( instance == null ) {
			GameObject prefab = (GameObject)Resources.Load("Prefab/Data/SpriteCharacter");
			instance = (Instantiate (prefab) as GameObject).GetComponent<SpriteCharacter>();
			instance.name = prefab.name;
			// The sets are gathered from the inspector fields and then sorted by type, so Get can
			// use sprites[(int)type]. This needs exactly one set per type with no gaps. For
			// example, a set whose type is 4 ends up at index 4.
			instance.sprites =new List<CharacterSet>();
			instance.sprites.Add( instance.dogs );			
			instance.sprites.Add( instance.rabbits );
			instance.sprites.Add( instance.pigs );
			instance.sprites.Add( instance.frogs );
			instance.sprites.Add( instance.mannequin );
			instance.sprites.Add( instance.cats );
			instance.sprites.Add( instance.sheep );
			instance.sprites.Add( instance.cow );
			instance.sprites.Add( instance.giraffe );
			instance.sprites.Sort( (CharacterSet a, CharacterSet b) => { return (int)a.type - (int)b.type; } );

			// Outside play mode the object is not kept alive; Destroy removes it instead.
			if ( Application.isPlaying )
			{
				DontDestroyOnLoad (instance.gameObject);
			}
		}        
	}
	
	public static void Destroy()
	{
		// Only acts outside play mode, where DestroyImmediate is used. While playing the instance
		// is left alone.
		if ( Application.isPlaying == false )
		{
			if ( instance != null )
			{
				DestroyImmediate( instance.gameObject );
				instance = null;
			}
		}
	}

	private static void Prepare()
	{
		if( instance.sprites == null ) {
			Init ();
		}
	}

	//! 舌スプライトゲット.
	public static Sprite Tongue( int id )
	{
		// id runs from 0 to TongueType.Max - 1, which is 0 to 2.
		return( instance.tongue[id] );
	}

	//! スプライトゲット.
	/*
	 @param type	キャラクター番号.
	 @param id		キャラクター内の識別ID.
	 @param dir		方向.
	 @param pose	状態.
	 @param parts	パーツ.
	 @param frame	フレーム数.
	 @return
	 */
	public static Sprite Get( Character.Type type, int id, Entity.Dir dir, CharacterParts.Pose pose, CharacterParts.Parts parts, int frame )
	{
		int dirAfter = (int)Entity.ConvertDir( dir );

		// Parts 0 to 7, Tongue through Head, are face parts and ignore frame.
		if ( (int)parts <= 7 ) {
			FacePattern faceData = instance.sprites[ (int)type ].faces[ id ];
			
			// Sleep_1 wins over any other face choice. The swimming/looking face is used only when
			// dir is the first Entity.Dir value.
			if ( pose == CharacterParts.Pose.Sleep_1 )
			{
				return faceData.units[(int)FacePattern.Type.Sleep].primitive[(int)dirAfter].sprite[(int)parts];
			}
			else if ( (int)dir == 0 &&
				      (pose == CharacterParts.Pose.SwimmingWalk_1 || pose == CharacterParts.Pose.Looking_1 || pose == CharacterParts.Pose.Looking_2) )
			{
				return faceData.units[(int)FacePattern.Type.Swimming_Looking_Down].primitive[(int)dirAfter].sprite[(int)parts];
			}
			
			return faceData.units[(int)FacePattern.Type.Normal].primitive[(int)dirAfter].sprite[(int)parts];
		}
        FrameSet   fs = instance.sprites[ (int)type ].set[ id ].pose[ (int)pose ].dir[ dirAfter ];
        // A frame past the set's length gives null instead of throwing. For example, with 3
        // primitives, frame 3 returns null.
        if(frame< fs.primitive.Length) {
            return instance.sprites[ (int)type ].set[ id ].pose[ (int)pose ].dir[ dirAfter ].primitive[ frame ].sprite[(int)parts];
        }
        else{
            return null;
        }
	}
}
