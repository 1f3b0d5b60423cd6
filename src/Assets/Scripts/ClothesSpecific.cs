/*
 * A clothing layer with its own Animator, drawn beside a character's body parts. Its clip table
 * and its draw-order table are both indexed by pose and then by direction after Entity.ConvertDir.
 * A pose and direction with no clip hides the whole object. Init must run before the mask, sorting
 * and order methods, because they only touch the renderers that Init collected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ClothesSpecific : SortObject 
{
	[System.Serializable]
	public class OrderSet
	{
		public CharacterParts.Parts[] parts = new CharacterParts.Parts[3];
	}

	private  Animator animator = null;
	/// <summary>
	/// Each table is indexed by (int)pose, so pose values must stay below 20.
	/// </summary>
	[HideInInspector] public Clothes.AnimationClipSet[] set = new Clothes.AnimationClipSet[20];
	[HideInInspector] public OrderSet[] order = new OrderSet[20];
	private List<SpriteRenderer>	renderers = new List<SpriteRenderer>();

	public void Init()
	{
		this.animator = this.GetComponent<Animator>();

		SpriteRenderer r = this.GetComponent<SpriteRenderer>();
		if( r != null )
		{
			// The object's own renderer goes first, ahead of the ones Utils.SetList gathers.
			this.renderers.Add( r );
		}

		Utils.SetList<SpriteRenderer>( this.transform, this.renderers );
	}
	
	public void SetAnimation( CharacterParts.Pose pose, Entity.Dir dir )
	{
		if( this.animator != null )
		{
			dir = Entity.ConvertDir( dir );
			AnimationClip clip = this.set[(int)pose].clip[(int)dir];

			if( clip != null )
			{
				if( this.gameObject.activeSelf == false ) this.gameObject.SetActive( true );
				Utils.Play( this.animator, this.set[(int)pose].clip[(int)dir].name, 1, 0 );
			}
			else
			{
				// A null clip hides the clothes, and a later call that finds a clip shows them
				// again.
				if( this.gameObject.activeSelf == true ) this.gameObject.SetActive( false );
			}
		}
	}
	
	public CharacterParts.Parts BeforeOrderParts( CharacterParts.Pose pose, Entity.Dir dir )
	{
		dir = Entity.ConvertDir( dir );
		// With no clip the clothes are hidden, so they impose no ordering and the method returns
		// None.
		if( set[(int)pose].clip[(int)dir] != null ) return this.order[(int)pose].parts[(int)dir];

		return CharacterParts.Parts.None;
	}

	public void CustomMask( SpriteMaskInteraction mask, MaterialData.Type material_type, int layer )
	{
		foreach( SpriteRenderer r in this.renderers )
		{
			r.maskInteraction = mask;
			MaterialData.SetMaterial( material_type, r);
			r.gameObject.layer = layer;
		}
	}
	
	public void CustomSortingLayer( int layer )
	{
		foreach( SpriteRenderer r in this.renderers )
		{
			r.sortingLayerID = layer;
		}
	}

	/// <summary>
	/// Gives the renderers consecutive sortingOrder values and returns the next free one. For
	/// example, three renderers starting from 10 get 10, 11 and 12, and 13 is returned.
	/// </summary>
	public override int SetOrderInLayer( int order_in_layer)
	{
		int now = order_in_layer;
		for( int i = 0; i < this.renderers.Count; i++ )
		{
			this.renderers[i].sortingOrder = now;
			now++;
		}

		return now;
	}
}
