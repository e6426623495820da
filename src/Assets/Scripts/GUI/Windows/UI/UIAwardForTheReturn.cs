/*
 * Gives a one-off item bonus to a player who returns after at least Days offline days. Deserialize
 * decides from the saved level and the offline count whether the bonus is still due. OnOpen shows
 * the bonus, and closing the window by either button grants it through Reward and then opens the
 * daily-bonus window. The player's level at the moment of collection is saved under "level" so the
 * next load can compare against it.
 */
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UIAwardForTheReturn : WindowBase {
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    Text itemCount;    

    public Button OkButton;

    [Tooltip("Кол-во дней")]
    public int Days = 2;

    [Tooltip("Бонус за возвращение")]
    public Item Bonus;

    int _prevLevel;    
    public int prevLevel { get { return _prevLevel; } private set { _prevLevel = value; } }

    public static UIAwardForTheReturn Instance;

    bool isCollected;

    public bool IsCollected {
        get { return isCollected; }
        private set { isCollected = value; }
    }

    protected override void Awake() {
        Instance = this;
        PlayerData.SerializationSubscribe<JsonObject>("awardreturn", Serialize, Deserialize);
        base.Awake();
    }

    public override void OnClose() {
        Reward();
        closeButton.onClick.RemoveAllListeners();
        OkButton.onClick.RemoveAllListeners();
        UIMainInterface.MainInterface.ShowDaily();
        GameCamera.Disallow(this);
        base.OnClose();
    }

    public override void OnOpen() {
        itemImage.sprite = Bonus.Data.icon;
        itemCount.text = Bonus.Count.ToString();
        closeButton.onClick.AddListener(() => Close());
        OkButton.onClick.AddListener(() => Close());
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, gameObject);
        base.OnOpen();
    }

    void Reward() {
        if (IsCollected) {
            return;
        }
        IsCollected = true;
        // This stored level is what Deserialize later compares against; while the player's level
        // still equals it, a long absence does not make the bonus due again.
        prevLevel = Mimenia.SDK.Player.Current.level;
        Mimenia.SDK.Player.Current.Items.AddItem(Bonus, gameObject, StatisticTag.ADMIN, ProcessMethod.Force);
    }

    public new JsonObject Serialize(Mimenia.SDK.Player arg1) {
        JsonObject data = new JsonObject();
        data["level"] = prevLevel;
        return data;
    }

    public void Deserialize(Mimenia.SDK.Player arg1, JsonObject _data) {
        prevLevel = JSONHelper.Get<int>(_data, "level"); ;
        // Fewer offline days than Days always marks the bonus collected, so closing the window
        // grants nothing.
        if (Mimenia.SDK.Player.Current.OfflineDaysCount >= Days) {
            IsCollected = Mimenia.SDK.Player.Current.level == prevLevel;
        } else {
            IsCollected = true;
        }
    }
}
