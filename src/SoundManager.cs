/*
 * Plays, tracks, fades and stops audio, with each sound on its own GameObject kept across scene
 * loads. playSound and playLocalSound create and register that object in _instances.
 * onSoundAudioDataLoaded then attaches an AudioSource set to the music or sound volume, and either
 * loops it or plays it once. A one-shot also gets a timer object from Utils.callFunctionAfterTime,
 * whose callback later calls killSound and the caller's callback. Fades advance only when the
 * owner calls update with the frame delta.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class SoundManager
{
    public enum SoundType
    {
        Sound,
        Music
    }

    public enum PlayType
    {
        OneShot,
        Loop
    }

    public enum FadeType
    {
        In,
        Out
    }

    /// <summary>
    /// Receives the sound's GameObject when a one-shot ends or a fade finishes.
    /// </summary>
    public delegate void onSoundDone (GameObject soundObj);

    /// <summary>
    /// New sources take these volumes by type; after changing them, liveUpdateSoundVolumes applies
    /// them to sources already playing.
    /// </summary>
    public float musicVolume = 1.0f;
    public float soundVolume = 1.0f;
    /// <summary>
    /// All four collections are created on first use. _faders holds active fades, and _deadFaders
    /// holds indices finished in one update pass. _oneshotCallbacks maps a one-shot sound to its
    /// timer object, and _instances maps each registered sound to its type.
    /// </summary>
    private List<SoundFader> _faders;
    private List<int> _deadFaders;
    private Dictionary<GameObject, GameObject> _oneshotCallbacks;
    private Dictionary<GameObject, SoundInstance> _instances;

    public SoundManager ()
    {
    }

    /// <summary>
    /// Returns the sound object at once, possibly before the clip has loaded. The path is
    /// lowercased before it is passed to the asset manager.
    /// </summary>
    public GameObject playSound(string soundPath, PlayType playType, SoundType soundType, string instanceName = "sound", onSoundDone doneCallback = null)
    {
        GameObject soundObj = new GameObject(instanceName);
        GameObject.DontDestroyOnLoad(soundObj);
        // Loading may finish later, so the AudioSource is added only in the callback; until then
        // the object is registered but has no source, which killSound and liveUpdateSoundVolumes
        // skip.
        Game.instance.assetManager.loadAudio(soundPath.ToLower(), (AudioClip data) => {
            onSoundAudioDataLoaded(soundObj, playType, soundType, data, doneCallback);
        });

        if (_instances == null)
        {
            _instances = new Dictionary<GameObject, SoundInstance>();
        }

        SoundInstance soundInstance = new SoundInstance();
        soundInstance.instance = soundObj;
        soundInstance.soundType = soundType;
        _instances.Add(soundObj, soundInstance);

        return soundObj;
    }

    /// <summary>
    /// Registers the sound the same way as playSound, but the clip comes synchronously from
    /// Resources, so the AudioSource exists when this returns.
    /// </summary>
    public GameObject playLocalSound(string soundName, PlayType playType, SoundType soundType, string instanceName = "sound", onSoundDone doneCallback = null)
    {
        GameObject soundObj = new GameObject(instanceName);
        GameObject.DontDestroyOnLoad(soundObj);

        if (_instances == null)
        {
            _instances = new Dictionary<GameObject, SoundInstance>();
        }

        SoundInstance soundInstance = new SoundInstance();
        soundInstance.instance = soundObj;
        soundInstance.soundType = soundType;
        _instances.Add(soundObj, soundInstance);

        // Resources.Load yields null when nothing matches the name, leaving the source without a
        // clip; a one-shot then ends at once.
        AudioClip data = Resources.Load(soundName) as AudioClip;
        onSoundAudioDataLoaded(soundObj, playType, soundType, data, doneCallback);

        return soundObj;
    }

    /// <summary>
    /// Music sources take musicVolume and all others take soundVolume. A loop plays until killSound
    /// destroys its object.
    /// </summary>
    private void onSoundAudioDataLoaded(GameObject sound, PlayType playType, SoundType soundType, AudioClip data, onSoundDone doneCallback)
    {
        AudioSource source = sound.AddComponent(typeof(AudioSource)) as AudioSource;
        source.volume = (soundType == SoundType.Music) ? musicVolume : soundVolume;
        source.clip = data;

        switch (playType)
        {
            case PlayType.Loop:
                source.Play();
                source.loop = true;
                break;

            case PlayType.OneShot:
                source.PlayOneShot(source.clip);

                if (_oneshotCallbacks == null)
                {
                    _oneshotCallbacks = new Dictionary<GameObject, GameObject>();
                }

                // The map entry is removed before killSound runs, so killSound does not reach into
                // the timer object running this callback. The object passed to doneCallback has
                // already been handed to GameObject.Destroy.
                Utils.AnonFunction afterPlaySoundCallback = (self) => {
                    if (_oneshotCallbacks.ContainsKey(sound))
                    {
                        _oneshotCallbacks.Remove(sound);
                    }

                    killSound(sound);

                    if (doneCallback != null)
                    {
                        doneCallback(sound);
                    }
                };

                // The timer waits for the clip length in seconds, for example 2.5 for a 2.5 s
                // clip, or 0 when there is no clip.
                _oneshotCallbacks.Add(sound, Utils.callFunctionAfterTime((data != null) ? data.length : 0, afterPlaySoundCallback));
                break;
        }
    }

    /// <summary>
    /// For a pending one-shot, this nulls the timer's onDestroyCallback before dropping the entry,
    /// but leaves the timer object itself in place, unlike destroyOneShotCallback.
    /// </summary>
    public void killSound(GameObject soundObj)
    {
        if (_instances != null && _instances.ContainsKey(soundObj))
        {
            if (_oneshotCallbacks != null && _oneshotCallbacks.ContainsKey(soundObj))
            {
                DestroyInvoker destroyInvoker = _oneshotCallbacks[soundObj].GetComponent<DestroyInvoker>();
                destroyInvoker.onDestroyCallback = null;
                _oneshotCallbacks.Remove(soundObj);
            }

            AudioSource source = soundObj.GetComponent<AudioSource>();
            // Only sounds registered in _instances are stopped and destroyed; other objects are
            // ignored. A sound still loading has no source to stop.
            if (source != null)
            {
                source.Stop();
            }

            _instances.Remove(soundObj);
            GameObject.Destroy(soundObj);
        }
    }

    /// <summary>
    /// Returns the timer object for a pending one-shot, or null when the sound is not a one-shot or
    /// its timer has already fired.
    /// </summary>
    public GameObject getOneShotCallback(GameObject sound)
    {
        if (_oneshotCallbacks != null && _oneshotCallbacks.ContainsKey(sound))
        {
            return _oneshotCallbacks[sound];
        }
        return null;
    }

    /// <summary>
    /// Cancels a pending one-shot's timer and destroys it immediately. The sound is not stopped and
    /// stays in _instances.
    /// </summary>
    public void destroyOneShotCallback(GameObject sound)
    {
        if (_oneshotCallbacks != null && _oneshotCallbacks.ContainsKey(sound))
        {
            DestroyInvoker destroyInvoker = _oneshotCallbacks[sound].GetComponent<DestroyInvoker>();
            destroyInvoker.onDestroyCallback = null;
            _oneshotCallbacks.Remove(sound);
            GameObject.DestroyImmediate(destroyInvoker.gameObject);
        }
    }

    /// <summary>
    /// Each loaded source takes the volume for the type stored when it was registered.
    /// </summary>
    public void liveUpdateSoundVolumes()
    {
        if (_instances != null)
        {
            foreach (KeyValuePair<GameObject, SoundInstance> item in _instances)
            {
                AudioSource source = item.Key.GetComponent<AudioSource>();
                // A sound still loading has no source yet; it takes the volume when it is added.
                if (source != null)
                {
                    source.volume = (item.Value.soundType == SoundType.Music) ? musicVolume : soundVolume;
                }
            }
        }
    }

    /// <summary>
    /// A fade-out runs from the configured volume for the type down to 0, and a fade-in runs from 0
    /// up to it, whatever the source's current volume. The source is read now, so the sound needs
    /// its AudioSource already.
    /// </summary>
    public void fadeSound(GameObject soundObj, SoundType soundType, FadeType fadeType, float fadeTime, onSoundDone doneCallback)
    {
        if (_faders == null)
        {
            _faders = new List<SoundFader>();
        }

        SoundFader fader = new SoundFader();
        fader.source = soundObj.GetComponent<AudioSource>();
        fader.doneCallback = doneCallback;
        fader.fadeTick = 0;
        fader.fadeTime = fadeTime;
        fader.fadeSource = (fadeType == FadeType.Out) ? ((soundType == SoundType.Sound) ? soundVolume : musicVolume) : 0;
        fader.fadeDest = (fadeType == FadeType.Out) ? 0 : ((soundType == SoundType.Sound) ? soundVolume : musicVolume);

        _faders.Add(fader);
    }

    public void update(float delta)
    {
        if (_faders != null)
        {
            if (_deadFaders != null)
            {
                _deadFaders.Clear();
            }

            for (int i = 0; i < _faders.Count; i++)
            {
                SoundFader fader = _faders[i];

                fader.fadeTick += delta;

                // Progress is clamped to 1. For example, fading out from 0.8 over 2 s with delta
                // 0.5 gives s 0.25 and volume 0.6 after the first tick, and s 1 and volume 0 after
                // the fourth.
                float s = fader.fadeTick / fader.fadeTime;
                if (s > 1.0f)
                {
                    s = 1;
                }

                fader.source.volume = fader.fadeSource + (fader.fadeDest - fader.fadeSource) * s;

                // The done callback runs inside the loop, so a finished fader is only marked here
                // and removed after the pass.
                if (s == 1)
                {
                    if (fader.doneCallback != null)
                    {
                        fader.doneCallback(fader.source.gameObject);
                    }

                    if (_deadFaders == null)
                    {
                        _deadFaders = new List<int>();
                    }

                    _deadFaders.Add(i);
                }
            }

            if (_deadFaders != null)
            {
                // Indices were added in ascending order, so removing from the last one back keeps
                // the earlier indices valid.
                for (int i = _deadFaders.Count - 1; i >= 0; i--)
                {
                    _faders.RemoveAt(_deadFaders[i]);
                }
            }
        }
    }

    /// <summary>
    /// fadeTick is the seconds elapsed and fadeTime the total duration, while the volume moves from
    /// fadeSource to fadeDest.
    /// </summary>
    private class SoundFader
    {
        public AudioSource source;
        public onSoundDone doneCallback;
        public float fadeTick;
        public float fadeTime;
        public float fadeDest;
        public float fadeSource;
    }

    /// <summary>
    /// Records which volume setting applies to a registered sound.
    /// </summary>
    private class SoundInstance
    {
        public SoundType soundType;
        public GameObject instance;
    }
}
