/*
 * Plays game audio through a growing pool of AudioSource components on one persistent object,
 * reached through static members that find the instance lazily. Each Sound entry maps a SoundClip
 * type to a clip and flags it as effect or music. PlaySound resolves a clip only if its category
 * is enabled, then reuses an idle source or adds one. The settings properties push volumes to
 * every pooled source through CheckSoundsEnabled, and PlaySound does nothing until Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class SoundManager : MonoBehaviour {
    protected static SoundManager _instance;
    protected bool _initialized;
    protected bool _playMusic;
    protected bool _playEffects;
    protected bool _muteAll;

    public Sound[] sounds;
	public List<AudioSource> sources = new List<AudioSource>();
	
	/// <summary>
	/// Cached on first use by searching the scene; Awake fills this cache when it calls
	/// DontDestroyOnLoad through it.
	/// </summary>
	protected static SoundManager instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<SoundManager>();
			}
			return _instance;
		}
	}

	public static bool playMusic {
		get { return instance._playMusic; }
		set {
			// Returning early on an unchanged value keeps the map music from being restarted.
			if (_instance._playMusic == value) return;
			instance._playMusic = value;
			instance.CheckSoundsEnabled();
			instance.ToggleMapMusic();
		}
	}

	public static bool playEffects {
		get { return instance._playEffects; }
		set {
			if (_instance._playEffects == value) return;
			instance._playEffects = value;
			instance.CheckSoundsEnabled();
		}
	}

	public static bool muteAll {
		get { return instance._muteAll; }
		set {
			instance._muteAll = value;
			instance.CheckSoundsEnabled();
		}
	}
	
	public static void PlaySound(SoundClip type, bool loop = false, bool fade = false, float volume = 1) {
		if (instance == null || !instance._initialized) return;
		// An idle source is reused; when every pooled source is busy a new one is added, so the
		// pool only grows.
		AudioSource source = instance.GetFreeSource();
		if (source != null) {
			source.loop = loop;
			// GetSound yields null when the clip's category is disabled, so the source gets its
			// loop flag but nothing plays.
			AudioClip clip = instance.GetSound(type);
			if (clip != null) {
				source.clip = clip;
				source.volume = volume;
				if (fade) {
					source.volume = 0;
					// The volume starts at 0 and tweens to the requested level over half a second.
					source.DOFade(volume, 0.5f);
				}
				source.Play();
			}
		}
	}

	public static void StopSound(SoundClip type, bool fade = false) {
		if (instance == null) return;
        // Looked up whether or not the clip's category may play, so a sound muted by the settings
        // still stops.
        Sound stopped = System.Array.Find(instance.sounds, s => s.type == type);
        AudioClip clip = stopped != null ? stopped.clip : null;
		if (clip != null) {
			AudioSource source = instance.GetSourcePlaying(clip);
			if (source != null) {
                if (fade) {
                    source.DOFade(0, 0.5f).OnComplete(delegate () {
                        // The volume is restored to 1 after the fade so the source can be reused
                        // at full level.
                        source.volume = 1;
                        source.Stop();
                    });
                } else {
                    source.volume = 0;
				    source.Stop();
                }
			}
		}
	}

	public static bool CanPlaySound(Sound s) {
		// Music needs playMusic and effects need playEffects; muteAll is applied only in
		// CheckSoundsEnabled.
		return (playMusic && !s.effect) || (playEffects && s.effect);
	}

	public static bool IsSoundPlaying(SoundClip s) {
		AudioSource source = instance.GetSourcePlaying(instance.GetSound(s));
		if (source != null && source.isPlaying) return true;
		return false;
	}
	
	protected AudioSource GetSourcePlaying(AudioClip clip) {
		foreach (AudioSource source in sources) {
			// Matches by clip only and returns the first source holding it, whether or not it is
			// still playing.
			if (source.clip == clip) return source;
		}
		return null;
	}
	
	protected AudioSource GetFreeSource() {
		AudioSource source = null;
		foreach (AudioSource s in sources) {
			if (!s.isPlaying) {
				source = s;
				break;
			}
		}
		
		if (source == null) {
			source = gameObject.AddComponent<AudioSource>();
			sources.Add(source);
		}
		
		return source;
	}
	
	protected AudioClip GetSound(SoundClip type) {
		foreach (Sound sound in sounds) {
			if (sound.type == type && CanPlaySound(sound)) {
				return sound.clip;
			}
		}
		return null;
	}

    void Awake() {
        if (_instance != null) {
            Destroy(gameObject);
        }
        _initialized = false;
        DontDestroyOnLoad(instance.gameObject);
        // Stored values above 0 mean on, and missing keys default to on; setting through the
        // properties also applies volumes and map music.
        if (PlayerPrefs.HasKey("musicSettings")) {
            playMusic = PlayerPrefs.GetInt("musicSettings") > 0;
        } else {
            playMusic = true;
        }

        if (PlayerPrefs.HasKey("effectSettings")) {
            playEffects = PlayerPrefs.GetInt("effectSettings") > 0;
        } else {
            playEffects = true;
        }
    }

    void Start() {
        _initialized = true;
    }

    protected void CheckSoundsEnabled() {
		foreach (AudioSource source in sources) {
			bool isEffect = IsClipEffect(source.clip);
			// For example, with muteAll off, playMusic on and playEffects off, a music source gets
			// 1 and an effect source gets 0; any volume passed to PlaySound is replaced.
			int volume = (!muteAll && ((isEffect && playEffects) || (!isEffect && playMusic))) ? 1 : 0;
			source.volume = volume;
		}
	}

    public void ToggleMapMusic() {
		if (playMusic) {
			// Map music restarts only when a layout manager exists with no current layout;
			// stopping first keeps a second copy from playing.
			if (GameplayManager.instance != null && GameplayManager.instance.layoutManger != null && GameplayManager.instance.layoutManger.currentLayout == null) {
				StopSound(SoundClip.MapMusic);
				PlaySound(SoundClip.MapMusic, true, true);
			}
		} else {
			StopSound(SoundClip.MapMusic, true);
		}
	}

	protected bool IsClipEffect(AudioClip clip) {
		foreach (Sound sound in sounds) {
			if (sound.clip == clip) return sound.effect;
		}
		// Clips missing from sounds, including the null clip of an unused source, count as
		// effects.
		return true;
	}
}

[System.Serializable]
public class Sound {
	public string name;
	public AudioClip clip;
	public SoundClip type;
    public bool effect;
}
