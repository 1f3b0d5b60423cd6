/*
 * Wraps the BoxCollider2D on its GameObject as a rectangular area owned by an Entity. SetEntity
 * links the root, the entity and the collider, and it must run before the other members use the
 * collider. The size queries and Corner read the collider, and trigger events go to the entity
 * along with the other collider's Region entity.
 */
using System;
using UnityEngine;
using Define;


[ExecuteInEditMode]
public class Region : MonoBehaviour
{
    public enum Type
    {
        None = -1,
        Lower,
        Upper,
        Max,
    }

    protected Transform root;
    public Entity entity;

    [HideInInspector]
	public BoxCollider2D collider;

    [HideInInspector]
    public Region.Type type = Type.None;

    Utils.Corner corner = new Utils.Corner();


    public virtual void SetEntity(Transform root, Entity entity)
    {
        this.root = root;
        this.entity = entity;
        // This base version always marks the region as Lower.
        this.type = Type.Lower;
        this.collider = gameObject.GetComponent<BoxCollider2D>();
    }

    public void SetEntity(Transform root, Entity entity, Vector2 pos)
    {
        SetEntity(root, entity);
        Utils.SetPosition(transform, pos);
    }

    public virtual void SetColliderProperty(Vector2 offset, Vector2 size)
	{
		this.collider.offset = offset;
        this.collider.size = size;
	}

	public void SetLayer(int layer)
	{
		gameObject.layer = layer;
	}

    /// <summary>
    /// 自身の座標から矩形4頂点を算出する.
    /// 変更したいならローカルのCornerクラスを直接変更すればいい
    /// </summary>
    /// <returns>4頂点の座標.順序は左下、左上、右上、右下で固定</returns>
    public Utils.Corner Corner()
    {
        // Uses the collider transform's position in root's local space; the collider offset is not
        // added.
        Vector2 my_pos = root.transform.InverseTransformPoint(this.collider.transform.position);
        return Corner(my_pos);
    }

    /// <summary>
    /// 指定した座標から矩形4頂点を算出する.
    /// 変更したいならローカルのCornerクラスを直接変更すればいい
    /// </summary>
    /// <returns>4頂点の座標.順序は左下、左上、右上、右下で固定</returns>
    /// <param name="center">指定座標</param>
    public virtual Utils.Corner Corner(Vector2 center)
    {
        // The same Corner object is reused, so each call overwrites the result of the previous
        // one.
        this.corner.Clear();
        this.corner.Set(center, this.collider.size);

        return this.corner;
    }

	/// <summary>
	/// Regionの判定を有効無効にする
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enable.</param>
    public virtual void SetEnabled(bool enabled)
	{
		this.collider.enabled = enabled;
	}

    /// <summary>
    /// エリアであるコライダの幅を得る.
    /// </summary>
    /// <returns>The width.</returns>
    public float Width()
    {
        return this.collider.size.x;
    }

    /// <summary>
    /// エリアであるコライダの高さを得る.
    /// </summary>
    /// <returns>The height.</returns>
    public float Height()
    {
        return this.collider.size.y;
    }

    /// <summary>
    /// エリアであるコライダのサイズを得る.
    /// </summary>
    /// <returns>The size.</returns>
    public Vector2 GetSize()
    {
        return this.collider.size;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
		// The other collider must carry a Region, because its entity is read directly.
		this.entity.OccurCollisionEnter(this, other.GetComponent<Region>().entity, other);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        this.entity.OccurCollisionStay(this, other.GetComponent<Region>().entity, other);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
		this.entity.OccurCollisionExit(this, other.GetComponent<Region>().entity, other);
    }
}
