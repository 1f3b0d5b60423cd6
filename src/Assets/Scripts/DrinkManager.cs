/*
 * Static helpers that move store drinks between NONE, POURING and COMPLETE. Monitoring checks each
 * drink and completes a pouring one once the current time reaches its limit.
 */
using UnityEngine;
using System;

using StoreDrink = Data.StoreData.Drink;

public class DrinkManager
{
	private static Data data;
	private static Data.StoreData store;
	
	public static void Init(Data _data, Data.StoreData _store)
	{
		store = _store;
		data = _data;
	}

	public static void Monitoring(Data.StoreData _store)
	{
		store = _store;

		for(int i = 0; i < store.drink.Length; ++i)
		{
			_monitoring(store.drink[i], i);
		}
	}

	private static void _monitoring(StoreDrink drink, int index)
	{
		if(drink.state == StoreDrink.eState.POURING)
		{
			OnPouring(drink, index);
		}
	}

	private static void OnPouring(StoreDrink drink, int index)
	{
		// Each restart adds one second of credit for this plate, so a pour with 3 restarts
		// completes 3 s before its limit.
		if(Manager.IsRestart())++store.plates[index].restart_count;
		
		long cooked = drink.GetLimit();

		if(DateTime.Now.Ticks + (store.plates[index].restart_count * TimeSpan.TicksPerSecond) >= cooked)
		{
			// Reset on completion so the credit does not carry over to the plate's next pour.
			store.plates[index].restart_count = 0;
			Complete(drink);
		}
	}

	public static void Pouring(StoreDrink drink, int timer)
	{
		drink.SetFillupTime(timer);

		drink.SetState(StoreDrink.eState.POURING);
	}

	public static void Complete(StoreDrink drink)
	{
		drink.SetState(StoreDrink.eState.COMPLETE);
	}

	//破棄
	public static void Clean(StoreDrink drink)
	{
		drink.SetState(StoreDrink.eState.NONE);
	}
}
