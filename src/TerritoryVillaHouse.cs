/*
 * Handles the villa territory's colourable parts and its sunlight sprites. Init groups child
 * ColorObjects by part through ColorPartsToVariation, applies the saved villa colours, and records
 * each part's first resulting colour in fix_color. SetColor previews a colour on a part,
 * CancelColor restores fix_color, and FixColor stores the current colour as the new fix_color. For
 * the VillaHouse type, DateManager time-zone callbacks fade the sunlights in by day, fade them out
 * in the evening and hide them at once at night.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerritoryVillaHouse : Territory {
	/// <summary>
	/// Last committed colour for each part; CancelColor reverts to it.
	/// </summary>
	Color[] fix_color = new Color[(int)Data.VillaData.ColorParts.Max];
	List<ColorObject>[] color_list = new List<ColorObject>[(int)Data.VillaData.ColorParts.Max];
	/// <summary>
	/// Maps a villa colour part to the ColorObject type that its child objects carry.
	/// </summary>
	Dictionary<int,int> ColorPartsToVariation = new Dictionary<int,int>{
		{(int)Data.VillaData.ColorParts.Main, (int)ColorObject.Type.Variation_1},
		{(int)Data.VillaData.ColorParts.Mat, (int)ColorObject.Type.Variation_2},
		{(int)Data.VillaData.ColorParts.Roof, (int)ColorObject.Type.Variation_3}
	};

	public SpriteRenderer[] sunlights;
	public float sunlight_alpha_default;

	Data.VillaData villa_data;

	public override void Init(Manager m) {
		base.Init(m);
		villa_data = m.data.villa_data;
		if(type == Type.VillaHouse) {
			Furniture entrance = transform.Find("EntranceObject").GetComponent<Furniture>();
			entrance.Init(m, Furniture.Type.None, -1);
			entrance.SetRegion (true);
			entrance.SetSortList();
			entrance.SetTerritory(this);
			// The first sunlight's starting alpha becomes the shared target alpha for fading back
			// in.
			sunlight_alpha_default = sunlights[0].color.a;

			DateManager.Add(DateManager.TimeZone.Daytime, delegate(){
				ShowSunlight();
			});
			DateManager.Add(DateManager.TimeZone.Evening, delegate(){
				HideSunlight();
			});
			DateManager.Add(DateManager.TimeZone.Night, delegate(){
				HideSunlight(true);
			});
		}

		List<ColorObject> list = new List<ColorObject>();
		Utils.SetList<ColorObject>(transform, list);

		for(int i = 0; i < color_list.Length; i++) {
			// Parts with no matching objects keep an empty list and a default fix_color.
			color_list[i] = new List<ColorObject>(list.FindAll(a => (int)a.type == ColorPartsToVariation[i]));
			if(color_list[i].Count > 0) {
				for(int j = 0; j < color_list[i].Count; j++) {
					color_list[i][j].Init(villa_data.color[i]); //0:main 1:mat 2:roof
				}
				fix_color[i] = color_list[i][0].sr.color;
			}
		}
	}

	private void ShowSunlight(bool immidiate = false) {
		for(int i = 0; i < sunlights.Length; i++) {
			if(immidiate) {
				sunlights[i].color = Utils.Alpha(sunlights[i].color, sunlight_alpha_default);
			} else {
				StartCoroutine(SetSunlight(sunlights[i], sunlights[i].color.a, sunlight_alpha_default));
			}
		}
	}

	private void HideSunlight(bool immidiate = false) {
		for(int i = 0; i < sunlights.Length; i++) {
			if(immidiate) {
				sunlights[i].color = Utils.Alpha(sunlights[i].color, 0);
			} else {
				StartCoroutine(SetSunlight(sunlights[i], sunlights[i].color.a, 0));
			}
		}
	}

	/// <summary>
	/// Moves alpha by 0.1 per step, every 0.01 s, for up to ten steps and clamps on reaching the
	/// target; e.g. 0 to 0.35 overshoots to 0.4 on the fourth step and is set to 0.35.
	/// </summary>
	private IEnumerator SetSunlight(SpriteRenderer sunlight, float from, float to) {
		float sign = Mathf.Sign(to - from);

		for(int i = 0; i < 10; i++) {
			from += sign * (10.0f/100.0f);
			sunlight.color = Utils.Alpha(sunlight.color, from);
			if(sign * (sunlight.color.a - to) >= 0) {
				sunlight.color = Utils.Alpha(sunlight.color, to);
				break;
			}
			yield return new WaitForSeconds(0.01f);
		}
	}

	public override void AddCharacter(Character c) {
		base.AddCharacter(c);
		prev_shadow_oil = -1;
	}

	public void SetColor(Data.VillaData.ColorParts parts, Color color) {
		for(int i = 0; i < color_list[(int)parts].Count; i++) {
			color_list[(int)parts][i].SetColor(color);
		}
	}

	public void CancelColor(Data.VillaData.ColorParts parts) {
		for(int i = 0; i < color_list[(int)parts].Count; i++) {
			color_list[(int)parts][i].SetColor(fix_color[(int)parts]);
		}
	}

	/// <summary>
	/// The committed colour is read from the first object of the part, since all of them are set to
	/// the same colour.
	/// </summary>
	public void FixColor(Data.VillaData.ColorParts parts) {
		for(int i = 0; i < color_list[(int)parts].Count; i++) {
			fix_color[(int)parts] = color_list[(int)parts][0].sr.color;
		}
	}
}
