/*
 * Sets the tint of a SpriteRenderer: Init caches the required renderer and applies a color, and
 * SetColor works only after Init has cached it.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class ColorObject : MonoBehaviour
{
	public enum Type
	{
		None = -1,
		Variation_1,
		Variation_2,
		Variation_3,
		Variation_4,
		Variation_5,
		Max,
	}
	public SpriteRenderer sr;
	public Type type = Type.None;
	
	public void Init(Color color)
	{
		sr = GetComponent<SpriteRenderer>();
		sr.color = color;
	}
	
	public void SetColor(Color color)
	{
		sr.color = color;
	}
}
