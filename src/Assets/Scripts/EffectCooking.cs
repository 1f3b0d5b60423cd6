/*
 * Moves a crepe or drink sprite from a start position to an end position at 0.03 per frame, then
 * runs the callback and destroys itself. Init must run first: it picks the sprite from the
 * worker's crepe food or drink type, places the object at the start and stores the callback.
 */
using UnityEngine;
using UnityEngine.Events;

public class EffectCooking : MonoBehaviour
{
	public SpriteRenderer sr;
	public SpriteRenderer sr_2;

	public Vector2 start_pos;
	public Vector2 end_pos;

	public UnityAction end_callback;

	public FieldCooking.WorkerInfo worker;

	private int count;

	public void Init(Vector2 _start_pos, Vector2 _end_pos, FieldCooking.WorkerInfo _worker, CustomerManager.eOrder order, UnityAction callback = null)
	{
		worker = _worker;

		// For any order other than CREPE or DRINK no sprite is set here.
		if(order == CustomerManager.eOrder.CREPE)
		{
			sr = transform.Find("sprite").GetComponent<SpriteRenderer>();
			sr.sprite = SpriteCommon.GetCrepe(worker.crepe_food, Crepe.Mode.Cooking);
		}
		else if(order == CustomerManager.eOrder.DRINK)
		{
			SetDrinkSprite(worker.drink_type);
		}

		start_pos = _start_pos;
		end_pos = _end_pos;
		Utils.SetPosition(transform, start_pos);

		end_callback = callback;
		count = 0;
	}

	void Update()
	{
		// Without a callback the object stops at end_pos and is not destroyed.
		if( Utils.MoveTowards( transform, end_pos, 0.03f ) && end_callback != null )
		{
			end_callback();
			Destroy( this.gameObject );
		}
	}

	public void SetDrinkSprite(Data.DrinkType drink_type)
	{
		//カップ
		sr = transform.Find("parts_1").GetComponent<SpriteRenderer>();
		sr.sprite = SpriteCommon.GetDrinkCup(drink_type);
		
		//飲み物
		sr_2 = transform.Find("parts_2").GetComponent<SpriteRenderer>();
		sr_2.sprite = SpriteCommon.GetDrinkContents(drink_type);
		
		Utils.SetPosition(sr_2.transform, new Vector2(0.02f, 0.14f));
		// Drawn one order above the cup so the drink shows on top of it.
		sr_2.sortingOrder = sr.sortingOrder + 1;
	}
}
