// The game's sound player: PlaySound plays a sound effect by id unless sound is off or muted; the sound and music switches are kept in PlayerPrefs.
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	public enum SoundID
	{
		BUTTON_CLICK,
		ERROR,
		COINS_BUY,
		COIN_DROP,
		RUBIES_SPENT,
		ITEM_ROTATE,
		FLOWERS_COLLECT,
		GARBAGE_DESTROY,
		HABITANT_ATTENTION,
		HABITANT_CLICK1,
		TECH_RESEARCH,
		FRIEND_HELP,
		GET_HELP,
		BUILDING_REPAIR,
		TASK_COMPLETE,
		NEW_LEVEL,
		LAND_BUY,
		ACTION_FINISH_NOW,
		JINGLE_BONUS,
		WHEEL_SHOT,
		DB_KEY_APPEAR,
		DB_OPEN_LOCK,
		DB_OBJECT_DISAPPEAR
	}

	const string soundKey = "SoundEffectsEnabled";
	const string musicKey = "MusicEnabled";

	// While muted (a window with its own sound is open) nothing plays, whatever the switches say.
	public static bool mute;

	static AudioManager current;
	static readonly Dictionary<SoundID, AudioClip> clips = new Dictionary<SoundID, AudioClip>();

	public AudioSource effectsSource;
	public AudioSource musicSource;
	public float musicVolume = 1f;

	bool paused;

	void Awake()
	{
		current = this;
		if (effectsSource == null)
			effectsSource = gameObject.AddComponent<AudioSource>();
		UpdateMusic();
	}

	void OnDestroy()
	{
		if (current == this)
			current = null;
	}

	public bool SoundEnabled
	{
		get { return PlayerPrefs.GetInt(soundKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(soundKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public bool MusicEnabled
	{
		get { return PlayerPrefs.GetInt(musicKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(musicKey, value ? 1 : 0);
			PlayerPrefs.Save();
			UpdateMusic();
		}
	}

	public void OnApplicationPause(bool pause)
	{
		paused = pause;
		UpdateMusic();
	}

	void Update()
	{
		UpdateMusic();
	}

	// Music plays at its volume only while it is on, not muted and the application is not paused.
	void UpdateMusic()
	{
		if (musicSource != null)
			musicSource.volume = MusicEnabled && !mute && !paused ? musicVolume : 0f;
	}

	public static void PlaySound(SoundID id)
	{
		PlaySound(id, 1f);
	}

	// Sound clips are loaded once from Resources "Sounds/<id>"; a missing clip plays nothing.
	public static void PlaySound(SoundID id, float volume)
	{
		if (mute || current == null || !current.SoundEnabled || current.paused || current.effectsSource == null)
			return;
		AudioClip clip;
		if (!clips.TryGetValue(id, out clip))
			clips[id] = clip = Resources.Load<AudioClip>("Sounds/" + id);
		if (clip != null)
			current.effectsSource.PlayOneShot(clip, volume);
	}
}
