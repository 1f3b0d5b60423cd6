/*
 * Plays the game's music and sound effects from one object kept across scene loads. Init creates
 * it on the first call, with a one-shot and a looping AudioSource for each of BGM and SE, and on
 * every call takes the Data holding the saved volumes. Clips are loaded from Resources by enum
 * name and cached. BGM volume is the saved value times a rate that is lowered while a field window
 * is open. Volume changes are passed to registered listeners, and callers can queue actions to run
 * on the next Init.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

//--------------------------------------------------------------------------------
// BGM and SE of the game: one object that lives across scenes
//--------------------------------------------------------------------------------
public class Sound : MonoBehaviour
{
	public enum Type : int
	{
		BGM,
		SE,

		Max
	}

	public enum BgmType
	{
		Field_0,
		Field_9,
		Loading,
		puzzle_play,
		Dig,
	}

	public enum SeType
	{
		// UI
		Click,
		Cancel,
		Confirm,
		Confirm2,
		Beep,
		Check,
		PopUp,
		FieldOpen,
		FieldClose,
		Plus,
		Gift,
		Unlock,
		OpenKey,
		Coin_Arrival,
		Mission_Pickup,
		Mission_Complete,
		Mission_Cleared,
		// characters
		Character_Touch,
		Voice_Touch01,
		Dog,
		Cat,
		Snore,
		Eat,
		FootStep,
		Carry,
		Whistle_1,
		Whistle_2,
		// wagon and work
		Crepe,
		CatchFood,
		Trash,
		Storage,
		Harvest,
		Digging,
		Impact,
		Shake,
		Swing,
		SwingUp,
		Smoke,
		Chime,
		SignBoard,
		Engine,
		Brake,
		Bike,
		// house
		Door,
		AutoDoor,
		ChangeFloor,
		Bath,
		Shower,
	}

	const string BgmPath = "Sound/Bgm/";
	const string SePath = "Sound/Se/";

	// BGM volume rate while a field window is open
	const float SmallRate = 0.5f;

	static Sound instance = null;

	/// <summary>
	/// Static, so listeners stay registered across scenes until RemoveVolumeChangeEvent.
	/// </summary>
	static List<UnityAction<float, float>> volume_change_events = new List<UnityAction<float, float>>();
	/// <summary>
	/// Emptied on each Init after running, so each action runs once.
	/// </summary>
	static List<UnityAction> init_events = new List<UnityAction>();

	Data data;
	AudioSource[] sources = new AudioSource[(int)Type.Max];	// BGM / one-shot SE
	AudioSource[] loops = new AudioSource[(int)Type.Max];		// looped sound per type
	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	float bgm_rate = 1f;

	//-------------------------------------------------
	// 初期化
	//-------------------------------------------------
	public static Sound Init(Data data)
	{
		if(instance == null)
		{
			GameObject obj = new GameObject("Sound");
			DontDestroyOnLoad(obj);
			instance = obj.AddComponent<Sound>();
			for(int i = 0; i < (int)Type.Max; i++)
			{
				// Only the BGM source loops by default; the SE source plays one-shots.
				instance.sources[i] = instance.CreateSource(i == (int)Type.BGM);
				instance.loops[i] = instance.CreateSource(true);
			}
		}
		// Later calls only swap in the new Data and reapply its volumes.
		instance.data = data;
		instance.ApplyVolume();

		// The list is copied and cleared before running, so an action that queues another one here
		// waits for the next Init instead of running now.
		List<UnityAction> events = new List<UnityAction>(init_events);
		init_events.Clear();
		foreach(UnityAction e in events)
		{
			e();
		}
		return instance;
	}

	AudioSource CreateSource(bool loop)
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.loop = loop;
		return source;
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	AudioClip Load(string path)
	{
		AudioClip clip;
		if(!clips.TryGetValue(path, out clip))
		{
			clip = Resources.Load<AudioClip>(path);
			// Missing clips are cached as null, so Resources is asked only once per path.
			clips[path] = clip;
		}
		return clip;
	}

	//-------------------------------------------------
	// BGM
	//-------------------------------------------------
	public static AudioClip GetBgm(BgmType type)
	{
		return instance.Load(BgmPath + type);
	}

	public static void PlayBgm(BgmType type, bool loop = false)
	{
		instance.Play(GetBgm(type), loop);
	}

	// エリアのBGM
	public static void PlayBgm(Data.AreaData.eArea area, bool loop = false)
	{
		instance.Play(instance.Load(BgmPath + "Area/" + area), loop);
	}

	// 別荘のBGM
	public static void PlayBgm(Data.eVillaType villa, bool loop = false)
	{
		instance.Play(instance.Load(BgmPath + "Villa/" + villa), loop);
	}

	// フィールド画面のBGM
	public static void PlayBgm(Field.Type field, bool loop = false)
	{
		instance.Play(instance.Load(BgmPath + "Field/" + field), loop);
	}

	// 同じ曲が鳴っていれば続ける
	void Play(AudioClip clip, bool loop)
	{
		AudioSource bgm = sources[(int)Type.BGM];
		// A paused source is not playing, so asking for the same clip after PauseBgm starts it
		// over; while it plays, the loop flag is left as it was.
		if(bgm.clip == clip && bgm.isPlaying)
		{
			return;
		}
		bgm.loop = loop;
		bgm.Stop();
		bgm.clip = clip;
		bgm.Play();
	}

	// 頭から一回だけ鳴らす
	public static void PlayOneShotBgm(BgmType type)
	{
		AudioSource bgm = instance.sources[(int)Type.BGM];
		bgm.Stop();
		bgm.loop = false;
		bgm.clip = GetBgm(type);
		// Unlike Play, this restarts even when the same clip is playing.
		bgm.Play();
	}

	public static void StopBgm()
	{
		instance.sources[(int)Type.BGM].Stop();
	}

	public static void PauseBgm()
	{
		instance.sources[(int)Type.BGM].Pause();
	}

	public static void UnPauseBgm()
	{
		instance.sources[(int)Type.BGM].UnPause();
	}

	public static bool IsPlayBgm()
	{
		return instance.sources[(int)Type.BGM].isPlaying;
	}

	public static void SetBgmPitch(float pitch)
	{
		instance.sources[(int)Type.BGM].pitch = pitch;
	}

	public static void SetBgmNormal()
	{
		instance.bgm_rate = 1f;
		instance.ApplyVolume();
	}

	public static void SetBgmSmall()
	{
		instance.bgm_rate = SmallRate;
		instance.ApplyVolume();
	}

	//-------------------------------------------------
	// SE
	//-------------------------------------------------
	public static AudioClip GetSe(SeType type)
	{
		return instance.Load(SePath + type);
	}

	public static void PlaySe(SeType type)
	{
		// One-shots on the single SE source overlap rather than cut each other off.
		instance.sources[(int)Type.SE].PlayOneShot(GetSe(type));
	}

	// 間隔をあけて順に鳴らす
	public static void PlaySe(float interval, params SeType[] types)
	{
		// The coroutine runs on the Sound object, so it survives scene changes until ResetSetting
		// stops it.
		instance.StartCoroutine(instance.PlaySeSequence(interval, types));
	}

	IEnumerator PlaySeSequence(float interval, SeType[] types)
	{
		for(int i = 0; i < types.Length; i++)
		{
			// The first sound plays at once: interval 0.2 with three types plays them at 0, 0.2
			// and 0.4 seconds.
			if(i > 0)
			{
				yield return new WaitForSeconds(interval);
			}
			PlaySe(types[i]);
		}
	}

	public static void PlayLoopSe(SeType type)
	{
		AudioSource loop = instance.loops[(int)Type.SE];
		// There is one looping SE source, so a new loop replaces the one playing.
		loop.clip = GetSe(type);
		loop.Play();
	}

	public static void StopLoopSe(Type type)
	{
		instance.loops[(int)type].Stop();
	}

	//-------------------------------------------------
	// 音量 (Dataに保存される)
	//-------------------------------------------------
	public static float GetBgmVolume()
	{
		// Reads the Data given to the latest Init; all of these need Init to have run.
		return instance.data.bgm_volume;
	}

	public static float GetSeVolume()
	{
		return instance.data.se_volume;
	}

	public static void SetBgmVolume(float volume)
	{
		instance.data.bgm_volume = volume;
		instance.ChangeVolume();
	}

	public static void SetSeVolume(float volume)
	{
		instance.data.se_volume = volume;
		instance.ChangeVolume();
	}

	void ChangeVolume()
	{
		ApplyVolume();
		// Copied so a listener can remove itself while being called.
		List<UnityAction<float, float>> events = new List<UnityAction<float, float>>(volume_change_events);
		foreach(UnityAction<float, float> e in events)
		{
			e(data.bgm_volume, data.se_volume);
		}
	}

	void ApplyVolume()
	{
		// Only BGM is scaled by the rate: a saved 0.8 while a field window is open gives 0.4.
		float bgm = data.bgm_volume * bgm_rate;
		sources[(int)Type.BGM].volume = bgm;
		loops[(int)Type.BGM].volume = bgm;
		sources[(int)Type.SE].volume = data.se_volume;
		loops[(int)Type.SE].volume = data.se_volume;
	}

	// シーンを離れる前に再生の設定を戻す
	public static void ResetSetting()
	{
		// Stops pending PlaySe sequences; the BGM itself keeps playing, with its pitch and rate
		// back to normal.
		instance.StopAllCoroutines();
		for(int i = 0; i < (int)Type.Max; i++)
		{
			instance.loops[i].Stop();
		}
		instance.sources[(int)Type.BGM].pitch = 1f;
		instance.bgm_rate = 1f;
		instance.ApplyVolume();
	}

	//-------------------------------------------------
	// 音量変化の通知 (SoundUnit など)
	//-------------------------------------------------
	// 登録する。Sound が初期化済みなら true
	public static bool SetVolumeChangeEvent(UnityAction<float, float> action)
	{
		volume_change_events.Add(action);
		// The action stays registered either way; false means no Sound exists yet to read volumes
		// from.
		return instance != null;
	}

	public static void RemoveVolumeChangeEvent(UnityAction<float, float> action)
	{
		volume_change_events.Remove(action);
	}

	// 初期化されたら一度だけ呼ぶ
	public static void SetNotificationInitEvent(UnityAction action)
	{
		init_events.Add(action);
	}
}
