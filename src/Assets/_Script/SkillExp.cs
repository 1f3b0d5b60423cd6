/*
 * Shows an experience gauge with a "current/max" label, each number padded to three characters, so
 * 5 of 120 reads "  5/120". Init creates the gauge and must run before Set. Set places the gauge
 * one sorting order above the text.
 */
using UnityEngine;

public class SkillExp : MonoBehaviour {

    CustomText text;
    Gauge gauge;

    public void Init( int order_in_layer )
    {
        gauge = Instantiate<GameObject>(PrefabData.GetGaugeOutline(), transform, false).GetComponent<Gauge>();
        text = transform.Find("text").GetComponent<CustomText>();
        text.Init();

        Utils.SetOrderInLayer( gameObject, order_in_layer );
    }

    public void Set( int current, int max )
    {
        gauge.Init(0.18f);
        gauge.Set(Utils.Per(current, max), false);
        text.SetText(current.ToString().PadLeft(3, ' ') + "/" + max.ToString().PadRight(3, ' '));
        Utils.SetOrderInLayer(gauge.gameObject, text.order_in_layer + 1);
    }
}
