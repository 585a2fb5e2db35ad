/*
 * Plays looping music and one-shot effects, and keeps their on/off settings in PlayerPrefs under
 * music and sound as 1 or 0. Init should run before playback. On a first launch it writes both
 * settings as on; otherwise it loads the music flag into a static field and mutes the FairyGUI
 * stage when sound is off. All music shares one long-lived GameObject that is reused across
 * tracks, while each effect gets its own object, destroyed once its clip ends.
 */
using UnityEngine;
using FairyGUI;
using DG.Tweening;


public class SoundManager
{

    private static bool _musicEnable;

    /// <summary>
    /// Holds the single music source, created lazily by the first looping PlaySound.
    /// </summary>
    private static GameObject _loopSource;

    public static void Init()
    {
        if (!PlayerPrefs.HasKey("music"))
        {
            PlayerPrefs.SetInt("music", 1);
            PlayerPrefs.SetInt("sound", 1);
            _musicEnable = true;
        }
        else
        {
            _musicEnable = PlayerPrefs.GetInt("music") == 1;
            if (PlayerPrefs.GetInt("sound") != 1)
            {
                Stage.inst.DisableSound();
            }
        }
    }

    public static bool MusicEnable
    {
        get
        {
            return _musicEnable;
        }
        set
        {
            _musicEnable = value;
            if (value)
            {
                // Turning music back on only stores the flag; nothing plays again until PlaySound
                // is called.
                PlayerPrefs.SetInt("music", 1);
            }
            else
            {
                PlayerPrefs.SetInt("music", 0);

                // The music object is tagged Sound, so it is destroyed here. Unity's
                // destroyed-object check then makes _loopSource test false, and the next looping
                // PlaySound builds a new one.
                GameObject[] list = GameObject.FindGameObjectsWithTag("Sound");


                foreach (var item in list)
                {
                    GameObject.Destroy(item);
                }
            }
        }
    }


    public static bool SoundEnable
    {
        get
        {
            // Read from PlayerPrefs on every access rather than cached. On a first launch before
            // Init, the missing key reads as 0, meaning off.
            return PlayerPrefs.GetInt("sound") == 1;
        }
        set
        {
            if (value)
            {
                PlayerPrefs.SetInt("sound", 1);
                Stage.inst.EnableSound();
            }
            else
            {
                PlayerPrefs.SetInt("sound", 0);
                Stage.inst.DisableSound();
            }
        }
    }




    public static void PlaySound(AudioClip clip, bool loop = true, float volume = 1)
    {
        if (clip == null)
        {
            return;
        }

        // Because loop defaults to true, a call without it counts as music and is gated by the
        // music flag; one-shots are gated by the sound flag.
        if (loop && MusicEnable == false)
        {
            return;
        }
        if (!loop && SoundEnable == false)
        {
            return;
        }

        if (loop)
        {
            if (!_loopSource)
            {
                _loopSource = new GameObject("sound");
                _loopSource.tag = "Sound";
                var audioSource = _loopSource.AddComponent<AudioSource>();

                Play(clip, loop, volume, audioSource);
            }
            else
            {
                var audioSource = _loopSource.GetComponent<AudioSource>();
                // A fade from StopBackGroundMusic still running would silence and drop the new clip.
                audioSource.DOKill();
                Play(clip, loop, volume, audioSource);
            }
        }
        else
        {
            GameObject gameObject = new GameObject("sound");
            gameObject.tag = "sound";
            var audioSource = gameObject.AddComponent<AudioSource>();
            Play(clip, loop, volume, audioSource);
            // Destruction is delayed by clip.length seconds so the object outlives one full pass
            // of the clip.
            GameObject.Destroy(gameObject, clip.length);
        }
    }

    private static void Play(AudioClip clip, bool loop, float volume, AudioSource audioSource)
    {
        audioSource.clip = clip;
        audioSource.loop = loop;
        audioSource.volume = volume;
        audioSource.Play();
    }



    public static void PlayBackGroundMusic(string path)
    {
        // A path with no matching clip loads null, which PlaySound ignores.
        var clip = Resources.Load<AudioClip>(path);
        PlaySound(clip);
    }

    internal static void StopBackGroundMusic()
    {
        if (_loopSource)
        {
            var audioSource = _loopSource.GetComponent<AudioSource>();

            // Fades to silence over 0.2 s and then drops the clip. The object stays, and the next
            // looping PlaySound ends a fade still running and resets the volume.
            audioSource.DOFade(0f, 0.2f).OnComplete(() =>
            {
                audioSource.clip = null;
            });
        }
    }
}
