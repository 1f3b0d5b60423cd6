using UnityEngine;

//--------------------------------------------------------------------------------
// The coins at the top of the screen: the count runs to the coins shown as they arrive,
// and a payment from another area shows that area's icon for a while
//--------------------------------------------------------------------------------
public class UICoin : MonoBehaviour
{
	private const float PaymentTime = 2f;

	private CustomText text;
	private Transform icon;
	private SpriteRenderer area;
	private int coin;
	private int shown;
	private float payment_time = 0f;

	public void Init(Manager m)
	{
		text = transform.Find("text").GetComponent<CustomText>();
		text.Init();
		icon = transform.Find("icon");
		area = transform.Find("area").GetComponent<SpriteRenderer>();
		area.enabled = false;
		coin = m.data.coin;
		shown = coin;
		text.SetText(string.Empty + shown);
	}

	// A coin effect reached the coin UI
	public static void FinishedEffectCoin(int coin)
	{
		UI.AddCoinUI(coin);
		Sound.PlaySe(Sound.SeType.Coin_Arrival);
	}

	public void UpdateCoin(int value)
	{
		coin += value;
	}

	public void SetPayment(Data.AreaData.eArea area_id, int value)
	{
		area.sprite = SpriteCommon.GetAreaIcon(area_id);
		area.enabled = true;
		payment_time = PaymentTime;
		UpdateCoin(value);
	}

	public void SetEnabled(bool enabled)
	{
		gameObject.SetActive(enabled);
	}

	public Transform GetCoinTransform()
	{
		return icon;
	}

	private void Update()
	{
		if(shown != coin) {
			int step = Mathf.Max(1, Mathf.Abs(coin - shown) / 8);
			shown += coin > shown ? Mathf.Min(step, coin - shown) : -Mathf.Min(step, shown - coin);
			text.SetText(string.Empty + shown);
		}
		if(payment_time > 0f) {
			payment_time -= Time.deltaTime;
			area.enabled = payment_time > 0f;
		}
	}
}
