/*
 * Groups a furniture object's renderers so they can be drawn in a fixed order and reset from saved
 * data. SetList gathers this object (when it has a Renderer) and each direct child FurnitureParts
 * into list, gives the children this relation_id and the Child type, and sorts them by their
 * current sortingOrder. SetOrderInLayer then renumbers that sorted list from a given start, so
 * SetList must run first. Set copies a saved FurnitureData.Parts onto the transform and renderers,
 * and the getters read the same values back, each caching its renderers through SetRenderer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FurnitureParts : SortObject {
	public enum SortType
	{
		None = -1,
		Parent = 0,
		Child,
		Shadow,
		Max,
	}
	
	public enum Specific
	{
		None = -1,
		HalloweenPumpkin,
		Max,
	}

	public int relation_id = -1;
	public SortType type = SortType.None;
	[HideInInspector]
	public List<FurnitureParts> list = new List<FurnitureParts>();
	public Specific specific = Specific.None;
	public bool particle;

	private SpriteRenderer sr;
	private Renderer renderer;

	public void SetList() {
		SetList(this.relation_id);
	}

	/// <summary>
	/// Children take the new relation_id and become Child, so only the object this runs on keeps
	/// its own type.
	/// </summary>
	public void SetList(int relation_id) {
		this.relation_id = relation_id;
		this.SetRenderer ();
		this.list.Clear ();
	
		if (this.renderer != null) {
			this.list.Add (this);
		}

		foreach (Transform child in this.transform) {
			FurnitureParts parts = child.GetComponent<FurnitureParts> ();
			if (parts != null) {
				parts.relation_id = relation_id;
				parts.type = SortType.Child;
				parts.SetRenderer ();
				this.list.Add (parts);
			}
		}

		// Sorting keeps the existing relative draw order, so renumbering later does not reshuffle
		// parts.
		this.list.Sort ((FurnitureParts a, FurnitureParts b) => {
			return a.renderer.sortingOrder - b.renderer.sortingOrder;
		});
	}

	/// <summary>
	/// Fills sr and renderer only while they are unset; a particle part never gets sr, so the
	/// sprite getters need particle false.
	/// </summary>
	private void SetRenderer() {
		if (!this.particle && this.sr == null) {
			this.sr = this.GetComponent<SpriteRenderer>();
		}
		if (this.renderer == null) {
			this.renderer = this.GetComponent<Renderer>();
		}
	}

	public void Set(FurnitureData.Parts parts) {
		SetRenderer ();

		this.relation_id = parts.relation_id;
		this.type = parts.type;
		this.specific = parts.specific;

		Utils.SetPosition (this.transform, parts.pos);
		this.transform.localEulerAngles = new Vector3 (0f, 0f, parts.euler_z);

		// Particle parts carry no SpriteRenderer, so only their sorting order is applied.
		if (!this.particle) {
			this.sr.sprite = parts.sprite;
			this.sr.flipX = parts.flipX;
			this.sr.flipY = parts.flipY;
			this.sr.drawMode = parts.draw_mode;
			this.sr.size = parts.size;
			this.sr.color = parts.color;
		}

		this.renderer.sortingOrder = parts.order_in_layer;
	}

	public Renderer Renderer() {
		return this.renderer;
	}

	public int GetOrderInLayer() {
		this.SetRenderer ();
		return this.renderer.sortingOrder;
	}

	public Sprite GetSprite() {
		this.SetRenderer ();
		return this.sr.sprite;
	}

	public int GetEulerZ() {
		return (int)this.transform.localEulerAngles.z;
	}

	public SpriteDrawMode GetDrawMode() {
		this.SetRenderer ();
		return this.sr.drawMode;
	}

	public Vector2 GetSpriteSize() {
		this.SetRenderer ();
		return this.sr.size;
	}

	public bool GetFlipX() {
		this.SetRenderer ();
		return this.sr.flipX;
	}

	public bool GetFlipY() {
		this.SetRenderer ();
		return this.sr.flipY;
	}

	public Color GetColor () {
		this.SetRenderer ();
		return this.sr.color;
	}

	public SpriteRenderer GetSpriteRenderer() {
		this.SetRenderer ();
		return this.sr;
	}

	public void SetVisibility(bool visibility) {
		foreach (FurnitureParts parts in this.list) {
			parts.renderer.enabled = visibility;
		}
	}

	/// <summary>
	/// Reads the last sorted entry, so list must not be empty.
	/// </summary>
	public override int LastOrderInLayer() {
		return this.list [this.list.Count - 1].renderer.sortingOrder;
	}

	/// <summary>
	/// A Parent gives its parts consecutive orders and returns the next free one: starting at 10
	/// with three parts gives 10, 11, 12 and returns 13. A Shadow takes the order but returns it
	/// unchanged, as do Child and None.
	/// </summary>
	public override int SetOrderInLayer(int order_in_layer) {
		if (this.type == SortType.Parent) {
			foreach (FurnitureParts parts in this.list) {
				parts.renderer.sortingOrder = order_in_layer;
				order_in_layer++;
			}
		} else if (this.type == SortType.Shadow) {
			this.renderer.sortingOrder = order_in_layer;
		}
		return order_in_layer;
	}

	public void CustomMask(SpriteMaskInteraction mask, int layer, MaterialData.Type material_type) {
		if (this.sr != null) {
			this.sr.gameObject.layer = layer;
			sr.maskInteraction = mask;
			if (material_type != MaterialData.Type.None) {
				MaterialData.SetMaterial (material_type, this.sr);
			}
		}
		// Skipping this entry stops the call from recursing into itself, since list holds this
		// object too.
		foreach (FurnitureParts parts in list) {
			if (parts.enabled && parts != this) {
				parts.CustomMask (mask, layer, material_type);
			}
		}
	}

	/// <summary>
	/// Hides the Halloween pumpkin in daytime with alpha 0; SetNight shows it again with alpha 1.
	/// </summary>
	public void SetDaytime() {
		if (this.specific == Specific.HalloweenPumpkin) {
			if (this.sr != null) {
				this.sr.color = Utils.Alpha (this.sr.color, 0f);
			}
		}
	}

	public void SetNight() {
		if (this.specific == Specific.HalloweenPumpkin) {
			if (this.sr != null) {
				this.sr.color = Utils.Alpha (this.sr.color, 1f);
			}
		}
	}
}
