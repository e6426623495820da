/*
 * Drives the dock's steamship view. Init binds it to the port entity and waits for the player to
 * finish loading; then it subscribes to the port's reward event and places the ship at the first
 * point of its path. The reward box shows only when the port's arrival time has passed, all its
 * tasks are complete and the reward is not yet collected. A tap forwards selection to the port
 * once the ship is available and the port is unlocked. PathBegin and PathDone switch the animator,
 * waves and wiggle between travelling and docked states, and SpeedUp jumps the ship ahead on its
 * path at a faster speed.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;

public class Steamship : Vehicle, IEventSystemHandler, IEntityView, IClickable {

    /// <summary>
    /// Set in Awake to the most recently awakened ship; PathDone returns early while it is null.
    /// </summary>
    public static Steamship instance;

    [SerializeField] private BezierPath pathLocked;

    public float defaultSpeed = 5f;
    public float speedUpSpeed = 10f;
    
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject waves;
    
    private EntityPort port;

    protected virtual EntityPort Port { get { return port; } set { port = value; } }

    public GameObject RewardBox;

    private void InitBoxes() {
        // Reads the port from the current player's entities, not from the Port field that Init
        // sets.
        EntityPort port = Player.Current.Entities.GetEntity<EntityPort>();
        RewardBox.SetActive(port.NextArriveTime <= Clocks.time && port.IsAllCompleted() && port.IsCollected == false);
    }

    public override bool unlocked {
        get { return Port.IsAvailible; }
    }

    protected override void Awake() {
        base.Awake();
        instance = this;
    }

    protected override void Start() {
        
    }

    public void Init(EntityBase _base, EntityData _data) {
        if (_base == null) {
            return;
        }
        
        Port = _base as EntityPort;
        
        if (!Player.Current.Loaded) {
            // The handler unsubscribes itself, so it runs once per Init; if the player is already
            // loaded it is called directly instead.
            Player.OnAfterLoaded += PlayerOnOnAfterLoaded;
        }
        else {
            PlayerOnOnAfterLoaded(Player.Current, true);
        }
    }

    protected void OnDestroy() {
        Port = null;
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
    }

    private void PlayerOnOnAfterLoaded(Player player, bool b) {
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
        Port.OnRewardTaken += InitBoxes;
        transform.position = path[0];
    }

    public void PreviewShip() {
        transform.position = pathLocked[0];
        speed = 3;
        StartCoroutine("StartPathRoutine", pathLocked.nodes);
        StartCoroutine(FollowShip());
    }

    private System.Collections.IEnumerator FollowShip() {
        yield return new WaitForSeconds(2.5f);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.MEDIUM);
        GameCamera.instance.Follow(transform);
    }
    
    public void OnTap() {
        if (!Player.Active.IsCurrent() || Port == null) {
            return;
        }

        if (!available || !unlocked) {
            return;
        }
        
        Port.OnSelect(Mimenia.SDK.Player.Current.IsCurrent());
    }

    protected override void PathBegin() {
        ToggleWiggle(false);
        ToggleTilt(false);
        waves.SetActive(false);
        animator.CrossFade("On", 0);
        base.PathBegin();
        InitBoxes();
    }

    protected override void PathDone() {
        if (instance == null) {
            return;
        }
        waves.SetActive(true);
        animator.CrossFade("Off", 0);
        speed = defaultSpeed;
        ToggleWiggle(true);
        // The ship counts as docked only when it stops within about 0.22 units of the last path
        // node (squared distance under 0.05); otherwise the path direction flags are reset.
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).sqrMagnitude < 0.05f;
        if (available == false) {
            IsGoingBack = false;
            IsPathReversed = false;
        }
        else {
            OnReturn();
            collider.enabled = true;
        }
    }

    public override void OnReturn() {
        base.OnReturn();
        InitBoxes();
    }
    
    public void SpeedUp(EventHandler onReturn = null) {
        speed = speedUpSpeed;
        // Starts from the third path node rather than the first, and Summon is given the same
        // index 2.
        gameObject.transform.position = path.nodes[2].position;
        Summon(onReturn, 2);
        ReturnTime = -1;
    }

    protected override void OnDisable() {
        Port.OnRewardTaken -= InitBoxes;
        base.onReturn -= onReturnOnce;
    }
}
