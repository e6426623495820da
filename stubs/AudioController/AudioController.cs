// Stand-in for the ClockStone Audio Toolkit: AudioController plays the items of its categories as timed AudioObjects, records what plays, and makes no sound.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AudioItem
{
    public string Name;
    public float Length = 1f;
    public bool Loop;
}

[Serializable]
public class AudioCategory
{
    public string Name;
    public float Volume = 1f;
    public AudioItem[] AudioItems = new AudioItem[0];
}

public class AudioController : MonoBehaviour
{
    public static AudioController Instance;
    public static readonly List<string> Played = new List<string>();
    internal static readonly List<AudioObject> playing = new List<AudioObject>();
    static AudioObject music;

    public AudioCategory[] AudioCategories = new AudioCategory[0];

    void Awake() { Instance = this; }

    public static AudioCategory GetCategory(string name)
    {
        return Instance ? Array.Find(Instance.AudioCategories, c => c.Name == name) : null;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        var category = GetCategory(name);
        if (category != null) category.Volume = volume;
    }

    public static AudioObject Play(string name) { return Play(name, null, 1f, 0f, 0f); }
    public static AudioObject Play(string name, Transform parent) { return Play(name, parent, 1f, 0f, 0f); }
    public static AudioObject Play(string name, Transform parent, float volume) { return Play(name, parent, volume, 0f, 0f); }
    public static AudioObject Play(string name, Transform parent, float volume, float delay) { return Play(name, parent, volume, delay, 0f); }
    public static AudioObject Play(string name, Vector3 worldPos)
    {
        var a = Play(name, null, 1f, 0f, 0f);
        if (a) a.transform.position = worldPos;
        return a;
    }

    public static AudioObject Play(string name, Transform parent, float volume, float delay, float startTime)
    {
        if (!Instance) return null;
        foreach (var category in Instance.AudioCategories)
            foreach (var item in category.AudioItems)
            {
                if (item.Name != name) continue;
                var a = new GameObject("AudioObject:" + name).AddComponent<AudioObject>();
                a.transform.SetParent(parent ? parent : Instance.transform, false);
                a.audioID = name;
                a.category = category;
                a.itemVolume = volume;
                a.delay = delay;
                a.length = item.Loop ? float.PositiveInfinity : item.Length - startTime;
                playing.Add(a);
                Played.Add(name);
                return a;
            }
        Debug.LogWarning("Audio item with name '" + name + "' does not exist");
        return null;
    }

    public static void Stop(string name)
    {
        foreach (var a in playing.ToArray()) if (a.audioID == name) a.Stop();
    }

    public static void PlayMusic(string name)
    {
        if (music) music.Stop();
        music = Play(name);
        if (music) music.length = float.PositiveInfinity;
    }

    public static void StopMusic(float fadeOut)
    {
        if (music) music.Stop(fadeOut);
        music = null;
    }
}

public class AudioObject : MonoBehaviour
{
    public string audioID;
    public AudioCategory category;
    public float pitch = 1f;
    public bool stopAfterFadeOut = true;
    internal float itemVolume = 1f, delay, length, time;
    float fade = 1f, fadeSpeed;
    bool stopped;

    public float Volume { get { return time < delay || stopped ? 0f : itemVolume * fade * category.Volume; } }

    public bool IsPlaying() { return !stopped; }

    public void FadeIn(float seconds)
    {
        fade = seconds > 0f ? 0f : 1f;
        fadeSpeed = seconds > 0f ? 1f / seconds : 0f;
    }

    public void FadeOut(float seconds)
    {
        fadeSpeed = seconds > 0f ? -fade / seconds : 0f;
        if (seconds > 0f && fade > 0f) return;
        fade = 0f;
        if (stopAfterFadeOut) Stop();
    }

    public void Stop(float fadeOut)
    {
        stopAfterFadeOut = true;
        FadeOut(fadeOut);
    }

    public void Stop()
    {
        if (stopped) return;
        stopped = true;
        AudioController.playing.Remove(this);
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        stopped = true;
        AudioController.playing.Remove(this);
    }

    void Update()
    {
        time += Time.deltaTime;
        if (time < delay) return;
        if (fadeSpeed > 0f && (fade = Mathf.Min(1f, fade + fadeSpeed * Time.deltaTime)) == 1f) fadeSpeed = 0f;
        if (fadeSpeed < 0f && (fade = Mathf.Max(0f, fade + fadeSpeed * Time.deltaTime)) == 0f)
        {
            fadeSpeed = 0f;
            if (stopAfterFadeOut) Stop();
        }
        if (time - delay >= length) Stop();
    }
}

public class PoolableReference<T> where T : Component
{
    readonly T obj;

    public PoolableReference(T obj) { this.obj = obj; }

    public T Get() { return obj ? obj : null; }
}
