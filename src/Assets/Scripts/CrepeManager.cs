/*
 * Advances the griddle crepes' timed states. Baking sets a timer and BAKING. Monitoring checks
 * each plate of a store, and once a crepe's limit is reached it turns BAKING into BAKED (re-timed
 * with BURNT_TIME) or BAKED into BURNT. Limits are DateTime tick counts kept on the crepe.
 * UpdataBakingTime pushes them forward by the length of a pause. The state is static and shared,
 * and Init must set data before UpdataBakingTime does anything.
 */
using UnityEngine;
using System;

public class CrepeManager
{
	// 焼けてから焦げるまでの秒数
	private const int BURNT_TIME = 30;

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

		for(int i = 0; i < store.plates.Length; ++i)
		{
			_monitoring(store.plates[i].cook_crepe, i);
		}
	}

	private static void _monitoring(Data.StoreData.Crepe crepe, int index)
	{
		if(crepe.state == Data.StoreData.Crepe.eState.BAKING || crepe.state == Data.StoreData.Crepe.eState.BAKED)
		{
			OnBaking(crepe, index);
		}
	}

	// 焼き上がり、焦げる時間を見る (再開時の経過処理は1回を1秒とする)
	private static void OnBaking(Data.StoreData.Crepe crepe, int index)
	{
		// Each call made while Manager reports a restart adds one to the plate's count, and each
		// count stands for one extra second of elapsed time.
		if(Manager.IsRestart())++store.plates[index].restart_count;

		long limit = crepe.GetLimit();
		int restart_count = store.plates[index].restart_count;

		// The count shifts "now" forward. For example, with a limit 5 s away and restart_count 5,
		// the crepe is due at once. The count is cleared on every state change.
		if(DateTime.Now.Ticks + (restart_count * TimeSpan.TicksPerSecond) >= limit)
		{
			store.plates[index].restart_count = 0;
			if(crepe.state == Data.StoreData.Crepe.eState.BAKING)
			{
				Baked(crepe);
			}
			else
			{
				Burnt(crepe);
			}
		}
	}

	public static void Baking(Data.StoreData.Crepe crepe, int timer)
	{
		crepe.SetBakingTime(timer);

		crepe.SetState(Data.StoreData.Crepe.eState.BAKING);
	}

	// 焼き上がり: ここから焦げるまでの時間を計る
	private static void Baked(Data.StoreData.Crepe crepe)
	{
		// Re-times the crepe so it turns BURNT BURNT_TIME (30) after it became BAKED.
		crepe.SetBakingTime(BURNT_TIME);

		crepe.SetState(Data.StoreData.Crepe.eState.BAKED);
	}

	private static void Burnt(Data.StoreData.Crepe crepe)
	{
		crepe.SetState(Data.StoreData.Crepe.eState.BURNT);
	}

	//破棄
	public static void Clean(Data.StoreData.Crepe crepe)
	{
		crepe.SetState(Data.StoreData.Crepe.eState.NONE);
	}

	// 一時停止していた間は焼き時間を進めない
	public static void UpdataBakingTime(int pause_time)
	{
		// 店のシーンで Init される前は何もしない
		if(data == null)
		{
			return;
		}
		// Walks every area's store, not only the one passed to Monitoring.
		foreach(Data.StoreData s in data.store_data)
		{
			foreach(Data.StoreData.Plate plate in s.plates)
			{
				Data.StoreData.Crepe crepe = plate.cook_crepe;
				if(crepe.state == Data.StoreData.Crepe.eState.BAKING || crepe.state == Data.StoreData.Crepe.eState.BAKED)
				{
					// Only crepes that are still timing move forward. For example, a 10 s pause
					// adds 10 × 10,000,000 = 100,000,000 ticks, and the int multiplied by a long
					// gives a long result.
					crepe.limit += pause_time * TimeSpan.TicksPerSecond;
				}
			}
		}
	}
}
