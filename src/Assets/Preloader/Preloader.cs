/*
 * Shows a loading screen that outlives scene changes while the scene named by RoomName loads
 * asynchronously. UpdateAnim rotates localized messages, pulses the icon and fills the progress
 * bar from the load operation until finalizeLoad is set by the Player after-load event. It then
 * fades the canvas out and destroys the object. CheckErrors waits for UpdateAnim's coroutine to
 * end and then calls the after-load handler itself. A Player before-load event reactivates the
 * screen and, after the first load, restarts both coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Preloader : MonoBehaviour
{
    public string RoomName;

    public Text LoadingText;
    public RectTransform Progressbar;
    public RectTransform LoadingIcon;
    public RectTransform Background;
    public CanvasGroup AlphaCanvas;

    /// <summary>
    /// Сообщения при загрузке
    /// </summary>
    public StringLocale[] LoadingMessages;

    /// <summary>
    /// Сообщение по умолчанию при загрузке
    /// </summary>
    public StringLocale DefaultLoadMessage;

    /// <summary>
    /// Ассеты для выгрузки после загрузки
    /// </summary>
    public Object[] AssetsToUnLoad;

    /// <summary>
    /// Время обновления текста, сек.
    /// </summary>
    [Tooltip("Время обновления текста, сек.")]
    public float deltaTime = 8;

    private AsyncOperation loader;
    private bool isFirstLoad = true;


    private float time;
    private Coroutine LoadCoroutine;
    private Coroutine SubLoadCoroutine;

    private bool finalizeLoad;



    #region Unity

    private void Awake()
    {
        // Keeps the screen from dimming while loading runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
        Player.OnAfterLoaded += PlayerOnOnAfterLoaded;
        // Needed because the single-mode scene load in Start would otherwise unload this object.
        DontDestroyOnLoad(gameObject);

        LoadCoroutine = StartCoroutine(UpdateAnim());
        // Must start after LoadCoroutine is assigned, because CheckErrors yields on that field as
        // soon as it starts.
        SubLoadCoroutine = StartCoroutine(CheckErrors());
    }

    private void PlayerOnOnAfterLoaded(Player _player, bool _b)
    {
        isFirstLoad = false;
        finalizeLoad = true;
        time = 0;
    }

    private void PlayerOnOnBeforeLoad(Player _player, bool _b)
    {
        finalizeLoad = false;
        gameObject.SetActive(true);
        Progressbar.localScale = new Vector3(0, 1, 1);
        // On the first load the coroutines started in Awake are still running, so they are not
        // restarted.
        if (isFirstLoad) {
            return;
        }
        if (LoadCoroutine != null)
        {
            StopCoroutine(LoadCoroutine);
        }
        if (SubLoadCoroutine != null)
        {
            StopCoroutine(SubLoadCoroutine);
        }
        LoadCoroutine = StartCoroutine(UpdateAnim());
        SubLoadCoroutine = StartCoroutine(CheckErrors());

    }

    private void OnDestroy() {
        Player.OnBeforeLoad -= PlayerOnOnBeforeLoad;
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
        if (AssetsToUnLoad == null)
        {
            return;
        }
        foreach (var asset in AssetsToUnLoad)
        {
            Resources.UnloadAsset(asset);
        }
    }

    private void Start()
    {
        loader = SceneManager.LoadSceneAsync(RoomName, LoadSceneMode.Single);
        loader.priority = 10;
    }
    #endregion

    #region Routines

    private IEnumerator CheckErrors()
    {
        yield return LoadCoroutine;
        PlayerOnOnAfterLoaded(null, true);
        SubLoadCoroutine = null;
    }

    private IEnumerator UpdateAnim()
    {
        // Starting one second in the past makes the first loop pass show a message at once.
        var updateTime = Time.realtimeSinceStartup - 1;

        AlphaCanvas.alpha = 1;
        var messages = new List<StringLocale>(LoadingMessages);

        while (!finalizeLoad)
        {

            if (Time.realtimeSinceStartup >= updateTime)
            {
                // DefaultLoadMessage is passed as the fallback. The chosen entry is removed from
                // the local copy, and the next change is scheduled deltaTime seconds later (8 by
                // default).
                string message = messages.GetRandom(DefaultLoadMessage);
                messages.Remove(message);
                LoadingText.text = message;
                updateTime = Time.realtimeSinceStartup + deltaTime;
            }

            time += Time.deltaTime;

            if (LoadingIcon != null)
            {
                // Pulses the icon between 0.96 and 1.04 scale; for example, at time = π/2 the
                // scale is 1.04.
                LoadingIcon.localScale = Vector3.one*(1 + Mathf.Sin(time)*0.04f);
            }

            if (loader != null)
            {
                Progressbar.localScale = new Vector3(loader.progress, 1, 1);
                if (loader.isDone)
                {
                    // Once the load is done the operation is dropped, and the else branch holds
                    // the bar at full width.
                    loader = null;
                }
            }
            else
            {
                Progressbar.localScale = new Vector3(1, 1, 1);
            }
            yield return null;
        }
        yield return null;
        while (AlphaCanvas.alpha > 0)
        {
            yield return null;
            // Alpha falls by the frame time, so a fade from 1 takes about one second.
            AlphaCanvas.alpha = Mathf.Max(0, AlphaCanvas.alpha - Time.deltaTime);
        }
        Background.gameObject.SetActive(false);
        LoadCoroutine = null;
        SubLoadCoroutine = null;
        Destroy(gameObject);
    }
    #endregion

}
