/*
 * Wraps a sprite object with "parts" and "arrow" children. Init must run first: it finds them,
 * sets the sorting order and picks the Field or UI layer. The outline methods then swap the parts
 * material, and EndTrashAnim forwards to the current cooking field.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class Trash : MonoBehaviour
{
	private SpriteRenderer	sr;
	private SpriteRenderer	arrow;
	private RectTransform	rect;
	private bool			ui;

	public void Init(int order_in_layer, bool ui=false)
	{
		rect = GetComponent<RectTransform>();

		Transform t = transform.Find("parts");
		sr = t.GetComponent<SpriteRenderer>();
		sr.sortingOrder = order_in_layer;

		t = transform.Find("arrow");
		arrow = t.GetComponent<SpriteRenderer>();

		this.ui = ui;

		if (ui == false)
		{
			gameObject.layer = LayerMask.NameToLayer("Field");
		}
		else
		{
			gameObject.layer = LayerMask.NameToLayer("UI");
		}
	}

	public RectTransform GetRect()
	{
		return rect;
	}

	public void SetOutline()
	{
		MaterialData.SetMaterial(MaterialData.Type.UIOutline, sr);
	}

	public void ClearOutline()
	{
		MaterialData.SetMaterial(MaterialData.Type.UI, sr);
	}

	public void EndTrashAnim()
	{
		// Does nothing when the current field is not a FieldCooking.
		FieldCooking cooking = UI.GetField() as FieldCooking;
		if (cooking != null)
		{
			cooking._endTrashAnim();
		}
	}
}
