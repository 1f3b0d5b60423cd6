using UnityEngine;
using System;

using Drink = Data.StoreData.Drink;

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

	private static void _monitoring(Drink drink, int index)
	{
		if(drink.state == Drink.eState.POURING)
		{
			OnPouring(drink, index);
		}
	}

	private static void OnPouring(Drink drink, int index)
	{
		if(Manager.IsRestart())++store.plates[index].restart_count;
		
		long cooked = drink.GetLimit();

		if(DateTime.Now.Ticks + (store.plates[index].restart_count * TimeSpan.TicksPerSecond) >= cooked)
		{
			store.plates[index].restart_count = 0;
			Complete(drink);
		}
	}

	public static void Pouring(Drink drink, int timer)
	{
		drink.SetFillupTime(timer);

		drink.SetState(Drink.eState.POURING);
	}

	public static void Complete(Drink drink)
	{
		drink.SetState(Drink.eState.COMPLETE);
	}

	//破棄
	public static void Clean(Drink drink)
	{
		drink.SetState(Drink.eState.NONE);
	}
}
