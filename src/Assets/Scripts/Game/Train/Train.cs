/*
 * Moves a train along Bezier paths and keeps a list of Carriage objects in step with the requests
 * of its EntityTrain owner. Init binds the owner and hooks its OnGenerate event to UpdateWagons.
 * On player load, OnLoad builds the wagons, hands them requests and places the train at the start
 * of a path. SummonTrain and SendTrain set the direction, speed and route through the Vehicle
 * base's Set. PathBegin shows the train and the carriages and turns off carriage clicks. PathDone
 * sets available from the direction and then either turns the clicks back on or hides everything.
 * UpdateWagons also keeps the Reactors array matching the carriages' IVehicleMoveReactor
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
/// <summary>
/// Управляет поездом
/// </summary>
using UnityEngine;
using UnityEngine.EventSystems;

public class Train : Vehicle, IEventSystemHandler, IEntityView, IClickable {
    public const string locale_key = "train";
    [SerializeField] private Carriage wagonPrefab;

    [SerializeField] private GameObject trainObject;

    public Animator myAnimator;

    [SerializeField] private BezierPath path2;
    [SerializeField] private BezierPath pathSpeedUp;
    [SerializeField] private BezierPath pathLocked;

    [SerializeField] private ParticleSystem smokeAnim;

    [System.NonSerialized]
    public EntityTrain Owner;

    /// <summary>
    /// Carriage i is placed i times this offset from the prefab. For example, carriage 3 sits 6
    /// units along -X.
    /// </summary>
    private readonly Vector3 wagonOffset = new Vector3(-2f, 0f, 0f);

    [SerializeField, Tooltip("Обычная скорость")] private float defaultSpeed = 1f;
    [SerializeField, Tooltip("Скорость при возвращении за кристаллы")] private float speedUpSpeed = 0.5f;
    public override bool unlocked {
        get {
            return Owner != null && Owner.IsBought;
        }
    }

    /// <summary>
    /// OnLoad treats a positive value as a reason to place the train at the start of its path.
    /// </summary>
    private long cooldown {
        get {
            return Owner.NextArriveTime;
        }
    }

    [System.NonSerialized]
    public List<Carriage> Carriages = new List<Carriage>();

    public void Init(EntityBase _base, EntityData _data) {
        Owner = _base as EntityTrain;
        if (Owner != null) {
            Owner.OnGenerate += UpdateWagons;
        }
    }

    /// <summary>
    /// This override is empty and does not call base, so the Vehicle Start logic does not run for
    /// trains.
    /// </summary>
    protected override void Start() {
    }

    private void OnLoad(Player p, bool isFirst) {
        if (Owner == null) return;

        ToggleWiggle(false);

        UpdateWagons();
        LoadCarriages();

        if (Owner.EntityRailway.IsAvailible) {
            // With the railway open, a train that is locked or still waiting starts at the
            // beginning of the path. Otherwise it keeps its current position.
            if (!unlocked || cooldown > 0) {
                transform.position = path[0];
            }
        }
        else {
            // A closed railway puts the train at the start of the locked path, heading back, and
            // does not load anything further.
            transform.position = pathLocked[0];
            IsGoingBack = true;

            Set(pathLocked.nodes);
            return;
        }
    }

    public void UpdateWagons() {
        // The owner gets one wagon per request, while a visitor uses the owner's
        // CarriageCount.Right.
        int requestCount = Player.Active.IsCurrent() ? Owner.Requests.Length : Owner.CarriageCount.Right;
        if (Carriages.Count < requestCount) {
            var tmpReactors = Reactors.ToList();
            for (int i = Carriages.Count; i < requestCount; i++) {
                // The prefab is inactive, so the copy is inactive too. Activating it runs
                // Carriage.Awake, which sets MyCollider, and the carriage is then hidden until the
                // train departs.
                var wagonObj = Object.Instantiate(wagonPrefab.gameObject);
                var carriage = wagonObj.GetComponent<Carriage>();

                carriage.Train = this;
                carriage.Index = i;

                var wagonTransform = carriage.transform;
                wagonTransform.SetParent(wagonPrefab.transform.parent, false);
                wagonTransform.position = wagonPrefab.transform.position + wagonOffset * i;

                wagonObj.SetActive(true);
                carriage.gameObject.SetActive(false);

                Carriages.Add(carriage);

                // This runs on every pass, after Awake, so each new carriage's collider matches
                // whether the train is at the station.
                SetCarriegesCollider(available);
                if (Player.Active.IsCurrent()) {
                    carriage.OnComplete += Owner.OnComplete;
                }

                tmpReactors.AddRange(carriage.GetComponentsInChildren<IVehicleMoveReactor>(true));
            }

            Reactors = tmpReactors.ToArray();
        }
        else {
            // Reactors belonging to the last carriage are removed from the array before it is
            // destroyed, so movement events do not reach it.
            while (Carriages.Count > requestCount)
            {
                var removedReactors = Carriages.Last().GetComponentsInChildren<IVehicleMoveReactor>(true);
                Reactors = Reactors.Where(r => !removedReactors.Contains(r)).ToArray();
                Object.Destroy(Carriages.Last().gameObject);
                Carriages.Remove(Carriages.Last());
            }

            List<IVehicleMoveReactor> tmpReactors = Reactors.ToList();
            for (int i = tmpReactors.Count - 1; i >= 0; i--) {
                if (tmpReactors[i] == null) {
                    tmpReactors.RemoveAt(i);
                }
            }

            Reactors = tmpReactors.ToArray();
        }

        // Every carriage gets a request. A missing or null request is replaced by a new empty
        // Request.
        for (int i = Carriages.Count - 1; i >= 0; i--) {
            var carriage = Carriages[i];

            EntityRailway.Request request;
            if (i < Owner.Requests.Length)
            {
                request = Owner.Requests[i] ?? new EntityRailway.Request();
            } else {
                request = new EntityRailway.Request();
            }

            carriage.Init(request);
        }
    }

    public override void OnReturn() {
        base.OnReturn();

        AudioController.Play(locale_key, transform);
    }

    protected override void Awake() {
        base.Awake();

        Player.OnAfterLoaded += OnLoad;
        trainObject.SetActive(false);
        wagonPrefab.gameObject.SetActive(false);

        Carriages = new List<Carriage>();
    }

    protected void OnDestroy() {
        Player.OnAfterLoaded -= OnLoad;

        if (Owner != null) {
            Owner.OnGenerate -= UpdateWagons;
            Owner.Unsuscribe();
        }
    }

    public void SendTrain(EventHandler onReturn = null, bool speedUp = false) {
        // The train can only be sent from the station, and only once it is bought.
        if (!available || !unlocked) return;

        IsGoingBack = true;

        // onReturnOnce is recorded so the handler can be tied to this single trip.
        onReturnOnce = onReturn;
        if (onReturnOnce != null) {
            this.onReturn += onReturnOnce;
        }

        speed = speedUp ? speedUpSpeed : defaultSpeed;

        Set(
            reversePath != null ? reversePath.nodes : path.reverseNodes
        );
    }

    public void SetDefaultPosition()
    {
        transform.position = pathSpeedUp[0];
    }

    public void SummonTrain(EventHandler onReturn = null, bool speedUp = false) {
        // The train can only be summoned while it is away, and only once it is bought.
        if (available || !unlocked) return;

        IsGoingBack = false;

        if (onReturn != null) {
            onReturnOnce = onReturn;
            this.onReturn += onReturnOnce;
        }

        iTween.Stop(gameObject);
        smokeAnim.Stop();

        speed = speedUp ? speedUpSpeed : defaultSpeed;

        // speedUp picks both speedUpSpeed and the pathSpeedUp route. Otherwise the train uses
        // defaultSpeed on path2.
        transform.position = speedUp ? pathSpeedUp[0] : path2[0];

        speed = speedUp ? speedUpSpeed : defaultSpeed;

        Set(speedUp ? pathSpeedUp.nodes : path2.nodes);
    }

    protected override void PathDone() {
        myAnimator.CrossFade("Off", 0);
        // Arriving after a summon makes the train available. Arriving after a send hides the train
        // and all its carriages.
        available = !IsGoingBack;
        if (available) {
            SetCarriegesCollider(true);
            collider.enabled = true;
        }
        else {
            trainObject.SetActive(false);
            foreach (var carriage in Carriages) {
                carriage.gameObject.SetActive(false);
            }
        }

        OnReturn();
        smokeAnim.Stop();
    }

    protected override void PathBegin() {
        // The train and the carriages become visible before base.PathBegin so that they appear for
        // the whole trip.
        trainObject.SetActive(true);

        foreach (var carriage in Carriages) {
            carriage.gameObject.SetActive(true);
        }

        base.PathBegin();

        smokeAnim.Play();
        myAnimator.CrossFade("On", 0);
        SetCarriegesCollider(false);
    }

    private void SetCarriegesCollider(bool enable) {
        // enable true means the train is stopped, so clicks are on and Go(false) changes nothing.
        // False means it is moving, so clicks are off, the bubbles are cleared and the going
        // animation plays.
        foreach (var carriage in Carriages) {
            carriage.MyCollider.enabled = enable;
            carriage.Go(!enable);
        }
    }

    public void InitCarriages() {
        // A train that is not bought only clears its carriages.
        if (!unlocked) {
            foreach (var carriage in Carriages) {
                carriage.Clear();
            }

            return;
        }

        int i = 0;
        int j = Carriages.Count;
        // Requests are paired with carriages by index, and requests beyond the carriage count are
        // skipped.
        foreach (var request in Owner.Requests) {
            if (i < j) {
                Carriages[i].Init(request);
                i++;
            }
        }

        if (i < j) {
            for (; i < j; i++) {
                // Leftover carriages are cleared for the current player and given an empty request
                // when someone else is being viewed.
                if (Players.ActiveOrLoading.IsCurrent()) {
                    Carriages[i].Clear();
                }
                else {
                    Carriages[i].Init(new EntityRailway.Request());
                }
            }
        }
    }

    private void LoadCarriages()
    {
        var reqCount = Owner.TaskCount;
        // Nothing happens when the carriage count already equals the owner's TaskCount.
        if (Carriages == null || Carriages.Count == reqCount) return;

        InitCarriages();
    }

    public void OnTap() {
        if (Owner != null) {
            Owner.TakeRewards();
        }
    }
}
