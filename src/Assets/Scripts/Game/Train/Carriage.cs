/*
 * A train wagon that shows one railway request and settles it, either for the owning player or for
 * someone visiting a friend's or a bot's farm. Train creates each carriage and passes it a request
 * through Init. Init picks the animator state, stores TargetRequest and calls UpdateState, which
 * builds the help status (requestResult) from the active friend's gifts, the offline request IDs,
 * the helped IDs or a bot request. A tap runs Pay, which may deliver goods a friend sent and then
 * completes the request through Payment.Pay. The success callback of that payment marks the
 * request complete, raises OnComplete and runs Init again. Item and social events refresh the
 * bubble and the state while subscribed.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Carriage : MonoBehaviour, IEventSystemHandler, IClickable, IFriendHelpTarget {
    public Animator MyAnimator;
    
    /// <summary>
    /// Null means no pending request. Init assigns this field, and a successful payment clears it.
    /// </summary>
    [NonSerialized] public EntityRailway.Request TargetRequest;

    [SerializeField] private GameObject imageGold;
    [SerializeField] private BoatBubble bubble;

    [SerializeField] private RawImage friendIcon;
    [SerializeField] private GameObject defaultIcon;

    private const string CloseAnimName = "Vagon_closed_all";
    private const string OpenAnimName = "Vagon_open_all";
    private const string GoAnimName = "Vagon_on";
    private const string StopAnimName = "Vagon_open_baze";
    private const string GotovAnimName = "vagon_gotov";
    private const string CompleteRequestTag = "spend_resources";

    public Action<EntityRailway.Request> OnComplete;

    private Train train;
    public static Action<Carriage> OnApplyGift;

    /// <summary>
    /// Help status for this carriage. Sent means a friend has helped (friendHelps), Request means
    /// help was asked for (hasRequest), and null means there is no help data.
    /// </summary>
    private FriendGift requestResult;
    /// <summary>
    /// False while the open bubble and stop animation are showing. Init checks it to play a puff
    /// and clear the bubble before showing the carriage again.
    /// </summary>
    private bool _closed = true;

    /// <summary>
    /// Train sets this to the carriage's position in the train, and GetID combines it with the
    /// owner's ID.
    /// </summary>
    public int Index { get; set; }
    public Collider MyCollider { get; set; }
    public Train Train {
        get { return train; }
        set { train = value; }
    }

    private void Awake() {
        train = GetComponentInParent<Train>();
        MyCollider = GetComponent<Collider>();

        // These handlers are removed in OnDestroy. The items handler is attached elsewhere, and
        // OnDestroy also removes it in case it is still attached.
        SocialManager.SocialData.OnGlobalFriendUpdated += OnFriendsChanged;
        SocialManager.OnFriendsLoaded += SocialManager_OnFriendsLoaded;
    }

    protected void OnDestroy() {
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal -= ItemUpdate;

        SocialManager.SocialData.OnGlobalFriendUpdated -= OnFriendsChanged;
        SocialManager.OnFriendsLoaded -= SocialManager_OnFriendsLoaded;
    }

    private void SocialManager_OnFriendsLoaded(System.Collections.Generic.List<SocialManager.SocialData> pData) {
        UpdateState();
    }

    /// <summary>
    /// Go(false) does nothing, so stopping does not restore the bubble. Init or a tap has to do
    /// that.
    /// </summary>
    public void Go(bool isGoing) {
        if (!isGoing) return;

        Clear();
        MyAnimator.CrossFade(GoAnimName, 0);
    }

    private void RefreshBubbleView() {
        Clear();

        var item = TargetRequest.Item;
        bubble.Init(item, friendHelps);
    }

    /// <summary>
    /// Once the request is gone, the handler detaches itself so later item changes are ignored.
    /// </summary>
    private void ItemUpdate(Player p, int pid, int pcount, StatisticTag pStatisticTag) {
        if (TargetRequest == null) {
            Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal -= ItemUpdate;
            return;
        }

        RefreshBubbleView();
        // RefreshBubbleView called Clear, which removed this handler, so it is added back here to
        // keep a single subscription.
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal += ItemUpdate;
    }

    /// <summary>
    /// Hides the bubble and stops it from following item changes. Go, Init, SetDefaultState and
    /// Train.InitCarriages all use it.
    /// </summary>
    public void Clear() {
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal -= ItemUpdate;
        bubble.Active = false;
    }

    public GameObject simpleState; public GameObject friendsState; public GameObject friendsDone;

    void IClickable.OnTap() {
        // On another player's farm, a tap only counts when this carriage has a pending help
        // request.
        if (!Player.Active.IsCurrent() && !hasRequest) return;

        if (TargetRequest != null && TargetRequest.Item != null) {
            // An already completed request is paid again only if a help request is still pending.
            if (!TargetRequest.IsComplete || hasRequest)
                Pay();
            return;
        }

        if (!Player.Active.IsCurrent()) return;
        // A carriage with no request item lets only the owner collect the train's rewards.
        train.Owner.TakeRewards();
    }

    public void TakeReward() {
        MyAnimator.CrossFade(OpenAnimName, 0);
    }

    private void Pay() {
        // Goods a friend has sent are granted first, one AddItem per quest task, with no check.
        // ClearReq sets requestResult to null, so hasRequest becomes false and the code below goes
        // straight to CompleteRequest.
        if (friendHelps) {
            ClearReq();
            foreach (var task in TargetRequest.BaseQuest.tasks) {
                Player.Current.Items.AddItem(task.itemID, task.itemCount, train.gameObject, StatisticTag.FRIEND_REWARD, ProcessMethod.NoCheck);
            }

            OnApplyGift.Execute(this);
        }

        // A confirmation window is shown only to the owner, with a pending help request and items
        // the inventory reports it can remove. In every other case the request completes at once.
        if (Player.Active.IsCurrent() && hasRequest && Player.Current.Items.CanRemoveItem(TargetRequest.Item)) {
            var window = WindowBase.Open<UIConfirmAction>();
            window.Init(CompleteRequest, null, CompleteRequestTag);
        }
        else {
            CompleteRequest();
        }
    }

    private void CompleteRequest() {
        if(TargetRequest == null)
            return;
        
        // The request is captured so that both callbacks act on the request that was paid, even
        // after TargetRequest has been changed or cleared.
        var localRequest = TargetRequest;

        Payment.Pay(
            TargetRequest.Item, StatisticTag.REQUEST, () => {
                localRequest.IsComplete = true;

                // A visitor who pays is helping. The visitor triggers OnApplyGift, the server is
                // told unless the friend is a bot, the visitor receives the train help reward, and
                // the gift is marked Sent.
                if (!Player.Active.IsCurrent()) {
                    OnApplyGift.Execute(this);

                    if (SocialManager.ActiveFriend != null &&
                        !SocialManager.ActiveFriend.isBot) {
                        UsersMediator.ApplyGift(Player.Active.UserId, GetID(), false);
                    }

                    Player.Current.Items.AddItems(FireBaseSettings.TrainHelpReward.Rewards, gameObject,
                        StatisticTag.FRIEND_REWARD);
                    if (requestResult != null)
                        requestResult.State = RequestState.Sent;
                }
                else ClearReq();

                if (OnComplete != null) {
                    OnComplete(localRequest);
                }
                
                // Init runs again with the completed request to update the animation and the gold
                // image. TargetRequest is set to null afterwards, which overrides anything Init
                // stored.
                Init(localRequest);
                TargetRequest = null;
            }, () => {
                // On failure, only the owner refreshes the help indicators.
                if (Player.Active.IsCurrent()) UpdateState();
            }, train == null ? null : train.gameObject
            , (Player.Active.IsCurrent() && FireBaseSettings.Instance.PostIsBuilt ? this : null)
            , localRequest.BaseQuest, requestResult != null ? requestResult.State : RequestState.None);
    }

    public void Init(EntityRailway.Request _request) {
        // When the owner has completed every request, the carriage shows the gold image and the
        // ready animation (only if the train is available) and then returns at the check below
        // without storing the request.
        if (train.Owner.IsAllCompleted() && Player.Active.IsCurrent()) {
            if (Train.available) {
                MyAnimator.CrossFade(GotovAnimName, 0);
                imageGold.SetActive(true);
            }
        }
        else {
            imageGold.SetActive(false);

            if (Train.available && Player.Active.IsCurrent() &&
                _request != null && !_request.IsComplete) {
                MyAnimator.CrossFade(StopAnimName, 0);
            }
        }

        // An open carriage gets a puff effect and a cleared bubble before it is shown again.
        if (!_closed) {
            ClickerObjectBase.PlayPuff(transform.position, "Puff");
            Clear();
        }

        // In these cases TargetRequest keeps its previous value.
        if (!Train.Owner.EntityRailway.IsAvailible || _request == null ||
            (Train.Owner.IsAllCompleted() && Player.Active.IsCurrent())) return;

        TargetRequest = _request;

        FireBaseSettings.Instance.CreateBotTrainGift(this);
        UpdateState();
        // For the owner, an unfinished request is shown only while the train is available, and
        // only when it has an item. Showing it means a bubble, an item subscription and the stop
        // animation.
        if (Player.Active.IsCurrent() && !TargetRequest.IsComplete) {
            if (!Train.available) return;

            if (TargetRequest.Item != null) {
                RefreshBubbleView();

                Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal += ItemUpdate;

                _closed = false;
                MyAnimator.CrossFade(StopAnimName, 0);
            }
        }
        else {
            // A visitor who sees a pending help request leaves the carriage in the state
            // StateChanged gave it. Every other case closes it.
            if(!Player.Active.IsCurrent() && hasRequest) return;
            
            MyAnimator.CrossFade(CloseAnimName, 0);
            _closed = true;
        }
    }

    /// <summary>
    /// Used when UpdateState finds no help data. The owner only gets the bubble animation if a
    /// friend has helped, and a visitor sees the carriage closed.
    /// </summary>
    private void SetDefaultState() {
        if (Player.Active.IsCurrent()) {
            if (friendHelps)
                bubble.ForcePlayAnimation();
        }
        else {
            MyAnimator.CrossFade(CloseAnimName, 0);
            Clear();
            _closed = true;
        }
    }

    public void Load() {
        // A completed request is shown again through Init. Otherwise the carriage is just
        // activated.
        if (TargetRequest != null && TargetRequest.IsComplete) {
            Init(TargetRequest);
            return;
        }

        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public string GetID() {
        // For example, owner ID 7 and Index 2 give "7_2". The help requests are stored under this
        // key.
        return train.Owner.ID + "_" + Index;
    }

    public bool HasFriendRequest() {
        FriendGift requestData = null;
        if (SocialManager.ActiveFriend != null) {
            requestData = SocialManager.ActiveFriend.FindGift(GetID());
        }

        // && binds tighter than ||, so this is true for a friend gift in the Request state, or for
        // an ID in the offline request list.
        return requestData != null && requestData.State == RequestState.Request ||
               FireBaseSettings.Instance.OfflineRequests.Contains(GetID());
    }

    public void UpdateState() {
        // All three indicators start in the plain state, and StateChanged may switch them
        // afterwards.
        simpleState.SetActive(true);
        friendsState.SetActive(false);
        friendsDone.SetActive(false);

        //friend help request State
        var friendRequest = SocialManager.ActiveFriend;
        if (friendRequest != null) {
            // Without an active friend, the requestResult from the previous run is kept.
            requestResult = friendRequest.FindGift(GetID());
        }

        if (TargetRequest != null) {
            if (Player.Active.IsCurrent()) {
                // For the owner, a missing gift or one in the None state is replaced by a new one,
                // which is marked Request if this ID is waiting in the offline list.
                if (requestResult == null || requestResult.State == RequestState.None) {
                    requestResult = new FriendGift();
                    if (FireBaseSettings.Instance.OfflineRequests != null &&
                        FireBaseSettings.Instance.OfflineRequests.Find(x => x == GetID()) != null) {
                        requestResult.State = RequestState.Request;
                    }
                }
                else if (requestResult == null || requestResult.State != RequestState.Sent) {
                    // An existing gift that is not Sent becomes a Sent gift from
                    // SocialManager.james when this carriage is in the helped list.
                    if (FireBaseSettings.Instance.HelpedCarriageIDs.Contains(GetID()))
                        requestResult = new FriendGift() {
                            Sender = SocialManager.james.FaceBookID
                            , State = RequestState.Sent
                        };
                }
            }
            else if (friendRequest != null && friendRequest.isBot) {
                // When visiting a bot, the help status comes from FireBaseSettings.
                requestResult = FireBaseSettings.Instance.GetBotTrainRequest(this);
            }
        }

        if (requestResult == null) {
            SetDefaultState();
        }
        else {
            StateChanged(requestResult);
        }
    }

    public void StateChanged(FriendGift pState) {
        requestResult = pState;
        // A visitor who sees a pending help request with items takes the first item as the
        // carriage's request item and opens the carriage if the train is available.
        if (!Player.Active.IsCurrent() && requestResult.State == RequestState.Request &&
            TargetRequest != null && requestResult.Items != null) {
            //Apply request item
            TargetRequest.Item = requestResult.Items.First(null);
            if (Train != null && Train.available && TargetRequest.Item != null) {
                RefreshBubbleView();
                
                Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal += ItemUpdate;
                _closed = false;
                MyAnimator.CrossFade(OpenAnimName, 0);
            }
        }

      
        if (Player.Active.IsCurrent()) {
            // For the owner, None shows only the plain indicator, Request shows the friends
            // indicator, and Sent shows both the friends indicator and the done indicator.
            friendsState.SetActive(pState.State != RequestState.None);
            friendsDone.SetActive(pState.State == RequestState.Sent);
            simpleState.SetActive(pState.State == RequestState.None);
            
            friendIcon.gameObject.SetActive(false);
            defaultIcon.gameObject.SetActive(true);
            
            // A friend's photo loads asynchronously, and the default icon stays until it arrives.
            // A sender missing from the friends list keeps the default icon.
            if (pState.Sender != SocialManager.james.FaceBookID) {
                var master = SocialManager.friends.Find(x => x.FaceBookID == pState.Sender);
                if (master != null) {
                    SocialManager.instance.LoadIcon(master, photo => {
                        friendIcon.gameObject.SetActive(true);
                        defaultIcon.gameObject.SetActive(false);
                        friendIcon.texture = photo;
                    });
                }
            }
            else {
                friendIcon.gameObject.SetActive(true);
                defaultIcon.gameObject.SetActive(false);
                friendIcon.texture = UIFriendsInterface.JamesTexture;
            }

            if (friendHelps)
                bubble.ForcePlayAnimation();
        }
        else {
            friendIcon.gameObject.SetActive(false);
            defaultIcon.gameObject.SetActive(true);
            // A visitor sees the plain indicator only while help is requested.
            simpleState.SetActive(pState.State == RequestState.Request);
        }
    }

    // called on request state changed
    private void OnFriendsChanged(SocialManager.SocialData pFriend, string pKey, ChangeState _state) {
        // Updates about any friend other than the active one are ignored. A null friend still
        // passes.
        if (pFriend != null && (SocialManager.ActiveFriend == null || !SocialManager.ActiveFriend.Equals(pFriend)))
            return;

        // Only a null or empty key, or the "gifts" key, triggers a refresh.
        if (!string.IsNullOrEmpty(pKey) && pKey != "gifts") return;
        UpdateState();
    }

    private void ClearReq() {
        // The request is dropped both locally and through UsersMediator, and clearing
        // requestResult also ends friendHelps and hasRequest.
        FireBaseSettings.Instance.OfflineRequests.Remove(GetID());
        requestResult = null;
        UsersMediator.ClearRequest(GetID());
    }

    private bool friendHelps {
        get { return requestResult != null && requestResult.State == RequestState.Sent; }
    }

    private bool hasRequest {
        get { return requestResult != null && requestResult.State == RequestState.Request; }
    }
}
