/*
 * Prize wheel window. A Rigidbody2D drum on a HingeJoint2D is driven by a motor for a second, then
 * coasts and is damped until it stops, and the sector under the detector arrow becomes the pending
 * reward. Sector prizes are drawn from a TaskData reward generator, kept in currentPrizes and
 * saved per player under "rlt" together with any unclaimed reward; both are regenerated when the
 * player's date changes. The roll button moves through the roll, rolling and getprize states,
 * which are derived from currentReward and rollRoutine. Collecting a reward charges Price, grants
 * the prize and draws new prizes. While the window is open, lights animate and a short routine
 * settles the wheel on a sector.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using System;
using System.Collections;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Serialization = UnityEngine.Serialization;

public class UIRoulette : WindowWithMob
{
    #region Inspector
    [Header("Барабан"), SerializeField, Tooltip("Список секторов")]
    private UIRouletteSector[] sectors;

    [SerializeField, Tooltip("Барабан"), Serialization.FormerlySerializedAs("rollerCircle")]
    private Rigidbody2D rouletteBody;

    [SerializeField, Tooltip("Крепление барабана"), Serialization.FormerlySerializedAs("joy")]
    private HingeJoint2D rouletteJoint;

    [SerializeField, Tooltip("Кончик стрелки для определения сектора"), Serialization.FormerlySerializedAs("detector")]
    private RectTransform rouletteDetector;

    [Header("Лампочки"), SerializeField, Tooltip("Префаб лампочки для анимации")]
    private Image pointImage;

    [SerializeField, Tooltip("Спрайты лампочек для анимации"), Serialization.FormerlySerializedAs("colors")]
    private Sprite[] pointSprites;

    [Header("Кнопки"), SerializeField, Tooltip("Кнопка вращения/сбора награды")]
    private Button rollButton;

    [SerializeField, Tooltip("Текст кнопка вращения/сбора награды"), Serialization.FormerlySerializedAs("extraBtnText")]
    private UILocale rollLocale;

    [SerializeField, Tooltip("Кнопка закрытия окна")]
    private Button closeButton;

    [Header("Цена прокрутки"), Tooltip("Стоимость кручения")]
    public Item Price;

    [SerializeField, Tooltip("Иконка предмета для оплаты")]
    private ClickableItemPrefab priceItem;

    [Header("Награда"), SerializeField, Tooltip("Генератор наград")]
    private TaskData rewardGenerator;

    [SerializeField, Tooltip("Иконка текущуй награды")]
    private Image rewardIcon;

    [SerializeField, Tooltip("Размер текущей награды")]
    private Text rewardCount;

    #endregion
    #region Vars
    /// <summary>
    /// Raised from StopRolling after the wheel stops and currentReward has been set.
    /// </summary>
    public static event Action OnRolled;
    /// <summary>
    /// Index-aligned with sectors. After ChoosePrizes its length equals sectors.Length.
    /// </summary>
    private Item[] currentPrizes;
    /// <summary>
    /// Non-null means a finished spin that has not been collected. It makes State return getprize.
    /// </summary>
    private Item currentReward;

    /// <summary>
    /// Degrees per sector, set by InitRouletteMath. With 8 sectors this is 45.
    /// </summary>
    private float sectorSize;

    private Coroutine animationRoutine;

    private Image[] pointImages;

    private enum RouletteState { roll, rolling, getprize }

    /// <summary>
    /// Static flag that is true from the start of DoRollRoutine until StopRolling, OnClose or
    /// OnOpen clears it. While it is true, DoRoll ignores clicks and TryClose refuses to close.
    /// </summary>
    public static bool rolling = false;

    private int _currentSector = -1;
    /// <summary>
    /// The setter ignores repeated values. A new value must be a valid sector index, because it
    /// selects that sector as UIRouletteSector.CurrentlySelected.
    /// </summary>
    private int currentSector
    {
        get { return _currentSector; }
        set
        {
            if (_currentSector == value)
                return;
            _currentSector = value;
            UIRouletteSector.CurrentlySelected = sectors[value];
        }
    }
    #endregion
    #region MonoBehavour

    protected override void Awake()
    {
        base.Awake();

        closeButton.onClick.AddListener(() => Close());
        rollButton.onClick.AddListener(DoRoll);

        // sectorSize must be set before any sector angle is computed. CreateLights uses the light
        // prefab itself as the first light.
        this.InitRouletteMath();
        this.CreateLights();

        // Registers OnSerialize and OnDeserialize with the player save data under the key "rlt".
        PlayerData.SerializationSubscribe<JsonObject>("rlt", OnSerialize, OnDeserialize);
    }

    #endregion
    #region Overrides

    public override void OnOpen()
    {
        base.OnOpen();

        rolling = false;
        RefreshPrizes();
        this.RefreshPrice();

        // With no pending reward, the wheel starts on a random sector. Otherwise it is turned to
        // the sector whose item is identical to the reward, so the unclaimed prize sits under the
        // arrow again.
        if (currentReward == null)
        {
            this.SetRollAngle(UnityEngine.Random.Range(0, sectors.Length));
        }
        else
        {
            this.SetRollAngle(sectors.IndexOf(_t => Item.IsIdentical(_t.myItem, currentReward)));
        }

        this.ShowMob();

        this.StartCoroutine(AnimationRoutine(), ref animationRoutine);
    }

    public override void OnClose()
    {
        base.OnClose();

        // Stopping the roll routine mid-spin leaves currentReward unset, so an interrupted spin
        // yields no prize. The motor is turned off and the velocity zeroed so the drum is still
        // when the window reopens.
        this.StopCoroutine(ref rollRoutine);
        this.StopCoroutine(ref animationRoutine);
        this.StopCoroutine(ref initRoutine);

        rouletteBody.angularVelocity = 0;
        rouletteJoint.useMotor = false;
        rolling = false;
    }

    protected override bool TryClose()
    {
        return !rolling;
    }

    #endregion
    #region Logic

    #region Prizes

    /// <summary>
    /// Fills only the empty slots (null or with no Data), walking from the last slot down. Items
    /// are drawn at random without replacement from a pool made by one rewardGenerator.Generate
    /// call, and a new pool is generated whenever the current one runs out. For example, with 8
    /// sectors and 3 tasks per generation, slots 7–5 use the first pool, slots 4–2 the second and
    /// slots 1–0 two items of the third. A null array or _doReset rebuilds every slot, while a
    /// length mismatch resizes and keeps the existing entries. Returns true if any slot was filled.
    /// </summary>
    private bool ChoosePrizes(ref Item[] _prizes, bool _doReset = false)
    {
        bool _isNew = false;

        if (_prizes == null || _doReset)
            _prizes = new Item[sectors.Length];
        else if (_prizes.Length != sectors.Length)
            Array.Resize(ref _prizes, sectors.Length);

        List<Item> _generatedPool = new List<Item>(sectors.Length);

        for (int _i = _prizes.Length - 1; _i >= 0; _i--)
        {
            if (_prizes[_i] != null && _prizes[_i].Data != null)
                continue;

            if (_generatedPool.Count == 0)
            {
                QuestInfo _generated = rewardGenerator.Generate();
                if (_generated.tasks.Count == 0)
                {
                    Debug.LogError("Empty tasks generated for " + rewardGenerator.name);
                    // If the generator produces no tasks, 100 basic currency is used as the prize,
                    // so the loop still makes progress.
                    _generatedPool.Add(new Item(ItemDatabase.instance.basicCurrency, 100));
                }
                else
                {
                    foreach (var _task in _generated.tasks)
                    {
                        _generatedPool.Add(_task.Item);
                    }
                }
            }
            int _index = UnityEngine.Random.Range(0, _generatedPool.Count);
            _prizes[_i] = _generatedPool[_index];
            _generatedPool.RemoveAt(_index);
            _isNew = true;
        }

        // Every call discards the pending reward. OnDeserialize therefore restores the saved
        // reward only after its ChoosePrizes call.
        currentReward = null;

        return _isNew;
    }

    /// <summary>
    /// Ignores data for any player but the current one. On the same date, the saved "l" prizes are
    /// loaded and any invalid ones are topped up. If there is no "l" array, currentPrizes stays
    /// null and RefreshPrizes generates prizes on open. On a new date, prizes are regenerated and
    /// the saved "r" reward is dropped.
    /// </summary>
    private void OnDeserialize(Player _player, JsonObject _data)
    {
        if (!_player.IsCurrent())
            return;

        var _rData = _data.Get<JsonObject>("r", null);

        this.currentPrizes = null;

        if (!_player.IsDateChanged)
        {
            var _lData = _data.Get<JsonArray>("l", null); ;

            if (_lData != null)
            {
                currentPrizes = new Item[_lData.Count];
                for (int _i = _lData.Count - 1; _i >= 0; _i--)
                {
                    currentPrizes[_i] = new Item((JsonObject)_lData[_i]);
                }

                this.ChoosePrizes(ref currentPrizes);
            }
        }
        else
        {
            currentPrizes = null;
            this.ChoosePrizes(ref currentPrizes, true);
            _rData = null;
        }

        currentReward = _rData == null ? null : new Item(_rData);
    }

    /// <summary>
    /// Saves nothing for other players or before any prizes exist. If the date changed just now,
    /// the prizes are regenerated first, which also clears currentReward, so the new day's prizes
    /// are stored without an "r" entry.
    /// </summary>
    private JsonObject OnSerialize(Player _player)
    {
        if (!_player.IsCurrent() || currentPrizes == null)
            return null;

        if (_player.IsDateChangedNow)
            this.ChoosePrizes(ref currentPrizes, true);

        JsonObject _data = new JsonObject();

        var _pData = new JsonArray(currentPrizes.Length);

        foreach (Item _reward in currentPrizes) {
            _pData.Add(_reward.Serialize());
        }

        _data["l"] = _pData;

        if (currentReward != null)
            _data["r"] = currentReward.Serialize();

        return _data;
    }

    #endregion
    #region Math

    /// <summary>
    /// Angle from point1 to point2 in degrees, from 0 to 360, counterclockwise from +x. Atan2's
    /// negative half is shifted, so -90 becomes 270.
    /// </summary>
    private float GetAngle(Vector2 _point1, Vector2 _point2)
    {
        float _angle = GetAngle180(_point1, _point2);

        return _angle >= 0 ? _angle : _angle + 360;
    }

    private float GetAngle180(Vector2 _point1, Vector2 _point2)
    {
        Vector2 _difference = _point2 - _point1;

        float _angle = Mathf.Rad2Deg * Mathf.Atan2(_difference.y, _difference.x);

        return _angle;
    }

    public void InitRouletteMath()
    {
        sectorSize = 360.0f / sectors.Length;
    }

    /// <summary>
    /// Takes sector 0's direction plus half a sector as the start edge, then counts whole sectors
    /// from that edge back to the arrow. Example with 8 sectors: sector 0 at 90° gives a start of
    /// 112.5, and an arrow at 30° gives round(82.5 / 45) = 2. A negative count wraps around, so -3
    /// becomes 5.
    /// </summary>
    public int GetCurrentSector() // Sectors are from 0 (half of sector) to (count - 1) (half of sector)
    {
        var _position = rouletteBody.transform.position;
        float _startAngle =
              this.GetAngle(_position, sectors[0].transform.position)
              + sectorSize / 2; // Half of first slot.
        float _arrowAngle = this.GetAngle(_position, rouletteDetector.position);
        int _arrowSector = Mathf.RoundToInt(
            ((_startAngle - _arrowAngle) / sectorSize));

        return ((_arrowSector >= 0) ? _arrowSector : sectors.Length + _arrowSector) % sectors.Length;
    }

    /// <summary>
    /// Accepts negative indices, so -1 means the last sector. Returns the drum's current z rotation
    /// minus that sector's angle and half a sector, taken modulo 360, for use with MoveRotation.
    /// </summary>
    public float GetSectorAngle(int _sector)
    {
        _sector = (_sector >= 0 ? _sector : sectors.Length + _sector) % sectors.Length;

        var _anErr = GetAngle(
            rouletteBody.transform.position, sectors[_sector].transform.position
            ) + (sectorSize / 2);

        float _angle = (-_anErr +
            rouletteBody.transform.eulerAngles.z) % 360;

        return _angle;
    }

    public Item GetCurrentItem()
    {
        // A null sector from Get yields a null item.
        var _sector = sectors.Get(GetCurrentSector());

        return _sector != null ? _sector.myItem : null;
    }

    #endregion
    #region Animation

    /// <summary>
    /// Places 24 lights at 11.25° steps on a circle whose radius is the prefab's distance from the
    /// centre. _i runs from 32 down to 0 and skips multiples of 4: of the 33 values, 9 are skipped,
    /// leaving 24. x uses Sin and y uses Cos, so angles are measured clockwise from +y. Lights are
    /// parented to the drum, so they turn with it. The first light is the prefab itself and the
    /// rest are clones of it.
    /// </summary>
    private void CreateLights()
    {
        var _radius = pointImage.rectTransform.anchoredPosition.magnitude;
        pointImages = new Image[24];
        Image _cachedImage = null;

        int _index = 0;

        for (int _i = 32; _i >= 0; _i--)
        {
            if (_i % 4 == 0)
                continue;

            _cachedImage = _cachedImage == null ?
                pointImage : Instantiate(pointImage.gameObject).GetComponent<Image>();
            var _rect = _cachedImage.rectTransform;
            _rect.SetParent(rouletteBody.transform, false);
            _rect.localScale = Vector3.one;
            _rect.anchoredPosition = new Vector2(
                Mathf.Sin(11.25f * Mathf.Deg2Rad * _i) * _radius,
                Mathf.Cos(11.25f * Mathf.Deg2Rad * _i) * _radius
                );

            pointImages[_index++] = _cachedImage;
        }
    }

    private IEnumerator AnimationRoutine()
    {
        WaitForSeconds waiter = new WaitForSeconds(.25f);

        int strt = 0;

        while (true)
        {
            for (int _i = pointImages.Length - 1; _i >= 0; _i--)
            {
                // Each light's sprite is offset by its index plus a start value that cycles 0–3
                // every quarter second, giving a running-light effect.
                pointImages[_i].sprite = pointSprites[(strt + _i) % pointSprites.Length];
            }
            strt = ++strt % 4;
            yield return waiter;
        }
    }

    #endregion
    #region coroutine

    private Coroutine initRoutine;

    /// <summary>
    /// For about one second of physics steps after a rotation is set (50 steps at a 0.02 fixed
    /// step), this tracks the sector under the arrow to update the highlight and reward preview. It
    /// also keeps the sector icons upright through LookDown.Apply.
    /// </summary>
    private IEnumerator DoInitRoutine()
    {
        WaitForFixedUpdate fixedWait = new WaitForFixedUpdate();

        float time = 0;

        while (time < 1)
        {
            var _sector = this.GetCurrentSector();
            if (currentSector != _sector)
            {
                currentSector = _sector;
                this.RefreshReward();
            }

            for (int _i = sectors.Length - 1; _i >= 0; _i--)
            {
                LookDown.Apply(sectors[_i].icon.transform);
            }
            time += Time.fixedDeltaTime;
            yield return fixedWait;
        }

        initRoutine = null;
    }


    private void SetRollAngle(int _sector)
    {
        this.SetRollAngle(this.GetSectorAngle(_sector));
    }

    private void SetRollAngle(float _angle)
    {
        // MoveRotation takes effect on a physics step, so the sector is read inside the
        // fixed-update routine started next rather than right here.
        rouletteBody.MoveRotation(_angle);

        this.StartCoroutine(DoInitRoutine(), ref initRoutine);
    }

    #endregion

    private void RefreshReward()
    {
        // Relies on CurrentlySelected having been set by the currentSector setter.
        rewardIcon.sprite = UIRouletteSector.CurrentlySelected.myItem.Data.icon;
        rewardCount.text = "x" + UIRouletteSector.CurrentlySelected.myItem.Count;
    }

    private void RefreshPrice()
    {
        priceItem.Init(Price.Data.icon);
        int _itemCount = Player.Current.Items.ItemCount(Price.id);
        // Price is charged only when a reward is collected. So outside the roll state the count is
        // shown as it will be after payment, clamped at 0. For example, owning 5 with Price 3 in
        // getprize shows "3/2" in the bad color.
        if (State != RouletteState.roll) _itemCount = Mathf.Max(0, Mathf.RoundToInt(_itemCount - Price.Count));

        // A single-unit price shows only the owned count. Otherwise the label is "price/owned",
        // colored good when affordable.
        if (Price.Count == 1)
            priceItem.Init(Price.Data, Price.Count <= _itemCount ? ItemPrefab.GoodColor : ItemPrefab.BadColor, _itemCount.ToString());
        else priceItem.Init(Price.Data, Price.Count <= _itemCount ? ItemPrefab.GoodColor : ItemPrefab.BadColor, Price.Count + "/" + _itemCount);
    }

    /// <summary>
    /// Assumes currentPrizes has one entry per sector, which ChoosePrizes guarantees.
    /// </summary>
    private void RefreshPrizes()
    {
        if (currentPrizes == null)
            this.ChoosePrizes(ref currentPrizes, true);

        for (int _i = sectors.Length - 1; _i >= 0; _i--)
        {
            sectors[_i].Init(currentPrizes[_i]);
        }

        this.RefreshButton();
    }

    #region RollButton

    /// <summary>
    /// A pending reward takes priority over a running roll routine.
    /// </summary>
    private RouletteState State
    {
        get
        {
            if (currentReward != null)
                return RouletteState.getprize;
            return rollRoutine != null ? RouletteState.rolling : RouletteState.roll;
        }
    }

    private void RefreshButton()
    {
        // The button is hidden while spinning. Its locale key is "roulete_" plus the state name,
        // such as "roulete_roll" or "roulete_getprize".
        rollButton.gameObject.SetActive(this.State != RouletteState.rolling);
        if (rollButton.gameObject.activeSelf)
            rollLocale.Localize("roulete_" + this.State);
    }

    #endregion
    #region Rolling

    private void DoRoll()
    {
        if (rolling)
            return;

        switch (State)
        {
            case RouletteState.roll:
                // If Price cannot be paid, this opens the purchase flow and closes the window. On
                // success the callback reopens the window and retries the roll.
                if (!Player.Current.Items.CanRemoveItem(Price))
                {
                    Payment.PurchaseShortage(new List<Item>() { Price }, StatisticTag.PROMO, () => { Open(); DoRoll(); }, null, this.gameObject);
                    Close();
                    return;
                }

                this.RefreshPrice();

                if(rolling == false || rouletteBody.angularVelocity > 100 || rouletteBody.angularVelocity < -100)
                    this.StartCoroutine(DoRollRoutine(), ref rollRoutine);
                break;

            // Collects the pending prize and closes the window.
            case RouletteState.getprize:
                TakeReward();
                Close();
                break;
        }

        this.RefreshButton();
        this.RefreshPrice();
    }

    private Coroutine rollRoutine;

    /// <summary>
    /// Reads the sector where the wheel stopped and stores its item as currentReward, which
    /// switches State to getprize. The caller clears rollRoutine afterwards, but State already
    /// returns getprize because currentReward is set.
    /// </summary>
    private void StopRolling()
    {
        rolling = false;
        rouletteBody.angularVelocity = 0;

        currentSector = GetCurrentSector();

        this.RefreshReward();

        currentReward = sectors[currentSector].myItem;

        this.RefreshButton();
        OnRolled.Execute();
    }

    /// <summary>
    /// Price is charged here at collection. If it can no longer be paid, the reward is discarded
    /// and the window is closed. Otherwise the prize is granted and all prizes are redrawn;
    /// ChoosePrizes also clears currentReward.
    /// </summary>
    private bool TakeReward(bool _forced = false)
    {
        if (currentReward == null)
            return false;

        if (!Player.Current.Items.CanRemoveItem(Price))
        {
            currentReward = null;
            if (this.IsOpened)
            {
                this.Close();
            }
            return false;
        }

        Player.Current.Items.RemoveItem(Price, gameObject, StatisticTag.ROULETTE);

        if (currentReward != null) {
            AudioController.Play("RouletteTakeReward");
            Player.Current.Items.AddItem(currentReward, gameObject, StatisticTag.ROULETTE, ProcessMethod.POPUP, DisplayType.Popup);

            currentReward = null;
        }

        this.ChoosePrizes(ref currentPrizes, true);

        return true;
    }

    /// <summary>
    /// Drives the motor at a random speed of 600–1300 for one second of fixed time, then lets the
    /// drum coast. Below 5 deg/s the velocity is multiplied by 0.9 each step until it is at most
    /// 0.05, which takes about 44 steps from 5, and then StopRolling runs.
    /// </summary>
    private IEnumerator DoRollRoutine()
    {
        rolling = true;
        JointMotor2D _motor = rouletteJoint.motor;
        _motor.motorSpeed = UnityEngine.Random.Range(600f, 1300f);
        rouletteJoint.motor = _motor;
        rouletteJoint.useMotor = true;

        float _timer = 1;

        WaitForFixedUpdate fixedWait = new WaitForFixedUpdate();

        while (rolling)
        {
            var _currentSector = GetCurrentSector();

            if (currentSector != _currentSector)
            {
                currentSector = _currentSector;
                var _source = AudioController.Play("RouletteTick");
                if (_source != null)
                {
                    // Tick pitch scales with speed: (400 + |ω|) / 1000, clamped to 0.9–1.3. For
                    // example, ω = 700 gives 1.1.
                    _source.pitch *= Mathf.Clamp((400 + Mathf.Abs(rouletteBody.angularVelocity)) / 1000, .9f, 1.3f);
                }
                this.RefreshReward();
            }
            if (_timer > 0)
            {
                _timer -= Time.fixedDeltaTime;
                if (_timer <= 0)
                {
                    rouletteJoint.useMotor = false;
                }
            }
            else
            {
                var _angular = Mathf.Abs(rouletteBody.angularVelocity);
                if (_angular < 5)
                {
                    rouletteBody.angularVelocity *= 0.9f;
                }
                if (_angular <= .05f)
                {
                    this.StopRolling();
                    rollRoutine = null;
                    yield break;
                }
            }

            yield return fixedWait;
        }
        // Reached only if rolling is cleared elsewhere while the loop is waiting.
        rollRoutine = null;
    }

    #endregion
    #endregion
}
