/*
 * Spawns a "+value" text under the scene manager that rises by ValueRise and fades out over
 * ValueTime. Coin adds coin sprites that fly from the effect's position to a target transform,
 * each starting later than the one before. Update drives everything from elapsed_time. When
 * elapsed_time reaches limit_time, the finish callbacks run in the order they were added and the
 * object destroys itself. Coin builds on Value and stretches limit_time to cover the last coin's
 * flight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// Short effects in the scene (positions are local to the scene's manager):
// coins flying to the coin UI with the amount earned, and a value rising over its place
//--------------------------------------------------------------------------------
public class Effect : MonoBehaviour
{
	// one coin's flight, and the gap between two coins
	private const float CoinTime = 0.6f;
	private const float CoinInterval = 0.08f;
	// the value's rise
	private const float ValueTime = 1f;
	private const float ValueRise = 0.1f;

	private List<UnityAction> finish_callbacks = new List<UnityAction>();
	private List<SpriteRenderer> coins = new List<SpriteRenderer>();
	private Transform target = null;
	private CustomText text = null;
	private Color color;
	private float elapsed_time = 0f;
	private float limit_time;

	// amount: how many coins fly to the target
	public static Effect Coin(int coin, int amount, Vector2 pos, Transform target, Color color)
	{
		// Builds on Value, so the amount earned is shown as the rising text, and only the flying
		// coins are added here.
		Effect effect = Value(coin, pos, color);
		effect.name = "effect_coin";
		effect.target = target;
		Sprite sprite = Resources.Load<Sprite>("Sprite/Common/Coin");
		for(int i = 0; i < amount; i++) {
			GameObject obj = new GameObject("coin_" + i);
			obj.transform.SetParent(effect.transform, false);
			SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
			sr.sprite = sprite;
			sr.color = color;
			effect.coins.Add(sr);
		}
		// The effect lasts until the last coin lands or the text finishes, whichever is later. For
		// example, 6 coins give 0.6 + 0.08 × 5 = 1.0 s, and 10 coins give 1.32 s. With 0 coins the
		// sum is 0.52, so ValueTime's 1 s wins.
		effect.limit_time = Mathf.Max(ValueTime, CoinTime + CoinInterval * (amount - 1));
		return effect;
	}

	public static Effect Value(int value, Vector2 pos, Color color)
	{
		GameObject obj = new GameObject("effect_value");
		// pos is local to the scene manager's transform, so the manager must exist when an effect
		// is made.
		obj.transform.SetParent(Manager.GetSceneManager().transform, false);
		obj.transform.localPosition = pos;
		Effect effect = obj.AddComponent<Effect>();
		effect.color = color;
		effect.limit_time = ValueTime;

		GameObject text = new GameObject("text");
		text.transform.SetParent(obj.transform, false);
		effect.text = text.AddComponent<CustomText>();
		effect.text.Init();
		effect.text.SetColor(color);
		effect.text.SetText("+" + value);
		return effect;
	}

	public void AddFinishCallback(UnityAction callback)
	{
		finish_callbacks.Add(callback);
	}

	public void SetLayer(int layer)
	{
		Utils.SetLayer(gameObject, layer);
	}

	public void SetOrderInLayer(int order_in_layer)
	{
		Utils.SetOrderInLayer(gameObject, order_in_layer);
	}

	private void Update()
	{
		elapsed_time += Time.deltaTime;

		// rate runs from 0 to 1 over ValueTime; at 0.5 s the text is 0.05 up and at half its
		// alpha.
		float rate = Mathf.Clamp01(elapsed_time / ValueTime);
		text.transform.localPosition = new Vector2(0f, ValueRise * rate);
		text.SetColor(new Color(color.r, color.g, color.b, color.a * (1f - rate)));

		for(int i = 0; i < coins.Count; i++) {
			// Coin i starts CoinInterval × i late. For example, coin 3 leaves at 0.24 s, lands at
			// 0.84 s and is hidden from then on. Only Coin adds coins, and it sets target, so a
			// plain Value effect never reads a null target.
			float t = Mathf.Clamp01((elapsed_time - CoinInterval * i) / CoinTime);
			coins[i].transform.position = Vector3.Lerp(transform.position, target.position, t);
			coins[i].enabled = t < 1f;
		}

		// The callbacks run before Destroy, while the effect still exists.
		if(elapsed_time >= limit_time) {
			foreach(UnityAction callback in finish_callbacks) {
				callback();
			}
			Destroy(gameObject);
		}
	}
}
