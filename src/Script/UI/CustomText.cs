using System.Collections.Generic;
using UnityEngine;

//--------------------------------------------------------------------------------
// A text drawn with one sprite per character (the game's pixel font), centred on the object.
// The object's own SpriteRenderer holds the colour, sorting and mask that the characters follow.
//--------------------------------------------------------------------------------
public class CustomText : MonoBehaviour
{
	// the characters of the font, in the order of its sprites ("Sprite/Font/font_<index>")
	private const string Font = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ+-/:!?'.,%";
	private static Sprite[] font_sprites = new Sprite[Font.Length];

	// width of one character
	public float pitch = 0.035f;
	// the characters follow the renderer only when the text is set, not every frame
	public bool dont_updating = false;

	private SpriteRenderer sr = null;
	private List<SpriteRenderer> characters = new List<SpriteRenderer>();
	private string text = string.Empty;

	public int order_in_layer { get { return sr.sortingOrder; } }

	public void Init()
	{
		sr = GetComponent<SpriteRenderer>();
		if(sr == null) {
			sr = gameObject.AddComponent<SpriteRenderer>();
		}
	}

	public void SetText(string text)
	{
		this.text = text;
		for(int i = 0; i < text.Length; i++) {
			if(i == characters.Count) {
				GameObject obj = new GameObject("char_" + i);
				obj.transform.SetParent(transform, false);
				characters.Add(obj.AddComponent<SpriteRenderer>());
			}
			characters[i].sprite = GetSprite(text[i]);
			characters[i].transform.localPosition = new Vector2((i - (text.Length - 1) / 2f) * pitch, 0f);
		}
		Apply();
	}

	public void SetColor(Color color)
	{
		sr.color = color;
		Apply();
	}

	public Color GetColor()
	{
		return sr.color;
	}

	public void SetOrderInLayer(int order_in_layer)
	{
		sr.sortingOrder = order_in_layer;
		Apply();
	}

	public SpriteRenderer GetRenderer()
	{
		return sr;
	}

	private static Sprite GetSprite(char c)
	{
		int index = Font.IndexOf(char.ToUpperInvariant(c));
		if(index < 0) {
			return null;
		}
		if(font_sprites[index] == null) {
			font_sprites[index] = Resources.Load<Sprite>("Sprite/Font/font_" + index);
		}
		return font_sprites[index];
	}

	// The characters take the renderer's settings
	private void Apply()
	{
		for(int i = 0; i < characters.Count; i++) {
			SpriteRenderer c = characters[i];
			c.enabled = sr.enabled && i < text.Length;
			c.color = sr.color;
			c.sortingLayerID = sr.sortingLayerID;
			c.sortingOrder = sr.sortingOrder;
			c.maskInteraction = sr.maskInteraction;
			c.gameObject.layer = gameObject.layer;
		}
	}

	private void LateUpdate()
	{
		if(!dont_updating && sr != null) {
			Apply();
		}
	}
}
