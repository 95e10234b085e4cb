/*
 * Plays looping background music and pooled sound effects and voices from one object kept across
 * scene loads. Clips come from Resources when local asset bundles are used, and otherwise from
 * bundle files in the temporary cache. They are cached in the shared G singleton by bundle file
 * name, so a repeat request skips loading. The onChangeBGMVolume flag serializes BGM play, stop,
 * volume changes and fades: each coroutine waits while it is set, sets it, and clears it when
 * done. Volume and mute are reapplied to every source in Update after any change sets
 * shouldApplyVolume.
 */
using Models;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Utility;
using Utility.Server;
using Object = UnityEngine.Object;

public class SoundManager : MonoBehaviour
{
    protected static SoundManager instance;

    /// <summary>
    /// Found lazily by search and cached; returns null with a logged error when no SoundManager
    /// exists.
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            if (instance == null) {
                instance = (SoundManager) FindObjectOfType(typeof (SoundManager));
                if (instance == null) {
                    Logger.LogError("SoundManager Instance Error");
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Copied to all sources by volumeApply; the fade coroutines also drive BGM directly.
    /// </summary>
    public SoundVolume volume = new SoundVolume();

    private AudioSource BGMsource;
    /// <summary>
    /// Fixed pool of 48 sources; an effect requested while all 48 are playing is not played.
    /// </summary>
    private AudioSource[] SEsources = new AudioSource[48];
    private AudioSource[] voiceSource = new AudioSource[48];
    /// <summary>
    /// Name last requested through PlayBGM; it is set before the load finishes, even if the load
    /// fails. ChangeSceneBGM compares against it.
    /// </summary>
    private string currentBGM;
    /// <summary>
    /// Lock shared by the BGM coroutines; every exit of a coroutine that sets it must clear it, or
    /// all later BGM calls wait forever.
    /// </summary>
    private bool onChangeBGMVolume;
    /// <summary>
    /// Set after any play or volume change, so Update reapplies volume and mute on the next frame.
    /// </summary>
    private bool shouldApplyVolume;

    private void Awake()
    {
        // Only the first object tagged SoundManager is kept and persists across scene loads; later
        // copies are destroyed.
        GameObject[] objs = GameObject.FindGameObjectsWithTag("SoundManager");
        if (objs.Length > 1) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }

        BGMsource = gameObject.AddComponent<AudioSource>();
        BGMsource.loop = true;

        for (int i = 0, len = SEsources.Length; i < len; i++) {
            SEsources[i] = gameObject.AddComponent<AudioSource>();
        }

        for (int i = 0, len = voiceSource.Length; i < len; i++) {
            voiceSource[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    private void volumeApply()
    {
        // Mute applies to every source at once; volumes are then set per group from SoundVolume.
        BGMsource.mute = volume.Mute;
        foreach (var x in SEsources) {
            x.mute = volume.Mute;
        }
        foreach (var x in voiceSource) {
            x.mute = volume.Mute;
        }

        BGMsource.volume = volume.BGM;
        foreach (var x in SEsources) {
            x.volume = volume.SE;
        }
        foreach (var x in voiceSource) {
            x.volume = volume.Voice;
        }
    }

    private void Update()
    {
        if (shouldApplyVolume) {
            volumeApply();
            shouldApplyVolume = false;
        }
    }

    public string GetCurrentBGM()
    {
        return currentBGM;
    }

    /// <summary>
    /// 必ずnextBGMのnameを登録してからこれを行うこと
    /// </summary>
    public void PlayBGM(string name)
    {
        Logger.Log("attempt to play bgm name : " + name);
        currentBGM = name;
        StartCoroutine(_PlayBGM(name));
    }

    public IEnumerator _PlayBGM(string name)
    {
        // Waits for the BGM lock, then holds it until one of the exits below clears it.
        while (onChangeBGMVolume) {
            yield return null;
        }
        onChangeBGMVolume = true;

        var abinfo = LocalData.GetInstance().GetAudioInfo("InitBGM", name);
        if (abinfo == null) {
            Logger.Log("abinfo not found!");
            onChangeBGMVolume = false;
            yield break;
        }

        if (Singleton<G>.Instance.BGMAudioClipCache != null) {
            // A loaded clip is renamed to its bundle file name, so an equal name means this track
            // is already set and only the volume is reapplied.
            if (Singleton<G>.Instance.BGMAudioClipCache.name == abinfo.GetAssetBundleFileName()) {
                shouldApplyVolume = true;
                onChangeBGMVolume = false;
                yield break;
            }
            // A different track stops playback and drops the cache before loading.
            BGMsource.Stop();
            Singleton<G>.Instance.BGMAudioClipCache = null;
        }

        // With local bundles the clip is loaded from Resources, but only if a file exists at
        // AudioClipPath; otherwise nothing plays.
        if (Constants.USE_LOCAL_AB) {
            Logger.Log(abinfo.AudioClipPath);
            if (!File.Exists(abinfo.AudioClipPath)) {
                shouldApplyVolume = true;
                onChangeBGMVolume = false;
                yield break;
            }

            var audio = (AudioClip) Resources.Load(abinfo.ResourceFileKey, typeof (AudioClip));
            Singleton<G>.Instance.BGMAudioClipCache = audio;
            Singleton<G>.Instance.BGMAudioClipCache.name = abinfo.GetAssetBundleFileName();

            BGMsource.clip = Singleton<G>.Instance.BGMAudioClipCache;
            BGMsource.Play();
            shouldApplyVolume = true;
            onChangeBGMVolume = false;
            yield break;
        }

        //AssetBundleがまだダウンロードされてない状態での対応
        string path = Application.temporaryCachePath + "/" + abinfo.GetAssetBundleFileName();
        // A bundle not yet downloaded to the cache is skipped silently, and nothing new plays.
        if (!File.Exists(path)) {
            onChangeBGMVolume = false;
            yield break;
        }

        string url = "file://" + Application.temporaryCachePath + "/" + abinfo.GetAssetBundleFileName();

        Logger.Log(url);
        using (var www = new WWW(url)) {
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                Logger.Log(www.error);
                onChangeBGMVolume = false;
                yield break;
            }

            var bundle = www.assetBundle;

            if (bundle != null) {
                Singleton<G>.Instance.BGMAudioClipCache = bundle.mainAsset as AudioClip;
                Singleton<G>.Instance.BGMAudioClipCache.name = abinfo.GetAssetBundleFileName();

                BGMsource.clip = Singleton<G>.Instance.BGMAudioClipCache;
                // Unloading with false frees the bundle but keeps the extracted clip, which stays
                // cached in G.
                bundle.Unload(false);

                BGMsource.Play();
                shouldApplyVolume = true;
            }
        }
        onChangeBGMVolume = false;
    }

    public void StopBGM()
    {
        StartCoroutine(_StopBGM());
    }

    private IEnumerator _StopBGM()
    {
        while (onChangeBGMVolume) {
            yield return null;
        }

        // With nothing loaded, the stop returns without taking the lock.
        if (BGMsource == null || BGMsource.clip == null) {
            yield break;
        }

        onChangeBGMVolume = true;
        BGMsource.Stop();
        BGMsource.clip = null;
        // Clearing currentBGM means a later ChangeSceneBGM with any name takes the full change
        // path.
        currentBGM = string.Empty;

        if (Singleton<G>.Instance.BGMAudioClipCache != null) {
            Singleton<G>.Instance.BGMAudioClipCache = null;
        }
        onChangeBGMVolume = false;
    }

    public void PlaySE(string name)
    {
        // Skipped when the SE option volume is zero, so no source is used.
        if (EnviromentOption.GetInstance().SEVolume == 0f) {
            return;
        }

        // The first idle source is used; with all 48 busy, the effect is dropped.
        foreach (AudioSource x in SEsources) {
            if (!x.isPlaying) {
                StartCoroutine(_PlaySE(x, name));
                break;
            }
        }
    }

    public void PlaySE(string name, bool seStop)
    {
        if (seStop) {
            StopSE();
        }
        PlaySE(name);
    }

    public IEnumerator _PlaySE(AudioSource source, string name)
    {
        var abinfo = LocalData.GetInstance().GetAudioInfo("InitSE", name);

        if (abinfo == null) {
            yield break;
        }

        // SE clips are cached in G by bundle file name and reused without loading.
        if (Singleton<G>.Instance.SEAudioClipCache.ContainsKey(abinfo.GetAssetBundleFileName())) {
            source.clip = null;
            source.clip = Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()];
            source.Play();
            shouldApplyVolume = true;
            yield break;
        }

        if (Constants.USE_LOCAL_AB) {
            Logger.Log(abinfo.AudioClipPath);
            if (!File.Exists(abinfo.AudioClipPath)) {
                yield break;
            }

            var audio = (AudioClip) Resources.Load(abinfo.ResourceFileKey, typeof (AudioClip));
            Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()] = audio;
            Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()].name = abinfo.GetAssetBundleFileName();

            source.clip = null;
            source.clip = Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()];

            source.Play();
            shouldApplyVolume = true;
        } else {
            //AssetBundleがまだダウンロードされてない状態での対応
            string path = Application.temporaryCachePath + "/" + abinfo.GetAssetBundleFileName();
            if (!File.Exists(path)) {
                yield break;
            }

            string url = "file://" + Application.temporaryCachePath + "/" + abinfo.GetAssetBundleFileName();

            using (var www = new WWW(url)) {
                yield return www;
                if (!string.IsNullOrEmpty(www.error)) {
                    Logger.Log(www.error);
                    yield break;
                }

                var bundle = www.assetBundle;

                if (bundle != null) {
                    Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()] = bundle.mainAsset as AudioClip;
                    Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()].name = abinfo.GetAssetBundleFileName();

                    source.clip = null;
                    source.clip = Singleton<G>.Instance.SEAudioClipCache[abinfo.GetAssetBundleFileName()];
                    source.Play();

                    bundle.Unload(false);
                    shouldApplyVolume = true;
                }
            }
        }
    }

    public void StopSE()
    {
        // Stops every SE source and clears its clip; the clips cached in G remain.
        foreach (AudioSource x in SEsources) {
            x.Stop();
            x.clip = null;
        }
    }

    public void StopVoice(string audioName)
    {
        foreach (AudioSource x in voiceSource) {
            // Only the first source whose clip has this name is stopped.
            if (x.clip != null && audioName == x.clip.name) {
                x.Stop();
                x.clip = null;
                break;
            }
        }
    }

    public void PlayVoice(AudioClip audio)
    {
        if (EnviromentOption.GetInstance().VoiceVolume == 0f) {
            return;
        }

        // The first idle voice source takes the clip; if none is free, nothing plays.
        foreach (var x in voiceSource) {
            if (!x.isPlaying) {
                x.clip = null;
                x.clip = audio;
                x.Play();
                shouldApplyVolume = true;
                break;
            }
        }
    }

    public void PlayStoryVoice(StoryVoiceStructure st)
    {
        PlayStoryVoice(st.Id);
    }

    public void PlayStoryVoice(string key)
    {
        if (EnviromentOption.GetInstance().VoiceVolume == 0f) {
            return;
        }

        var voiceStructure = StoryVoiceStructure.Get(key);
        if (voiceStructure == null) {
            return;
        }

        var ab = AssetBundleInfoStructure.Get(voiceStructure.StoryVoiceInfoKey);
        Logger.Log(voiceStructure.StoryVoiceInfoKey);
        if (ab == null) {
            return;
        }

        var request = new AssetBundleRequestManager<AudioClip>(ab);
        var cachedClip = request.GetFromCache();

        // Voices still playing are stopped before the new one starts, so story voices do not
        // overlap.
        if (cachedClip != null) {
            ForceStopStoryVoice();
            PlayVoice(cachedClip);
        } else {
            // While any bundle request is pending, an uncached voice is dropped, not queued.
            if (Singleton<G>.Instance.AbRequestCount > 0) return;

            // The loaded clip replaces any playing voice in the same way; a null result is
            // ignored.
            StartCoroutine(request.Load((audio) => {
                if (audio == null) return;
                ForceStopStoryVoice();
                PlayVoice(audio);
            }, false, true));
        }
    }

    public void ForceStopStoryVoice()
    {
        // Stops playing sources but keeps their clips, unlike StopSE and StopVoice.
        foreach (var x in voiceSource) {
            if (!x.isPlaying) {
                continue;
            }

            x.Stop();
        }
    }

    public void ChangeSoundVolume(float bgmvalue, float sevalue, float voicevalue)
    {
        StartCoroutine(_changeSoundVolume(bgmvalue, sevalue, voicevalue));
    }

    public IEnumerator _changeSoundVolume(float bgmvalue, float sevalue, float voicevalue)
    {
        while (onChangeBGMVolume) {
            yield return null;
        }

        // The lock is held only around the assignment so it cannot interleave with a fade or load;
        // the new values reach the sources on the next Update.
        onChangeBGMVolume = true;
        {
            volume.change(bgmvalue, sevalue, voicevalue);
        }
        onChangeBGMVolume = false;
        shouldApplyVolume = true;
    }

    /// <summary>
    /// bgmのボリュームをゆっくり変化させて最終的にbgmvalueにさせる
    /// </summary>
    public void TweenBGMVolume(float bgmvalue)
    {
        StartCoroutine(_tweenBGMVolume(bgmvalue));
    }

    private IEnumerator _tweenBGMVolume(float bgmvalue)
    {
        while (onChangeBGMVolume) {
            yield return null;
        }

        onChangeBGMVolume = true;

        // Each frame moves the volume by 0.05, so fading from 1 to 0 takes about 20 frames.
        var tweenValue = 0.05f;
        if (volume.BGM == bgmvalue) {
            onChangeBGMVolume = false;
            yield break;
        }

        if (volume.BGM > bgmvalue) {
            while (volume.BGM > bgmvalue) {
                volume.BGM -= tweenValue;
                BGMsource.volume = volume.BGM;
                yield return null;
            }
            if (volume.BGM <= 0f) {
                // 値の丸め込み処理
                volume.BGM = 0f;
            }
            // A fade down always ends exactly on the target.
            volume.BGM = bgmvalue;
            BGMsource.volume = volume.BGM;
        } else {
            // A fade up stops at the first step at or above the target, so 0 to 0.72 ends near
            // 0.75; only values above 1 are clamped.
            while (volume.BGM < bgmvalue) {
                volume.BGM += tweenValue;
                BGMsource.volume = volume.BGM;
                yield return null;
            }

            if (volume.BGM >= 1f) {
                // 値の丸め込み処理
                volume.BGM = 1f;
            }

            BGMsource.volume = volume.BGM;
        }
        onChangeBGMVolume = false;
        yield break;
    }

    public IEnumerator ChangeBGM(string bgmName)
    {
        // StartCoroutine runs the fade up to its first yield, so the fade already holds the lock
        // and the wait below lasts until the fade to silence ends.
        StartCoroutine(_tweenBGMVolume(0f));

        while (onChangeBGMVolume) {
            yield return null;
        }

        // When the clip is known, _PlayBGM holds the lock through the load, so the next wait
        // covers it; the volume then fades up to the BGM option value.
        PlayBGM(bgmName);
        while (onChangeBGMVolume) {
            yield return null;
        }

        StartCoroutine(_tweenBGMVolume(EnviromentOption.GetInstance().BGMVolume));
        yield return null;
    }

    public IEnumerator FadeOutBGM()
    {
        // Starts the fade and returns after one frame without waiting for the fade to finish.
        TweenBGMVolume(0f);
        yield return null;
    }

    public IEnumerator FadeInBGM(string bgmName)
    {
        // For a track already cached, _PlayBGM returns without reloading, so only the fade up
        // takes effect.
        PlayBGM(bgmName);
        while (onChangeBGMVolume) {
            yield return null;
        }

        StartCoroutine(_tweenBGMVolume(EnviromentOption.GetInstance().BGMVolume));
        yield return null;
    }

    public void SetSceneBGM(string sceneName)
    {
        // When scene info data is missing, or the scene has no entry, the current BGM is left as
        // it is.
        if (Singleton<G>.Instance.DataThird.St.SceneInfos == null) {
            return;
        }

        var sceneInfo = SceneInfoStructure.Get(sceneName);
        if (sceneInfo == null) {
            return;
        }
        var bgmName = sceneInfo.BGM;
        ChangeSceneBGM(bgmName);
    }

    public void ChangeSceneBGM(string nextBGM)
    {
        // An empty name fades the BGM to silence without stopping it.
        if (nextBGM == string.Empty) {
            StartCoroutine(FadeOutBGM());
            return;
        }

        // The same name skips reloading and fades the volume back up, for example after a
        // fade-out; a different name fades out, loads, then fades in.
        if (currentBGM == nextBGM) {
            StartCoroutine(FadeInBGM(nextBGM));
            return;
        }

        if (currentBGM != nextBGM) {
            StartCoroutine(ChangeBGM(nextBGM));
        }
    }
}

/// <summary>
/// Serializable mute flag and per-group volumes, each volume defaulting to 1.0.
/// </summary>
[Serializable]
public class SoundVolume
{
    public bool Mute;
    public float BGM = 1.0f;
    public float SE = 1.0f;
    public float Voice = 1.0f;

    public void Init()
    {
        BGM = 1.0f;
        SE = 1.0f;
        Voice = 1.0f;
        Mute = false;
    }

    /// <summary>
    /// Sets the three volumes but leaves Mute unchanged; Init also resets Mute.
    /// </summary>
    public void change(float bgmvalue, float sevalue, float voicevalue)
    {
        BGM = bgmvalue;
        SE = sevalue;
        Voice = voicevalue;
    }
}
