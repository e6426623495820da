/*
 * Plays a quest's stages one after another. Begin starts the stage at the current index and
 * subscribes to its stop event. When that stage stops, the index advances and the next stage
 * begins, until no stage is found at the index and Stop ends the sequence. Save data records the
 * current index and the active stage's state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Mimenia.SDK;

public class QuestActionsOrder : MonoBehaviour, ISerializable<JsonObject>
{
    public event Action<QuestActions> OnStartEvent;
    public event Action OnStopEvent;

    public QuestData OwnerQuest;
    private int stage;
    private QuestActions active;

    public List<QuestActions> Acts = new List<QuestActions>();

    public QuestActions Active {get { return active; } }

    [NonSerialized]
    public bool IsComplete;

    /// <summary>
    /// Does nothing while a stage is running, so repeated calls cannot start two stages.
    /// </summary>
    public void Begin()
    {
        if (active != null)
        {
            return;
        }

        active = Acts.Get(stage);
        if (active == null)
        {
            Stop();
            return;
        }
        onGlobalActionBegin.Execute(name, stage, active.name);

        // Orders is set before Begin so the stage can report its own index in the global events.
        active.OnStopEvent += OnStop;
        active.Orders = this;
        active.Begin();

        OnStartEvent.Execute(active);
    }

    /// <summary>
    /// Unsubscribes first so a stage that stops again cannot advance the order twice.
    /// </summary>
    private void OnStop(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= OnStop;
        if (active != null)
        {
            onGlobalActionEnd.Execute(name, stage, active.name);
        }

        active = null;
        ++stage;
        Begin();
    }

    public static event Action<string, int, string> onGlobalActionBegin;
    public static event Action<string, int, string> onGlobalActionEnd;

    /// <summary>
    /// Rewinds to the first stage. The active stage is detached before it is stopped, so its stop
    /// does not advance the order.
    /// </summary>
    public void Stop()
    {
        stage = 0;
        if (active != null)
        {
            active.OnStopEvent -= OnStop;
            active.Stop();
            onGlobalActionEnd.Execute(name, stage, active.name);
        }
        else
        {
            onGlobalActionEnd.Execute(name, 0, String.Empty);
        }

        active = null;
        OnStopEvent.Execute();
    }

    public void Destroy()
    {
        // Listeners are cleared first, so destroying the order does not report a normal stop to
        // them.
        OnStopEvent = null;

        Stop();
        Destroy(gameObject);
    }

    #region Save
    public JsonObject Serialize()
    {
        if (ReferenceEquals(active, null))
        {
            return null;
        }

        JsonObject jsonObject = new JsonObject();
        jsonObject["s"] = stage;
        jsonObject["d"] = active.Serialize();
        return jsonObject;
    }

    public bool GotSavedata { get; private set; }

    /// <summary>
    /// GotSavedata tells whether any data was given. The saved index defaults to 0, and the stage
    /// at that index receives the saved state.
    /// </summary>
    public void Deserialize(JsonObject _data)
    {
        GotSavedata = !ReferenceEquals(_data, null);

        stage = JSONHelper.Get(_data, "s", 0);
        var stageData = Acts.Get(stage);
        if (stageData != null)
        {
            stageData.Deserialize(JSONHelper.Get<JsonObject>(_data, "d"));
        }
    }
    #endregion

    /// <summary>
    /// Clones the whole GameObject, initialises each clone logic's objectives, and then copies
    /// objective state from the matching original logic. The index pairing relies on the clone
    /// having the same Acts and logic layout as the original.
    /// </summary>
    public QuestActionsOrder Instantiate()
    {
        var instance = Instantiate(gameObject).GetComponent<QuestActionsOrder>();
        for (int i = Acts.Count-1; i >= 0; i--)
        {
            var originLogic = Acts[i].AllObjectives;
            var instanceLogic = instance.Acts[i].AllObjectives;

            for (int j = originLogic.Length-1; j >= 0; j--)
            {
                instanceLogic[j].InitObjectives(true);
                originLogic[j].CopyObjectiveTo(instanceLogic[j]);
            }
        }
        return instance;
    }
}
