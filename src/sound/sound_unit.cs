/*
 * Wraps one AudioSource with a play mode (one-shot, loop, fixed-interval repeat or random-interval
 * repeat). Its volume follows Sound's BGM or SE level, and it can be muted while a field UI is
 * open. Init gets or adds the AudioSource once and subscribes to volume changes; if that
 * subscription reports false, it waits for NotificationInit before applying settings. The running
 * flag blocks every play request until then. Timer and Random modes, or the field flag, add a
 * nested Behaviour component that counts time, calls Play and watches the field UI.
 */
using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// 汎用サウンドユニット
//--------------------------------------------------------------------------------
public class SoundUnit : MonoBehaviour 
{
	//-------------------------------------------------
	// 定義
	//-------------------------------------------------
	public enum Mode : int
	{
		OneShot,	// 単発
		Loop,		// ループ
		Timer,		// タイマー
		Random,		// ランダム
	}

	//-------------------------------------------------
	// 変数
	//-------------------------------------------------
	// 外部パラメータ
	public Sound.Type	audio_type;
	public bool			auto_start;
	/// <summary>
	/// Only read when the AudioSource is first set up (for loop) and by Setting and Behaviour.
	/// </summary>
	public Mode			mode 		= Mode.Loop;
	public AudioClip	clip;
	/// <summary>
	/// When set, Play picks clip in the daytime and night_clip at other times, overriding whatever
	/// clip the source holds.
	/// </summary>
	public bool			night_mode;
	public AudioClip	night_clip;
	public bool			field;
	/// <summary>
	/// The fixed interval in Timer mode, and the lower bound of the interval in Random mode.
	/// </summary>
	public float		timer;
	public float		timer_max;

	// 内部パラメータ
	private bool running = false;
	private AudioSource audiosource;
	private Behaviour behaviour;

	//-------------------------------------------------
	// 初期化
	//-------------------------------------------------
	private void Start()
	{
		Init();
	}

	//-------------------------------------------------
	// 終了
	//-------------------------------------------------
	private void OnDestroy()
	{
		Sound.RemoveVolumeChangeEvent(VolumeChange);
	}

	//-------------------------------------------------
	// 初期化
	//-------------------------------------------------
	public SoundUnit Init()
	{
		// Setup happens only once. Calling an Init overload later updates the fields but does not
		// reapply loop or clip to the source.
		if(audiosource == null)
		{
			audiosource = GetComponent<AudioSource>();
			if(audiosource == null)
			{
				audiosource = gameObject.AddComponent<AudioSource>();
			}

			audiosource.playOnAwake = false;
			audiosource.loop = mode == Mode.Loop ? true : false;
			audiosource.clip = clip;

			// A true result means Sound can serve volumes now; otherwise setup is postponed until
			// NotificationInit.
			running = Sound.SetVolumeChangeEvent(VolumeChange);
			if(!running)
			{
				Sound.SetNotificationInitEvent(NotificationInit);
			}
			else
			{
				Setting();
			}
		}

		return this;
	}

	//-------------------------------------
	// 共通サウンド設定
	//-------------------------------------
	private void CommonAudioSetting(Sound.Type audio_type, bool auto_start, Mode mode, AudioClip clip = null)
	{
		this.audio_type = audio_type;
		this.auto_start = auto_start;
		this.mode = mode;
		this.clip = clip;
	}

	//-------------------------------------
	// 単発サウンド作成
	//-------------------------------------
	public SoundUnit Init(Sound.Type type)
	{
		// A one-shot unit gets no clip and no auto start, so it is meant to be played by type
		// through Play or PlaySe.
		CommonAudioSetting(type, false, Mode.OneShot);
		return Init();
	}

	//-------------------------------------
	// ループサウンド作成
	//-------------------------------------
	public SoundUnit Init(Sound.Type type, AudioClip clip)
	{
		CommonAudioSetting(type, true, Mode.Loop, clip);
		return Init();
	}

	//-------------------------------------
	// タイマーサウンド作成
	//-------------------------------------
	public SoundUnit Init(Sound.Type type, AudioClip clip, float timer)
	{
		CommonAudioSetting(type, true, Mode.Timer, clip);
		this.timer = timer;
		return Init();
	}

	//-------------------------------------
	// ランダムサウンド作成
	//-------------------------------------
	public SoundUnit Init(Sound.Type type, AudioClip clip, float min_timer, float max_timer)
	{
		CommonAudioSetting(type, true, Mode.Random, clip);
		this.timer = min_timer;
		this.timer_max = max_timer;
		return Init();
	}

	//----------------------------------
	// 音生成要求通知
	//----------------------------------
	private void NotificationInit()
	{
		running = true;
		Setting();
	}

	//----------------------------------
	// 音量変化通知
	//----------------------------------
	private void VolumeChange(float bgm_vol, float se_vol)
	{
		// BGM units follow the BGM volume; every other type follows the SE volume.
		audiosource.volume = (audio_type == Sound.Type.BGM) ? bgm_vol : se_vol;
	}

	//----------------------------------
	// 初期設定
	//----------------------------------
	private void Setting()
	{
		// 音量設定
		audiosource.volume = (audio_type == Sound.Type.BGM) ? Sound.GetBgmVolume() : Sound.GetSeVolume();

		// Timer and Random units are not started here; their first sound comes from Behaviour when
		// the first interval ends.
		if(auto_start)
		{
			if((mode == Mode.OneShot) ||
				(mode == Mode.Loop))
			{
				audiosource.Play();
			}
		}

		// タイマー作成
		if((mode == Mode.Timer) ||
			(mode == Mode.Random) ||
			field)
		{
			// Inside SoundUnit, Behaviour names the nested class below, not UnityEngine.Behaviour.
			behaviour = gameObject.AddComponent<Behaviour>().Init(this);
		}
	}

	//----------------------------------
	// タイプ指定再生
	//----------------------------------
	public void Play(Sound.SeType type, bool loop = false)
	{
		if(audiosource == null)
		{
			Init();
		}

		if(running)
		{
			Play(Sound.GetSe(type), loop);
		}
	}

	//----------------------------------
	// タイプ指定再生
	//----------------------------------
	public void Play(Sound.BgmType type, bool loop = false)
	{
		if(audiosource == null)
		{
			Init();
		}

		if(running)
		{
			Play(Sound.GetBgm(type), loop);
		}
	}

	//----------------------------------
	// タイプ指定再生
	//----------------------------------
	public void PlaySe(Sound.SeType type)
	{

		if(audiosource == null)
		{
			Init();
		}

		if(running)
		{
			audiosource.PlayOneShot(Sound.GetSe(type));
		}

	}

	//----------------------------------
	// クリップ設定付き再生
	//----------------------------------
	private void Play(AudioClip clip, bool loop)
	{
		audiosource.loop = loop;
		audiosource.clip = clip;
		// With night_mode set, Play() swaps in clip or night_clip, so the clip passed here is
		// replaced.
		Play();
	}

	//----------------------------------
	// 再生
	//----------------------------------
	public void Play()
	{
		if(audiosource == null)
		{
			Init();
		}

		if(running)
		{
			if(night_mode)
			{
				if(DateManager.instance.time_zone == DateManager.TimeZone.Daytime)
				{
					if(clip != null)
					{
						audiosource.clip = clip;
						audiosource.Play();
					}
				}
				else
				{
					if(night_clip != null)
					{
						audiosource.clip = night_clip;
						audiosource.Play();
					}
				}
			}
			else
			{
				// Plays whatever the source holds, which is the clip from setup or the last clip
				// passed to Play.
				if(audiosource.clip != null)
				{
					audiosource.Play();
				}
			}
		}
	}

	//----------------------------------
	// 停止
	//----------------------------------
	public void Stop()
	{
		if(audiosource == null)
		{
			Init();
		}

		// Works even while running is false.
		audiosource.Stop();
	}

	//----------------------------------
	// 再生中かどうか
	//----------------------------------
	public bool IsPlay()
	{
		if(audiosource == null)
		{
			Init();
		}

		return audiosource.isPlaying;
	}

	//----------------------------------
	// フィールドが開いた通知
	//----------------------------------
	public void NotifyFieldOpen()
	{
		audiosource.mute = true;
	}

	//----------------------------------
	// フィールドが閉じた通知
	//----------------------------------
	public void NotifyFieldClose()
	{
		audiosource.mute = false;
	}

	//--------------------------------------------------------------------------------
	// 内部ビヘイビア
	//--------------------------------------------------------------------------------
	public class Behaviour : MonoBehaviour
	{
		private SoundUnit owner;
		private bool running;
		private float timeout;
		private float counter;
		private bool field_open;

		//----------------------------------
		// 初期化
		//----------------------------------
		public Behaviour Init(SoundUnit _owner)
		{
			owner = _owner;
			running = true;
			// Starts from the current field state, so only later open and close changes send
			// notifications.
			field_open = UI.GetField() != null;
			SetTimer();
			return this;
		}

		//----------------------------------
		// タイマー設定
		//----------------------------------
		private void SetTimer()
		{
			counter = 0.0f;
			if(owner.mode == Mode.Timer)
			{
				timeout = owner.timer;
			}
			else if(owner.mode == Mode.Random)
			{
				// With the float overload both ends can come out. For example, timer 5 and
				// timer_max 10 give an interval anywhere from 5 to 10 seconds.
				timeout = Random.Range(owner.timer, owner.timer_max);
			}
		}

		//----------------------------------
		// 更新
		//----------------------------------
		private void Update()
		{
			// 通常アップデート
			if((owner.mode == Mode.Timer) ||
				owner.mode == Mode.Random)
			{
				counter += Time.deltaTime;
				// The counter goes back to zero after each play, so the time left over from an
				// overshooting frame is dropped.
				if(counter >= timeout)
				{
					owner.Play();
					SetTimer();
				}
			}

			// フィールドを開いているなら音を消す
			if(owner.field)
			{
				// Acts only on a change of state, so mute is switched once per open and once per
				// close, not every frame.
				if(UI.GetField() != null && !field_open)
				{
					field_open = true;
					owner.NotifyFieldOpen();
				}
				else if(UI.GetField() == null && field_open)
				{
					field_open = false;
					owner.NotifyFieldClose();
				}
			}
		}
	}
}
