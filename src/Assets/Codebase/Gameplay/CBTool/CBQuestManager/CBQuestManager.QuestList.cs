/*
 * Holds one category of quests: its definitions, an optional shuffled order, and runtime lists of
 * completed quests, running instances and quests waiting to restart. Begin fills free slots within
 * both MaxActive and the manager's MaxQuestsActive. Quests that need confirmation go to the
 * manager's shared pending queue, and the rest start through BeginQuest. Each started quest gets a
 * stop handler that records it as complete, queues the next eligible quest and begins every list
 * again, so each completion drives the next start. Saved state is kept per quest id and used up
 * when that quest is instantiated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using UnityEngine;

public partial class CBQuestManager
{
    [Serializable]
    public class QuestList : ISerializable<JsonObject>
    {
        /// <summary>
        /// Set by Deserialize(CBQuestManager, JsonObject). Begin does nothing while it is null.
        /// </summary>
        public CBQuestManager Owner;
        [HideInInspector]
        public QuestCategory Category;

        [SerializeField]
        public QuestData[] quests = new QuestData[0];
        /// <summary>
        /// When set by Shuffle or by loading, Quests returns it instead of quests.
        /// </summary>
        private QuestData[] customOrder;

        /// <summary>
        /// Seconds Timer waits after a quest starts before Begin may fill more slots. A value of 0
        /// or less disables the wait.
        /// </summary>
        public int Timeout;
        /// <summary>
        /// Set while OnEnd runs from Begin. If a handler calls Begin again, that call returns
        /// instead of firing OnEnd a second time.
        /// </summary>
        private bool checkInfiniteLoop;

        //Время до старта следующего квеста
        private Coroutine timer;

        //Выполненные задания
        private readonly List<QuestData> complete = new List<QuestData>();

        //Активные квесты
        private readonly List<QuestActionsOrder> active = new List<QuestActionsOrder>(3);

        //Ожидающие квесты
        private readonly Queue<QuestData> queued = new Queue<QuestData>(3);

        /// <summary>
        /// When true, every quest without saved state goes through the manager's pending queue.
        /// QuestData.UsePending does the same for a single quest.
        /// </summary>
        public bool UseQuestPending = true;
        /// <summary>
        /// Slots for this list, counting running quests plus this category's entries in the
        /// manager's pending queue.
        /// </summary>
        public int MaxActive = 1;

        /// <summary>
        /// Saved quest state keyed by quest id. GetSavegame removes the entry by default, so saved
        /// state is applied at most once.
        /// </summary>
        private readonly Dictionary<int, JsonObject> __savegames = new Dictionary<int, JsonObject>(3);

        public QuestList(QuestCategory _category)
        {
            Category = _category;
        }

        public QuestData[] Quests => customOrder ?? quests;

        public bool IsQuestPending(QuestData _data)
        {
            return Owner.questsQueued.Contains(_data);
        }

        public QuestData QuestPending => Owner.QuestPending;

        public event Action OnBegin;
        public event Action OnEnd;

        /// <summary>
        /// Стереть весь прогресс квеста, что мы уже сделали?
        /// </summary>
        public void EraseProgress()
        {
            complete.Clear();
        }

        public bool IsComplete(QuestData _quest)
        {
            return complete.Contains(_quest);
        }

        /// <summary>
        /// The quest is recorded as complete even when this list does not hold it.
        /// </summary>
        public void MakeComplete(QuestData _quest)
        {
            QuestActionsOrder actions =
                active.Find(t => t.OwnerQuest == _quest);

            if (actions != null)
            {
                actions.Stop();
            }

            complete.AddOnce(_quest);
        }

        /// <summary>
        /// Список выполненных заданий
        /// </summary>
        public List<QuestData> CompleteQuests()
        {
            return complete;
        }

        /// <summary>
        /// Перемешать задания рандомно
        /// </summary>
        public void Shuffle()
        {
            // Draws without replacement, so customOrder is a permutation of quests.
            List<QuestData> selected = new List<QuestData>(quests);
            List<QuestData> newQuests = new List<QuestData>(quests.Length);
            while (selected.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, selected.Count);
                newQuests.Add(selected[index]);
                selected.RemoveAt(index);
            }

            customOrder = newQuests.ToArray();
        }

        /// <summary>
        /// Вернуть задания в изначальный порядок
        /// </summary>
        public void Deshuffle()
        {
            customOrder = null;
        }

        /// <summary>
        /// Начать квест из очереди QuestPending
        /// </summary>
        /// <param name="_quest"></param>
        /// <returns></returns>
        public bool BeginPending(QuestData _quest)
        {
            // Accepts only quests of this list, and only while both this list and the manager have
            // a free slot. BeginQuest is called directly, so the quest does not go back to the
            // pending queue.
            if (_quest == null || !Quests.Contains(_quest) || active.Count >= MaxActive || Owner.activeQuests.Count >= Owner.MaxQuestsActive)
            {
                return false;
            }

            BeginQuest(_quest);
            return true;
        }

        public void Begin(bool _ignoreTimeouts = false)
        {
            // Returns at once while the delay timer runs, during a cutscene, without an owner, or
            // when the owner's player is not the current one.
            if (timer != null || Owner == null || IsCutsceneActive() || !Owner.Player.IsCurrent())
            {
                return;
            }

            QuestData prev = null;
            // Each pass starts, queues or skips one quest. PendingEnqueue and BeginQuest raise the
            // counted totals until a limit is reached.
            while (active.Count + Owner.questsQueued.FindAll(_m => _m.Category == Category).Count < MaxActive
                                && Owner.activeQuests.Count + Owner.questsQueued.Count < Owner.MaxQuestsActive)
            {
                // Quests restored from a save or queued by a stop handler go first. Only after
                // that is GetNext asked. OnBegin fires when the list has nothing running or
                // completed.
                var current = queued.Count > 0 ? queued.Dequeue() : null;
                if (current == null)
                {
                    if (active.Count == 0 && complete.Count == 0)
                    {
                        OnBegin?.Invoke();
                    }

                    current = GetNext();
                    if (current == null)
                    {
                        return;
                    }
                }

                // Ends the round if the same quest comes up twice in a row, which would otherwise
                // repeat the same pass.
                if (prev == current)
                {
                    return;
                }

                prev = current;
                if (IsComplete(current))
                {
                    continue;
                }

                // A level-bound quest is offered only at exactly its Level. At any other level it
                // is recorded as complete and is not offered again until EraseProgress.
                if (current.LevelBinding && current.Level != Player.Current.level)
                {
                    complete.Add(current);
                    continue;
                }

                bool removed = false;
                foreach (var act in current.Order.Acts)
                {
                    foreach (var node in act.AllObjectives)
                    {
                        // Objectives are initialised before ShouldAbandon is checked. An abandoned
                        // quest counts as complete. Once completions reach the number of quests,
                        // OnEnd fires; for Generic, that erases history and schedules a restart.
                        node.InitObjectives(true);
                        if (node.ShouldAbandon())
                        {
                            complete.Add(current);
                            if (complete.Count >= quests.Length)
                            {
                                if (checkInfiniteLoop)
                                    return;
                                checkInfiniteLoop = true;
                                OnEnd?.Invoke();
                                checkInfiniteLoop = false;
                                return;
                            }
                            removed = true;
                            break;
                        }
                    }

                    if (removed)
                    {
                        break;
                    }
                }

                if (removed)
                {
                    continue;
                }

                // Quests with saved state resume directly. Others needing confirmation are handed
                // to the manager once, and the loop moves on.
                if ((UseQuestPending || current.UsePending) && !GotSavegame(current))
                {
                    if (IsQuestPending(current))
                    {
                        continue;
                    }

                    Owner.PendingEnqueue(current);
                    continue;
                }

                BeginQuest(current, _ignoreTimeouts);
                // Begin returned early if a timer was already running, so a non-null timer here
                // was launched by this start. That ends the round, and Timer calls Begin again
                // when it expires. A cutscene ends the round in any case.
                if (timer != null && !_ignoreTimeouts || IsCutsceneActive())
                {
                    return;
                }
            }
        }

        private bool IsCutsceneActive()
        {
            return QuestActions.IsCutsceneActive();
        }

        /// <summary>
        /// A quest with saved state never launches the delay timer.
        /// </summary>
        private void BeginQuest(QuestData _currentQuest, bool _ignoreTimeouts = false)
        {
            if (_currentQuest == null || !Owner.Player.IsCurrent())
            {
                return;
            }

            var executing = _currentQuest.Order.Instantiate();
            executing.transform.SetParent(Owner.transform, false);
            if (GotSavegame(_currentQuest))
            {
                _ignoreTimeouts = true;
            }

            // GetSavegame removes the entry, so a later restart of the same quest begins fresh.
            // Without saved state, Deserialize receives null.
            executing.Deserialize(GetSavegame(_currentQuest));
            executing.OnStartEvent += _actions =>
            {
                OnQuestStage?.Invoke(executing, _actions);
            };
            // Attached before Begin. It unregisters and destroys the instance and records the
            // quest as complete. It then queues the next eligible quest, or fires OnEnd when none
            // is left and nothing is running, and begins every list so freed slots refill.
            executing.OnStopEvent += () =>
            {
                if (!executing.IsComplete)
                {
                    // Runs when IsComplete is not set at stop (GetReward sets it after a claim).
                    // It adds the current stage's reward, or the quest's own Reward when no stage
                    // is active, using ProcessMethod.NoCheck.
                    Player.Current.Items.AddItems(executing.Active != null ? (IList<Item>) executing.Active.GetReward() : _currentQuest.Reward, null, StatisticTag.QUEST, pMethod: ProcessMethod.NoCheck);
                }

                OnQuestComplete?.Invoke(executing);
                Owner.activeQuests.Remove(executing);
                active.Remove(executing);
                Destroy(executing.gameObject);
                complete.Add(executing.OwnerQuest);

                _currentQuest = GetNext();

                if (_currentQuest == null && active.Count == 0)
                {
                    OnEnd?.Invoke();
                }
                if (_currentQuest != null && !queued.Contains(_currentQuest))
                {
                    queued.Enqueue(_currentQuest);
                }

                foreach (var list in Owner.AllQuests)
                {
                    list.Begin();
                }
            };

            Owner.activeQuests.Add(executing);
            active.Add(executing);
            executing.Begin();
            OnQuestBegin?.Invoke(executing);
            if (!_ignoreTimeouts && Timeout > 0 && timer == null)
            {
                timer = Owner.StartCoroutine(Timer());
            }
        }

        //Время до старта сл. квеста
        private IEnumerator Timer()
        {
            // Timeout is measured on Clocks.time and checked each second. timer must be cleared
            // before Begin, because Begin returns while it is set.
            var yielder = new WaitForSeconds(1);
            long nextQuestTime = Clocks.time + Timeout;
            while (Clocks.time < nextQuestTime)
            {
                yield return yielder;
            }

            timer = null;
            Begin();
        }

        public void Stop()
        {
            for (int i = active.Count - 1; i >= 0; i--)
            {
                active[i].Destroy();
            }

            active.Clear();
        }

        [CanBeNull]
        public QuestActions GetCurrent()
        {
            var actionsOrder = active.First();
            return actionsOrder == null ? null : actionsOrder.Active;
        }

        [NotNull]
        public List<QuestActionsOrder> GetCurrents()
        {
            return active;
        }

        [CanBeNull]
        public QuestActionsOrder GetActive(QuestData _data)
        {
            return _data == null ? null : active.Find(t => t.OwnerQuest == _data);
        }

        /// <summary>
        /// Requires the player's level to be at least Level and every non-null required quest to be
        /// complete. A requirement of the same category is looked up in this list only, and any
        /// other in every list. A single missing requirement gives false.
        /// </summary>
        private bool CheckConditions(QuestData _data)
        {
            if (_data == null
                || Player.Current.level < _data.Level)
            {
                return false;
            }

            foreach (var requiredQuest in _data.RequiredQuests)
            {
                if (requiredQuest == null)
                {
                    continue;
                }
                if (requiredQuest.Category == Category)
                {
                    if (complete.Contains(requiredQuest))
                    {
                        continue;
                    }
                }
                else
                {
                    bool found = false;
                    foreach (var questList in Owner.AllQuests)
                    {
                        if (questList.complete.Contains(requiredQuest))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        continue;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first quest in current order that passes CheckConditions and is not running,
        /// completed, queued here or waiting in the manager's pending queue. Returns null when none
        /// qualifies.
        /// </summary>
        public QuestData GetNext()
        {
            for (int i = 0; i < Quests.Length; i++)
            {
                var quest = Quests[i];
                if (CheckConditions(quest)
                    && active.Find(t => t.OwnerQuest == quest) == null
                    && complete.Find(t => t == quest) == null
                    && !queued.Contains(quest)
                    && !IsQuestPending(quest))
                {
                    return quest;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes three keys. c holds ids of completed quests plus running ones already flagged
        /// complete. o holds the custom order, if any. s holds the state of each unfinished running
        /// quest with its id under _i, followed by queued quests as objects holding only _i. The
        /// catch blocks only choose which error to log before skipping the entry.
        /// </summary>
        public JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            JsonArray completeQuests = new JsonArray(complete.Count + active.Count);

            // Serialize complete.
            foreach (QuestData quest in complete)
            {
                completeQuests.Add(quest.id);
            }

            // Serialize active.
            foreach (QuestActionsOrder quest in active)
            {
                try
                {
                    if (quest.IsComplete)
                    {
                        completeQuests.Add(quest.OwnerQuest.id);
                    }
                }
                catch (Exception)
                {
                    if (ReferenceEquals(quest, null))
                    {
                        Debug.LogError("Quest from active list is null. Saves may become currupt");
                        continue;
                    }

                    if (ReferenceEquals(quest.OwnerQuest, null))
                    {
                        Debug.LogError("Quest's OwnerQuest is not specified for some weird reason.");
                        continue;
                    }
                }
            }

            data["c"] = completeQuests;

            if (customOrder != null)
            {
                var customOrderArray = new JsonArray(customOrder.Length);
                foreach (QuestData quest in customOrder)
                {
                    if (ReferenceEquals(quest, null))
                    {
                        Debug.LogError("Null quests in custom quest order!");
                        continue;
                    }
                    customOrderArray.Add(quest.id);
                }

                data["o"] = customOrderArray;
            }

            // From here on, this array collects the s entries.
            completeQuests = new JsonArray(active.Count + queued.Count);
            // Serialize active quests.
            foreach (QuestActionsOrder quest in active)
            {
                JsonObject questdata = null;
                try
                {
                    if (quest.IsComplete)
                    {
                        continue;
                    }
                    questdata = quest.Serialize();
                    questdata["_i"] = quest.OwnerQuest.id;
                    completeQuests.Add(questdata);
                }
                catch
                {
                    if (ReferenceEquals(quest, null))
                    {
                        Debug.LogError("Quest from active list is null. Saves may become currupt");
                        continue;
                    }
                    if (ReferenceEquals(questdata, null))
                    {
                        Debug.LogError("Trying to serialize inactive quest! What is it doing in active quest's list?");
                        continue;
                    }
                    if (ReferenceEquals(quest.OwnerQuest, null))
                    {
                        Debug.LogError("Quest's OwnerQuest is not specified for some weird reason.");
                        continue;
                    }

                    Debug.LogError("Unknown error!");
                }
            }
            foreach (QuestData quest in queued)
            {
                completeQuests.Add(new JsonObject { { "_i", quest.id } });
            }
            data["s"] = completeQuests;

            return data;
        }

        public void Deserialize(CBQuestManager _owner, JsonObject _data)
        {
            Owner = _owner;
            Deserialize(_data);
        }

        private JsonObject GetSavegame(QuestData _quest, bool _removeData = true)
        {
            if (_quest == null)
            {
                return null;
            }

            if (__savegames.TryGetValue(_quest.id, out var json))
            {
                if (_removeData)
                {
                    __savegames.Remove(_quest.id);
                }

                return json;
            }

            return null;
        }

        private bool GotSavegame(QuestData _quest)
        {
            if (_quest == null)
            {
                return false;
            }

            return __savegames.ContainsKey(_quest.id);
        }

        /// <summary>
        /// Unknown ids in c are dropped silently and those in o are logged. Each s entry
        /// (duplicates skipped) becomes a queued quest whose object is stored as saved state.
        /// Entries holding only _i count as saved state as well. On the next Begin, such quests
        /// resume ahead of the others, skip the pending queue and do not launch the delay timer.
        /// </summary>
        public void Deserialize(JsonObject _data)
        {
            Stop();
            var completeQuests = _data.Get<JsonArray>("c");
            complete.Clear();
            if (completeQuests != null)
            {
                foreach (object questObject in completeQuests)
                {
                    QuestData quest = QuestDatabase.Instance[questObject.Cast(-1)];
                    if (quest != null)
                    {
                        complete.Add(quest);
                    }
                }
            }

            var property = _data.Get<JsonArray>("o");

            if (property != null)
            {
                var arr = new List<QuestData>(property.Count);
                for (int i = 0; i < property.Count; i++)
                {
                    QuestData quest = QuestDatabase.Instance[property[i].Cast(0)];
                    if (quest == null)
                    {
                        Debug.LogError("Failed to load custom quest order! Quest with id " + property[i].Cast(0) + " not found!");
                    }
                    else
                    {
                        arr.Add(quest);
                    }
                }

                customOrder = arr.ToArray();
            }
            else
            {
                customOrder = null;
            }

            queued.Clear();
            active.Clear();
            __savegames.Clear();
            var activeQuests = _data.Get<JsonArray>("s");
            if (activeQuests != null)
            {
                foreach (JsonObject activeQuest in activeQuests)
                {
                    QuestData quest = QuestDatabase.Instance[activeQuest.Get("_i", -1)];
                    if (quest == null || __savegames.ContainsKey(quest.id) || queued.Contains(quest))
                    {
                        continue;
                    }

                    queued.Enqueue(quest);
                    __savegames.Add(quest.id, activeQuest);
                }
            }
        }
    }
}
