/*
 * Town unit for clickable mobs. On Awake it ensures a box collider of size 3, puts the object on
 * the clickable layer and subscribes to the mob-menu drag event. When a drag starts with this
 * mob's index, it asks GameCamera to watch the drag over this object, and the callback reports the
 * completed order and ends the drag.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Mob : TownUnit
{
	[HideInInspector] 
    public int index;
    BoxCollider collider;
	[QuestGiver(QuestType.Citizen)] public int giverId;

	protected override void Awake ()
	{
		base.Awake();

        ColliderSetup();
        OrderFeedingSetup();
    }

    void ColliderSetup()
    {
        collider = GetComponent<BoxCollider>();
        if (!collider) collider = gameObject.AddComponent<BoxCollider>();
        collider.size = Vector3.one * 3;

        gameObject.layer = LayersManager.clickableLayer;
    }

    void OrderFeedingSetup()
    {
        UIEventManager.onMobMenuDragStart += OnMobMenuDragStart;
    }

    void OnMobMenuDragStart(byte id)
    {
        // The static event outlives the object; once the Unity object is destroyed it tests false,
        // and the handler unsubscribes itself on its next call.
        if (!this)
        {
            UIEventManager.onMobMenuDragStart -= OnMobMenuDragStart;
            return;
        }
        if (id != index) return;
        GameCamera.StartDragOverObserving(this, gameObject, () =>
        {
            if (UIEventManager.onUnitOrderComplete != null) UIEventManager.onUnitOrderComplete(index);
            UIEventManager.onMobMenuDragEnd();
        });


    }

	/// <summary>
	/// Returns the first active citizen quest whose giver matches giverId, or null when there is
	/// none.
	/// </summary>
	public QuestInfo quest { get { return Player.Current.CitizenQuests.ActiveQuests.Find(q => q.questGiver == giverId); } }
	public string name { get { return string.Empty; } }
}
