using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Routes game events to AudioController and keeps the SFX and Music settings in PlayerPrefs under
/// the keys "SFX" and "Music".
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// The properties to connect items and their sound ids.
    /// </summary>
    [Serializable]
    protected class ItemSound
    {
        /// <summary>
        /// The identifier.
        /// </summary>
        [Id(typeof(ItemDatabase))]
        public int id;

        /// <summary>
        /// The audio item name.
        /// </summary>
        public string soundID;
    }

    /// <summary>
    /// The properties to connect entities and their sound ids.
    /// </summary>
    [Serializable]
    protected class EntitySound
    {
        /// <summary>
        /// The identifier.
        /// </summary>
        [Id(typeof(EntityDatabase))]
        public int id;

        /// <summary>
        /// The audio item name.
        /// </summary>
        public string soundID;
    }

    /// <summary>
    /// Called when the sound setting has been toggled.
    /// </summary>
    /// <param name="value">Is the sound setting enabled?</param>
    public static Action<bool> OnToggleSound;

    /// <summary>
    /// The singleton.
    /// </summary>
    public static SoundManager instance;

    /// <summary>
    /// The sounds to play when the player gets an item.
    /// </summary>
    [SerializeField]
    protected ItemSound[] soundsOnGet;

    /// <summary>
    /// The sounds to play when the player spends an item.
    /// </summary>
    [SerializeField]
    protected ItemSound[] soundsOnSpend;

    /// <summary>
    /// The sounds to play randomly on idle.
    /// </summary>
    [SerializeField]
    protected EntitySound[] soundsOnIdle;

    /// <summary>
    /// The sound to play on congratulation events.
    /// </summary>
    [SerializeField]
    protected string congrats;

    /// <summary>
    /// The sounds to play on production start.
    /// </summary>
    [SerializeField]
    protected EntitySound[] soundsOnStart;

    /// <summary>
    /// The next possible time to play animal voice.
    /// </summary>
    private long nextAnimalSound;

    /// <summary>
    /// The audio item names to play on item receive.
    /// </summary>
    private string[] itemGetSounds;

    /// <summary>
    /// The audio item names to play on item spend.
    /// </summary>
    private string[] itemSpendSounds;

    /// <summary>
    /// The audio item names to play on entity start.
    /// </summary>
    private string[] entityStartSounds;

    private void Awake()
    {
        // Must be set before InitializeSettings, because ToggleMusic reaches PlayMusic or
        // StopMusic, and both use instance.
        instance = this;
        // Runs before the handlers are attached, so sfx already holds the saved setting when the
        // first event arrives.
        InitializeSettings();
        Player.Current.Items.ItemUpdatedEventEnd += OnItemUpdate;
        ComponentJobQueueData.OnGlobalProduceBegin += OnStart;
        Player.OnLevelUp += (Player a) =>
        {
            if (sfx && Player.Current.Loaded)
            {
                AudioController.Play(congrats);
            }
        };
        EntityBuilder.OnGlobalBuilt += OnEntityBuild;
        FestivalFireworks.OnFireworksPlay += () =>
        {
            if (sfx && Player.Current.Loaded)
            {
                AudioController.Play(congrats);
            }
        };

        // The first idle sound comes no sooner than ten Clocks.time units after Awake.
        nextAnimalSound = Clocks.time + 10;

        // The lookup tables are indexed by id and sized maxID + 1 so the highest id fits. An id
        // above maxID in the serialized arrays throws here. With duplicate ids, the last entry
        // wins. Ids without an entry stay null and play nothing.
        itemGetSounds = new string[ItemDatabase.instance.maxID + 1];
        // Spend sounds are also indexed by item id, so they share the item table size.
        itemSpendSounds = new string[itemGetSounds.Length];
        entityStartSounds = new string[EntityDatabase.instance.maxID + 1];
        foreach (var a in soundsOnGet)
        {
            itemGetSounds[a.id] = a.soundID;
        }
        foreach (var a in soundsOnSpend)
        {
            itemSpendSounds[a.id] = a.soundID;
        }
        foreach (var a in soundsOnStart)
        {
            entityStartSounds[a.id] = a.soundID;
        }
    }

    private void Update()
    {
        // An empty idle list disables idle sounds completely.
        if (!Player.Current.Loaded || nextAnimalSound > Clocks.time || soundsOnIdle.Length == 0)
        {
            return;
        }
        // Range with int arguments excludes the upper bound, so the index is always valid.
        EntitySound a = soundsOnIdle[UnityEngine.Random.Range(0, soundsOnIdle.Length)];
        var entities = Player.Current.Entities.GetEntities(a.id);
        if (entities.Count > 0)
        {
            AudioController.Play(a.soundID);
            // After a sound plays, the next one waits seven units. If the player owns none of the
            // picked entity, another pick is tried after one unit.
            nextAnimalSound = Clocks.time + 7;
        }
        else
        {
            nextAnimalSound = Clocks.time + 1;
        }
    }

    private void OnEntityBuild(EntityBase ent, bool timed)
    {
        // Only timed builds make a sound.
        if (sfx && timed && Player.Current.Loaded)
        {
            // Farm builds skip the congratulation sound but still play their purchase sound.
            if (ent.EntityData.Category != EntityCategory.Farm)
            {
                AudioController.Play(congrats);
            }
            if (!string.IsNullOrEmpty(ent.EntityData.soundOnPurchase))
            {
                AudioController.Play(ent.EntityData.soundOnPurchase, ent.ViewObjectTransform, 1f, 0.5f, 0f);
            }
        }
    }

    private void OnItemUpdate(int id, int count, GameObject _gameObject, DisplayType _type, bool _isFirstTime)
    {
        if (!sfx || !Player.Current.Loaded)
        {
            return;
        }
        string a = null;
        // The sign of count picks the table, and a count of zero plays nothing. The id must lie
        // within 0..maxID.
        if (count > 0)
        {
            a = itemGetSounds[id];
        }
        else if (count < 0)
        {
            a = itemSpendSounds[id];
        }
        if (a != null)
        {
            AudioController.Play(a);
        }
    }

    private void OnStart(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        // Indexed by entity id, so the id must not exceed EntityDatabase.instance.maxID.
        string a = entityStartSounds[_componentJobQueueData.Entity.EntityData.id];
        if (a != null)
        {
            AudioController.Play(a);
        }
    }

    /// <returns>The sound setting state.</returns>
    public static bool sfx { get; private set; }

    /// <returns>The music setting state.</returns>
    public static bool music { get; private set; }

    /// <summary>
    /// Enables or disables the sound.
    /// </summary>
    /// <param name="value">Whether to enable or disable the sound.</param>
    public static void ToggleSound(bool value)
    {
        sfx = value;
        // Sound is muted through the SFX category volume, either 1 or 0, not by stopping clips.
        AudioController.SetCategoryVolume("SFX", sfx ? 1 : 0);
        PlayerPrefs.SetInt("SFX", sfx ? 1 : 0);
        PlayerPrefs.Save();
        OnToggleSound.Execute(value);
    }

    /// <summary>
    /// Enables or disables the music.
    /// </summary>
    /// <param name="value">Whether to enable or disable the music.</param>
    public static void ToggleMusic(bool value)
    {
        music = value;
        if (music)
        {
            PlayMusic();
        }
        else
        {
            StopMusic();
        }
        PlayerPrefs.SetInt("Music", music ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Plays music.
    /// </summary>
    private static void PlayMusic()
    {
        AudioController.SetCategoryVolume("Music", 1f);
        // Plays the first item of the Music category, which must hold at least one item.
        AudioController.PlayMusic(AudioController.GetCategory("Music").AudioItems[0].Name);
        // Cancels a pending StopMusicRoutine, which would otherwise zero the volume of the music
        // just started.
        instance.StopCoroutine("StopMusicRoutine");
    }

    /// <summary>
    /// Stops music.
    /// </summary>
    private static void StopMusic()
    {
        // The one-second fade is left to finish before the volume drops to 0.
        AudioController.StopMusic(1f);
        // Coroutines cannot start on an inactive object, so the volume is zeroed at once in that
        // case.
        if (instance.gameObject.activeInHierarchy)
        {
            // Restarting keeps only one pending volume drop.
            instance.StopCoroutine("StopMusicRoutine");
            instance.StartCoroutine("StopMusicRoutine");
        }
        else
        {
            AudioController.SetCategoryVolume("Music", 0f);
        }
    }

    private IEnumerator StopMusicRoutine()
    {
        yield return new WaitForSeconds(1f);
        AudioController.SetCategoryVolume("Music", 0f);
    }

    /// <summary>
    /// Initializes settings.
    /// </summary>
    private static void InitializeSettings()
    {
        // Missing keys default to enabled.
        if (!PlayerPrefs.HasKey("SFX"))
        {
            PlayerPrefs.SetInt("SFX", 1);
        }
        if (!PlayerPrefs.HasKey("Music"))
        {
            PlayerPrefs.SetInt("Music", 1);
        }
        // Any stored value other than 1 reads as off.
        bool sfxState = PlayerPrefs.GetInt("SFX") == 1;
        bool musicState = PlayerPrefs.GetInt("Music") == 1;
        ToggleSound(sfxState);
        ToggleMusic(musicState);
    }

    /// <summary>
    /// Sustains a sound dependently on some value without multiple repetition.
    /// </summary>
    /// <param name="sound">The sound to sustain.</param>
    /// <param name="audioItemName">The audio clip name.</param>
    /// <param name="position">The position to set or update the sound at.</param>
    public static void SustainSound(ref PoolableReference<AudioObject> sound, string audioItemName, Vector3 position)
    {
        // A new sound starts only when there is no reference, the pooled object is gone, or it has
        // finished. Otherwise the playing sound is only moved, so it never overlaps itself.
        AudioObject soundTemp = null;
        if (sound != null)
        {
            soundTemp = sound.Get();
        }
        if (soundTemp == null || !soundTemp.IsPlaying())
        {
            // The caller's reference is replaced, so the caller must keep the same variable
            // between calls.
            sound = new PoolableReference<AudioObject>(AudioController.Play(audioItemName, position));
        }
        else
        {
            soundTemp.transform.position = position;
        }
    }

    /// <summary>
    /// Stops a sound in case it's playing.
    /// </summary>
    /// <param name="sound">The sound to stop.</param>
    /// <returns>Was the sound playing when stopped?</returns>
    public static bool InterruptSound(ref PoolableReference<AudioObject> sound)
    {
        AudioObject soundTemp = null;
        if (sound != null)
        {
            soundTemp = sound.Get();
        }
        // Returns false and does nothing when there is no reference or the sound has already
        // ended.
        if (soundTemp != null && soundTemp.IsPlaying())
        {
            soundTemp.Stop();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fades out a sound in case it's playing.
    /// </summary>
    /// <param name="sound">The sound to fade out.</param>
    /// <returns>Was the sound playing when faded?</returns>
    public static bool FadeOutSound(ref PoolableReference<AudioObject> sound)
    {
        AudioObject soundTemp = null;
        if (sound != null)
        {
            soundTemp = sound.Get();
        }
        if (soundTemp != null && soundTemp.IsPlaying())
        {
            // Set before FadeOut so the object stops once the one-second fade ends.
            soundTemp.stopAfterFadeOut = true;
            soundTemp.FadeOut(1f);
            return true;
        }
        return false;
    }

}
