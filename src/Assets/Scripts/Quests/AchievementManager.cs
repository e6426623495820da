/*
 * Singleton MonoBehaviour that, on Awake, subscribes each configured Achievement to the game event
 * matching its actionType. Each handler calls SubmitProgress or SubmitProgressInTime, or sets
 * progress directly, and calls Notification when a goal may have been reached. Notification picks
 * the highest level among achievements that are done but not yet rewarded and shows an icon
 * bubble, a shine and an animation over the achievement building, or hides them when none
 * qualifies. The building view is found through entity visibility events. While the building is
 * still an EntityBuilder, notifications are held back until its final click plus five seconds.
 * Every subscription adds an unsubscribe closure that OnDestroy runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;

namespace Mimenia.SDK.Quests
{
    public class AchievementManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake. Achievement and AchievementSaveData reach the manager only through
        /// this field.
        /// </summary>
        public static AchievementManager Instance;
        [Tooltip("Бабл нотификации об ачивке")] [SerializeField] private IconBubble iconPrefab;
        [Tooltip("Здание, к которому привязана ачивка")] [SerializeField] private EntityData achievementBuildingData;
        [Tooltip("Анимация бабла нотификации")] [SerializeField] private AnimationClip notificationClip;
        /// <summary>
        /// Minimum player level for the achievement building. Notification shows nothing while the
        /// current player is below it.
        /// </summary>
        public int AppearLevel { get { return EntityHelper.MinLevel(achievementBuildingData); } }
        /// <summary>
        /// Indexed by achievement level. A level with no sprite gets no icon but still gets the
        /// shine and the animation.
        /// </summary>
        [Tooltip("Спрайты состояния ачивки")] [SerializeField]
        private Sprite[] achievementsIcons = new Sprite[0];
        public EntityView AchievementBuildingView { get; set; }
        /// <summary>
        /// Created once and reused. After Destroy, Unity's == null reports true, so the next bubble
        /// creates it again.
        /// </summary>
        private Transform _shine;
        [Tooltip("Список ачивок")] [SerializeField] private List<Achievement> achivements;
        /// <summary>
        /// Creates the list lazily so callers never receive null.
        /// </summary>
        public List<Achievement> Achivements { get { if (achivements == null) { achivements = new List<Achievement>(); } return achivements; } set { achivements = value; } }

        /// <summary>
        /// Stays false between placing the building box and five seconds after its final click.
        /// Notification returns early during that time.
        /// </summary>
        private bool buildingIsComplete = true;
        /// <summary>
        /// One closure per subscription made in SetupAchievement, so OnDestroy can detach each
        /// handler from the static events.
        /// </summary>
        private readonly List<Action> unsubscribers = new List<Action>();

        protected void Awake()
        {
            // Set before subscribing, because the handlers and AchievementSaveData read Instance.
            Instance = this;
            SetupAchievements();
            Mimenia.SDK.Entities.EntityBase.OnEntityVisibility += OnEntityViewEnabled;
        }

        private void OnEntityViewEnabled(EntityView entityView, bool b)
        {
            // Reacts only to the entity whose data id matches the achievement building. Every
            // other entity is ignored.
            if (entityView.Entity.EntityData.id == achievementBuildingData.id)
            {
                AchievementBuildingView = entityView;
            }
            else
            {
                return;
            }
            // When visiting another player, their building is treated as finished and the bubble
            // is shown at once.
            if (!Player.Active.IsCurrent())
            {
                Notification();
                return;
            }
            if (AchievementBuildingView == null)
            {
                EntityBuilder.OnGlobalPlaced += EntityBuilder_OnGlobalPlaced;
            }
            else if (AchievementBuildingView.Entity is EntityBuilder)
            {
                buildingIsComplete = false;
                (AchievementBuildingView.Entity as EntityBuilder).OnFinalClick += achievementBuilding_OnBoxOpen;
            }
            else
            {
                Notification();
            }
        }

        private void EntityBuilder_OnGlobalPlaced(EntityBuilder entityBuilder)
        {
            // Ignores placements of any other entity. After the first matching placement the
            // handler detaches itself, so it runs only once.
            if (entityBuilder.EntityID != achievementBuildingData.id)
            {
                return;
            }
            EntityBuilder.OnGlobalPlaced -= EntityBuilder_OnGlobalPlaced;
            buildingIsComplete = false;
            entityBuilder.OnFinalClick += achievementBuilding_OnBoxOpen;
        }

        /// <summary>
        /// Detaches right after the click so the delayed notification is started a single time.
        /// </summary>
        private void achievementBuilding_OnBoxOpen()
        {
            EntityBuilder entityBuilder = AchievementBuildingView.Entity as EntityBuilder;
            if (entityBuilder != null)
            {
                entityBuilder.OnFinalClick -= achievementBuilding_OnBoxOpen;
                StartCoroutine(WaitAndNotify());
            }
        }

        private IEnumerator WaitAndNotify()
        {
            // Fixed five-second delay before the bubble is allowed to appear.
            yield return new WaitForSeconds(5f);
            buildingIsComplete = true;
            Notification();
        }

        private void SetupAchievements()
        {
            foreach (var achievement in Achivements)
            {
                // Skips null entries in the serialized list.
                if (achievement == null) { continue; }
                SetupAchievement(achievement);
            }
        }

        /// <summary>
        /// Each case builds a closure that captures achievementData, subscribes it to one event and
        /// records a matching unsubscribe. In the cases that count submissions, a positive
        /// achievementTime routes progress through the timed window; otherwise it is added
        /// permanently.
        /// </summary>
        private void SetupAchievement(Achievement achievementData)
        {
            switch (achievementData.actionType)
            {
                case AchievementType.Collect:
                    PlayerItemsHandler handler = null;
                    handler = (int id, int count, StatisticTag pStatisticTag) =>
                    {
                        // Counts only the listed item ids and only gains: a count of 3 adds 3
                        // progress, while zero or negative changes are ignored.
                        if (!achievementData.itemIds.Contains(id) || count <= 0) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime(count) : 
                            achievementData.SubmitProgress(count);
                        if (done) { Notification(); }
                    };
                    // The item collection is captured once, so the unsubscriber detaches from the
                    // same object it subscribed to.
                    var collectItems = Player.Current.Items;
                    collectItems.ItemsUpdatedEvent -= handler;
                    collectItems.ItemsUpdatedEvent += handler;
                    unsubscribers.Add(() => collectItems.ItemsUpdatedEvent -= handler);
                    break;
                case AchievementType.Fulfill:
                    Action<QuestType> completeQuestType = null;
                    completeQuestType = (QuestType questType) =>
                    {
                        // One progress point for each completed quest of the configured type.
                        if (achievementData.questTypeNeeded != questType) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    QuestManagerBasic.OnCompleteQuestType -= completeQuestType;
                    QuestManagerBasic.OnCompleteQuestType += completeQuestType;
                    unsubscribers.Add(() => QuestManagerBasic.OnCompleteQuestType -= completeQuestType);
                    break;
                case AchievementType.Destroy:
                    Func<EntityCollectable, bool, bool> destroy = null;
                    destroy = (EntityCollectable c, bool b) =>
                    {
                        // Entities in other categories are skipped. The handler returns true in
                        // every case.
                        if (!achievementData.EntityCategory.Contains(c.EntityData.Category)) { return true; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                        return true;
                    };
                    EntityCollectable.OnCollect -= destroy;
                    EntityCollectable.OnCollect += destroy;
                    unsubscribers.Add(() => EntityCollectable.OnCollect -= destroy);
                    break;
                case AchievementType.Population:
                    Action<Population> stats = null;
                    stats = (Population p) =>
                    {
                        // Progress is replaced by the population value rather than added to, so it
                        // can also fall.
                        achievementData.progress = p.Value;
                        if (achievementData.progress >= achievementData.maxProgress) { Notification(); }
                    };
                    Population.OnValuesGlobalChanged -= stats;
                    Population.OnValuesGlobalChanged += stats;
                    unsubscribers.Add(() => Population.OnValuesGlobalChanged -= stats);
                    break;
                case AchievementType.Build:
                    Action<EntityBase, bool> build = null;
                    build = (EntityBase entityBase, bool isSuccess) =>
                    {
                        if (!isSuccess) { return; }
                        if (!achievementData.EntityCategory.Contains(entityBase.EntityData.Category)) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    EntityBuilder.OnGlobalBuilt -= build;
                    EntityBuilder.OnGlobalBuilt += build;
                    unsubscribers.Add(() => EntityBuilder.OnGlobalBuilt -= build);
                    break;
                case AchievementType.SpendOn:
                    Action<EntityBuilder, bool> spend = null;
                    spend = (EntityBuilder entityBuilder, bool isSuccess) =>
                    {
                        if (!isSuccess) { return; }
                        if (!achievementData.EntityCategory.Contains(entityBuilder.EntityData.Category)) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime(entityBuilder.Pack.price) : 
                            achievementData.SubmitProgress(entityBuilder.Pack.price);
                        if (done) { Notification(); }
                    };
                    EntityBuilder.OnGlobalConfirm -= spend;
                    EntityBuilder.OnGlobalConfirm += spend;
                    unsubscribers.Add(() => EntityBuilder.OnGlobalConfirm -= spend);
                    break;
                case AchievementType.Produce:
                    Action<ComponentJobQueueData, EntityDrop> produce = delegate (ComponentJobQueueData jobData, EntityDrop entityDrop)
                    {
                        if (!achievementData.EntityCategory.Contains(jobData.Entity.EntityData.Category)) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime(entityDrop.Count) : 
                            achievementData.SubmitProgress(entityDrop.Count);
                        if (done) { Notification(); }
                    };
                    ComponentJobQueueData.OnGlobalDropClaimed -= produce;
                    ComponentJobQueueData.OnGlobalDropClaimed += produce;
                    unsubscribers.Add(() => ComponentJobQueueData.OnGlobalDropClaimed -= produce);
                    break;
                case AchievementType.DayCount:
                    Action<Player, bool> dayCount = delegate (Player player, bool notification)
                    {
                        // Adds at most one per player load, and only while the in-game day count
                        // is ahead of progress. With DayInGame 5 and progress 3, progress becomes
                        // 4; loading again when both are equal adds nothing.
                        if (UIDailyBonus.Instance.DayInGame <= achievementData.progress)
                        {
                            return;
                        }
                        bool done = achievementData.SubmitProgress();
                        if (done)
                        {
                            Notification();
                        }
                    };
                    Player.OnAfterLoaded -= dayCount;
                    Player.OnAfterLoaded += dayCount;
                    unsubscribers.Add(() => Player.OnAfterLoaded -= dayCount);
                    break;
                case AchievementType.Friend:
                    Action<List<SocialManager.SocialData>> friend = delegate (List<SocialManager.SocialData> socialData)
                    {
                        // Progress only grows to match the friends count and never drops when the
                        // list shrinks.
                        if (socialData.Count <= achievementData.progress)
                        {
                            return;
                        }
                        achievementData.progress = socialData.Count;
                        // Notifies only when a real goal exists, using the same rule as
                        // SubmitProgress.
                        if (achievementData.maxProgress > 0 && achievementData.progress >= achievementData.maxProgress)
                        {
                            Notification();
                        }
                    };
                    SocialManager.OnFriendsLoaded -= friend;
                    SocialManager.OnFriendsLoaded += friend;
                    unsubscribers.Add(() => SocialManager.OnFriendsLoaded -= friend);
                    break;
                case AchievementType.StartJob:
                    Action<EntityProducer> startJob = delegate (EntityProducer entityProducer)
                    {
                        if (!achievementData.EntityCategory.Contains(entityProducer.EntityData.Category))
                        {
                            return;
                        }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    EntityProducer.OnStart -= startJob;
                    EntityProducer.OnStart += startJob;
                    unsubscribers.Add(() => EntityProducer.OnStart -= startJob);
                    break;
                case AchievementType.ExpandArea:
                    Action<Area> expandArea = delegate (Area area)
                    {
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    Area.OnTimerEnd -= expandArea;
                    Area.OnTimerEnd += expandArea;
                    unsubscribers.Add(() => Area.OnTimerEnd -= expandArea);
                    break;
                case AchievementType.HelpTrain:
                    Action<Carriage> helpTrain = delegate (Carriage w)
                    {
                        // Counts help only while the active player is the current one.
                        if (!Player.Active.IsCurrent())
                        {
                            return;
                        }
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    Carriage.OnApplyGift -= helpTrain;
                    Carriage.OnApplyGift += helpTrain;
                    unsubscribers.Add(() => Carriage.OnApplyGift -= helpTrain);
                    break;
                case AchievementType.Casino:
                    Action casino = delegate ()
                    {
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime() : 
                            achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    };
                    UIRoulette.OnRolled -= casino;
                    UIRoulette.OnRolled += casino;
                    unsubscribers.Add(() => UIRoulette.OnRolled -= casino);
                    break;
                case AchievementType.Spend:
                    PlayerItemsHandler spendHandler = new PlayerItemsHandler((int a, int b, StatisticTag c) =>
                    {
                        // Any negative item change counts as one, whatever the item id or the
                        // amount spent.
                        if (b >= 0) { return; }
                        bool done = achievementData.achievementTime > 0 ? 
                             achievementData.SubmitProgressInTime() : 
                             achievementData.SubmitProgress();
                        if (done) { Notification(); }
                    });
                    var spendItems = Player.Current.Items;
                    spendItems.ItemsUpdatedEvent -= spendHandler;
                    spendItems.ItemsUpdatedEvent += spendHandler;
                    unsubscribers.Add(() => spendItems.ItemsUpdatedEvent -= spendHandler);
                    break;
                case AchievementType.Road:
                    Action<int> onRoadBuilt = delegate (int tileCount)
                    {
                        bool done = achievementData.achievementTime > 0 ? 
                            achievementData.SubmitProgressInTime(tileCount) : 
                            achievementData.SubmitProgress(tileCount);
                        if (done) { Notification(); }
                    };
                    EntityRoadBuilder.OnBuyed -= onRoadBuilt;
                    EntityRoadBuilder.OnBuyed += onRoadBuilt;
                    unsubscribers.Add(() => EntityRoadBuilder.OnBuyed -= onRoadBuilt);
                    break;
                // Types without a case here get no subscription and never progress through events.
                default:
                    break;
            }
        }

        public void Notification(Player dummy = null)
        {
            // Returns early below the building's level, before the building view is known, or
            // while the building box is unopened.
            if (AppearLevel > Player.Current.level || AchievementBuildingView == null)
            {
                return;
            }
            if (!buildingIsComplete)
            {
                return;
            }
            // When visiting another player, the first achievement's last tier index chooses the
            // icon. With an empty list the loop below finds nothing and hides the bubble.
            if (!Player.Active.IsCurrent())
            {
                if (Achivements != null && Achivements.Count > 0)
                {
                    Achievement achievement = Achivements.First();
                    ShowAchievementBubble(achievement.levels.Count - 1);
                    return;
                }
            }
            // Stays -1 when no achievement qualifies, which makes ShowAchievementBubble hide
            // everything. For example, if A is done at level 0, B is done at level 2 and C is not
            // done at level 3, the result is 2.
            int bestAchievementLevel = -1;

            for (int i = 0; i < Achivements.Count; i++)
            {
                Achievement line = Achivements[i];
                if (line.RewardDone) { continue; }
                if (!line.done) { continue; }
                bestAchievementLevel = Mathf.Max(bestAchievementLevel, line.level);
            }
            ShowAchievementBubble(bestAchievementLevel);
        }

        private void ShowAchievementBubble(int bestAchievementLevel)
        {
            if (bestAchievementLevel > -1)
            {
                // Clears any earlier bubble so only one icon is shown at a time.
                Bubbles.Hide(AchievementBuildingView.BubbleNode);
                if (achievementsIcons.IsInRange(bestAchievementLevel))
                {
                    IconBubble icon = iconPrefab != null
                        ? (IconBubble)Bubbles.BPrefab(iconPrefab.gameObject)
                        : (IconBubble)Bubbles.BCustom((Sprite)null);
                    // Tapping the icon opens the achievements window.
                    icon.Set(achievementsIcons[bestAchievementLevel], () => GUIManager.Instance.OpenWindow<UIAchievementInterface>(), false);
                    Bubbles.ShowCustom(AchievementBuildingView.BubbleNode, 1f, icon);
                }
                if (_shine == null)
                {
                    _shine = Instantiate(Bubbles.GetShine());
                    _shine.SetParent(AchievementBuildingView.BubbleNode);
                    _shine.localScale = new Vector3(5f, 4f, 1f);
                    _shine.localPosition = new Vector3(0f, -0.3f, 0f);
                    _shine.rotation = new Quaternion(0, 0, 0, 0);
                }
                _shine.gameObject.SetActive(true);

                GameObject animationContainer = AchievementBuildingView.gameObject;
                Animation animation = animationContainer.GetComponent<Animation>();
                if (animation == null)
                {
                    animation = animationContainer.AddComponent<Animation>();
                }
                // The clip is added to the building's Animation component and cross-faded each
                // time the bubble is shown, with autoplay turned off so it plays only here.
                animation.AddClip(notificationClip, notificationClip.name);
                animation.playAutomatically = false;
                AnimationState animationState = animation[notificationClip.name];
                animationState.enabled = true;
                animation.CrossFade(notificationClip.name);
            }
            else
            {
                // With nothing to claim, the shine is destroyed, the bubbles are hidden and the
                // animation component is disabled.
                if (_shine != null) { Destroy(_shine.gameObject); }
                Bubbles.Hide(AchievementBuildingView.Transform);
                GameObject animationContainer = AchievementBuildingView.gameObject;
                Animation animation = animationContainer.GetComponent<Animation>();
                if (animation != null) { animation.enabled = false; }
            }
        }

        protected void OnDestroy()
        {
            // The events are static, so without detaching they would keep calling into a destroyed
            // manager.
            Mimenia.SDK.Entities.EntityBase.OnEntityVisibility -= OnEntityViewEnabled;
            EntityBuilder.OnGlobalPlaced -= EntityBuilder_OnGlobalPlaced;
            Player.OnLevelUp -= Notification;
            // Runs every unsubscriber recorded in SetupAchievement, then clears the list so it
            // cannot run twice.
            foreach (Action unsubscribe in unsubscribers) { unsubscribe(); }
            unsubscribers.Clear();
            if (AchievementBuildingView != null)
            {
                EntityBuilder entityBuilder = AchievementBuildingView.Entity as EntityBuilder;
                if (entityBuilder != null)
                {
                    entityBuilder.OnFinalClick -= achievementBuilding_OnBoxOpen;
                }
            }
        }
    }
}
