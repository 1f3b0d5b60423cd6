/*
 * A Region of type Upper whose BoxCollider2D can be switched off with unuse_collider. When that
 * flag is set, the collider is never fetched and the collider methods do nothing.
 */
using UnityEngine;

public class RegionUpper : Region
{		
	public bool unuse_collider;
	public int relation_id;

	public override void SetEntity( Transform root, Entity entity )
	{
		this.root		=	root;
		this.entity		=	entity;
		type			=	Type.Upper;
		if (!unuse_collider) {
			collider		=	GetComponent<BoxCollider2D>();
		}
	}

	public override void SetColliderProperty( Vector2 offset, Vector2 size )
	{
		if (!unuse_collider) {
			collider.offset	=	offset;
			collider.size	=	size;
		}
	}

	public override Utils.Corner Corner( Vector2 center )
	{
		// Without a collider, Corner logs an error and returns a default Corner.
		if (unuse_collider) {
			Utils.Error("no collider");
			return new Utils.Corner();
		}
		return base.Corner(center);
	}

	public override void SetEnabled( bool enabled )
	{
		if (!unuse_collider) {
			base.SetEnabled( enabled );
		}
	}
}
