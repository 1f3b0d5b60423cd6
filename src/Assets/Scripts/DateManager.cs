using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton created by the static Init. Each Update, while Manager.IsRunning() holds, maps the
/// wall-clock minute to a time zone and fires that zone's callbacks when the zone changes.
/// </summary>
public class DateManager : MonoBehaviour
{
	private static readonly Color DaytimeColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private static readonly Color NightColor = new Color(0.343f, 0.349f, 0.403f, 1.0f);
	private static readonly Color ColorOffset = new Color(0.05f, 0.05f, 0.05f);
	
	public static DateManager instance;

	private Manager m;

	public enum TimeZone
	{
		None = -1,
		Morning,
		Daytime,
		Evening,
		Night,
		Max
	}
	public TimeZone time_zone = TimeZone.None;

	private Coroutine lighting_routine;

	/// <summary>
	/// One list per zone from Morning to Night, indexed by (int)TimeZone. Passing None or Max to
	/// Add or Remove indexes outside this array.
	/// </summary>
	public List<UnityAction>[] callbacks = new List<UnityAction>[]{ new List<UnityAction>(), new List<UnityAction>(), new List<UnityAction>(), new List<UnityAction>() };

	public static void Init(Manager m)
	{
		GameObject go = (GameObject)Resources.Load("Prefab/Data/DateManager");
		instance = Instantiate(go, ((Component)m).transform, false).GetComponent<DateManager>();
		instance.name = go.name;
		instance.m = m;
		
		// Must run after instance is set, because Add registers through the static instance.
		instance.Init();
	}

	private void Init()
	{
		Add(TimeZone.Morning, new UnityAction(instance.SetMorning));
		Add(TimeZone.Daytime, new UnityAction(instance.SetDaytime));
		Add(TimeZone.Evening, new UnityAction(instance.SetEvening));
		Add(TimeZone.Night, new UnityAction(instance.SetNight));
	}

	private void Update()
	{
		if( Manager.IsRunning() )
		{
			TimeZone time_zone = NowTimeZone();
			SetTimeZone(time_zone, thresholds[(int)time_zone]);
		}
	}

	private TimeZone NowTimeZone()
	{
		// Until running_time reaches 5 * 60 and the Lifework mission 2 is achieved, the zone is
		// always Daytime.
		if(m.data.running_time >= 5 * 60 && Tutorial.IsAchieved(Data.MissionData.CategoryType.Lifework, 2))
		{
			// The cycle repeats every half hour. For example, 12:47:05 gives 17, which matches no
			// earlier row, so it is Night. 12:00:01 is Morning and 12:00:05 is Daytime, because
			// rows are tried in order.
			int minute = Minute() % 30;
			int seconds = Seconds();
			for( int i = 0; i < (int)TimeZone.Max; ++i )
			{
				TimeThreshold t = thresholds[i];
				if(minute >= t.minute.min && minute <= t.minute.max)
				{
					// A seconds.min of -1 accepts any second within the minute range.
					if(t.seconds.min == -1 || (seconds >= t.seconds.min && seconds <= t.seconds.max))
						return (TimeZone)i;
				}
			}
		}

		return TimeZone.Daytime;
	}

	private int Minute()
	{
		return DateTime.Now.Minute;
	}
	private int Seconds()
	{
		return DateTime.Now.Second;
	}

	private struct MinMax
	{
		public int min;
		public int max;
	}
	private class TimeThreshold
	{
		public MinMax minute = new MinMax();
		public MinMax seconds = new MinMax();
		public TimeThreshold(int minute_min, int minute_max, int seconds_min, int seconds_max)
		{
			minute.min = minute_min;
			minute.max = minute_max;
			seconds.min = seconds_min;
			seconds.max = seconds_max;
		}
	}

	private static readonly TimeThreshold[] thresholds = new TimeThreshold[]{
		new TimeThreshold( 0,  0, 0,  1),
		new TimeThreshold(0, 15, -1, -1),
		new TimeThreshold(16, 16, 0,  1),
		new TimeThreshold(16, 30, -1, -1)
	};

	private void SetTimeZone(TimeZone _time_zone, TimeThreshold threshold)
	{
		// Callbacks fire only on a change, so the first running Update fires them because
		// time_zone starts at None. They run before time_zone is updated, so GetTimeZone inside a
		// callback still returns the old zone.
		if(time_zone != _time_zone)foreach(UnityAction callback in callbacks[(int)_time_zone])
			callback();

		time_zone = _time_zone;
	}

	public static void Add(TimeZone time_zone, UnityAction action)
	{
		if(instance != null)instance.callbacks[(int)time_zone].Add(action);
	}

	public static void Remove(TimeZone time_zone, UnityAction action)
	{
		if(instance != null)instance.callbacks[(int)time_zone].Remove(action);
	}

	private IEnumerator DaytimeRoutine()
	{
		// Steps 0.05 per channel every 0.1 s, snapping once red passes the target. From night,
		// 0.343 + 14 * 0.05 = 1.043 snaps to white.
		while(RenderSettings.ambientLight != DaytimeColor)
		{
			yield return new WaitForSeconds(0.1f);
			SetAmbientLight(RenderSettings.ambientLight + ColorOffset);
			if(RenderSettings.ambientLight.r > DaytimeColor.r)SetAmbientLight(DaytimeColor);
		}
	}

	private IEnumerator NightRoutine()
	{
		while(RenderSettings.ambientLight != NightColor)
		{
			yield return new WaitForSeconds(0.1f);
			SetAmbientLight(RenderSettings.ambientLight - ColorOffset);
			if(RenderSettings.ambientLight.r < NightColor.r)SetAmbientLight(NightColor);
		}
	}

	private void SetMorning()
	{
		lighting_routine = Utils.RunCoroutine(this, DaytimeRoutine(), lighting_routine);
	}

	private void SetDaytime()
	{
		lighting_routine = Utils.RunCoroutine(this, DaytimeRoutine(), lighting_routine);
	}

	private void SetEvening()
	{
		lighting_routine = Utils.RunCoroutine(this, NightRoutine(), lighting_routine);
	}

	private void SetNight()
	{
		// Night cancels any running fade and sets the night colour at once, with no fade.
		lighting_routine = Utils.StopCoroutine(this, lighting_routine);
		SetAmbientLight(NightColor);
	}

	public static void SetAmbientLight(Color color)
	{
		RenderSettings.ambientLight = color;
	}

	private bool ChkAmbientLight(Color color)
	{
		return RenderSettings.ambientLight == color;
	}

	public static TimeZone GetTimeZone()
	{
		return instance == null ? TimeZone.None : instance.time_zone;
	}
}
