/*
 * A citizen tied to the port. While the port is unrepaired, Place moves the captain through the
 * areas leading to the port; once repaired, it sits at a fixed dock position. Area unlocks re-run
 * Place, after a joy animation when the unlocked area is the captain's current one. Selecting the
 * area bubble activates that area in AreaManager and the GUI.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using System.Collections;
using UnityEngine;

public class EntityCaptain : EntityCitizen
{
    private Area currentArea;

    private readonly Vector3 portPosition = new Vector3(14, 0, 47.5f);

    /// <summary>
    /// Empty, so the base Start behaviour is skipped.
    /// </summary>
    public override void Start()
    {
    }

    protected override void Init()
    {
        base.Init();
        // Temporary exactly when the port reports its mob as available.
        IsTemporary = Player.Entities.GetEntity<EntityPort>().IsMobAvailiable();
    }

    public void SetTemporary(bool _isTemporary)
    {
        IsTemporary = _isTemporary;
    }

    private void Area_OnGlobalUnlocked(Area _area, bool _unlocked)
    {
        if (_unlocked)
        {
            // Ignored while the captain holds a quest.
            if (Quest == null)
                ViewObject.StartCoroutine(Replace(_area));
        }
    }

    private IEnumerator Replace(Area _area)
    {
        // Only the captain's own area plays the joy animation and camera zoom, waiting one frame
        // and then for the animation's remaining time.
        if (_area == currentArea)
        {
            unit.appearance.TriggerState("stay_joy");
            GameCamera.instance.Show(ViewObjectPosition);
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Closest);
            yield return null;
            yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());
        }
        Place();
        unit.appearance.TriggerState("Idle");
    }

    protected override bool CanMove()
    {
        // A broken captain does not move.
        return CurrentEntityState != EntityState.BROKEN && base.CanMove();
    }

    protected override bool CanTakeQuest()
    {
        // Takes a quest only when it has none, belongs to the current player, and a premade quest
        // exists for MainGenerator.
        if (Quest != null || !Player.IsCurrent() || !Player.CitizenQuests.GotPremade(MainGenerator)) return false;
        return true;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        if (Quest != null)
        {
            OnQuestRemind.Execute(this, Quest);
        }

        var portEntity = Player.Entities.GetEntity<EntityPort>();
        if (portEntity != null)
        {
            if (!portEntity.IsRepaired)
            {
                // Unsubscribed in OnViewDisable.
                Area.OnGlobalUnlocked += Area_OnGlobalUnlocked;

                if (Quest == null)
                {
                    if (portEntity.ViewObject != null)
                    {
                        Place();
                    }
                    else
                    {
                        // Place waits until the port's view shows; the handler unsubscribes itself
                        // on the first visible event.
                        portEntity.OnThisEntityVisibility += port_OnThisEntityVisibility;
                    }
                }
            }
        }

        // A repaired port puts the captain at the dock position.
        if (portEntity.IsRepaired)
        {
            ViewObjectPosition = portPosition;
        }
    }

    void port_OnThisEntityVisibility(EntityView _entityView, bool _visible)
    {
        var portEntity = Player.Entities.GetEntity<EntityPort>();
        if (_entityView.Entity == portEntity)
        {
            if (_visible)
            {
                portEntity.OnThisEntityVisibility -= port_OnThisEntityVisibility;
                Place();
            }
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        Area.OnGlobalUnlocked -= Area_OnGlobalUnlocked;
    }

    public void Place()
    {
        var portEntity = Player.Entities.GetEntity<EntityPort>();
        if (portEntity != null)
        {
            if (AreaManager.FindArea(ViewObjectTransform.position) != AreaManager.FindArea(portEntity.ViewObjectPosition))
            {
                // The target is the port-group area closest to the port; if that area is already
                // unlocked, the target moves on to its closest neighbour.
                var distantArea = portEntity.GetClosestArea(portEntity.AreasGroup, true);
                var nextArea = distantArea.Unlocked ? portEntity.GetClosestArea(distantArea.Neighbours, false) : distantArea;
                if (nextArea != currentArea)
                {
                    if (currentArea != null && CurrentEntityState == EntityState.BROKEN)
                    {
                        // Moves only when the area changes while broken: to the dock if the next
                        // area is the port's own, otherwise 2 units right of the zone border
                        // centre.
                        ViewObjectTransform.position = 
                            nextArea == AreaManager.FindArea(portEntity.ViewObjectPosition)
                            ? portPosition : nextArea.ZoneBorder.center + Vector3.right * 2;
                        ClickerObjectBase.PlayPuff(ViewObjectTransform.position, "Puff");
                        GameCamera.instance.ShowObject(nextArea.Transform, nextArea.gameObject);
                    }
                    currentArea = nextArea;
                }
            }
            else
            {
                // Already in the port's area, the captain only updates its area and bubble.
                currentArea = AreaManager.FindArea(portEntity.ViewObjectPosition);
                ShowAreaBubble();
            }
        }
    }

    private void ShowAreaBubble()
    {
        var portEntity = Player.Entities.GetEntity<EntityPort>();
        if (portEntity != null && portEntity.ViewObject != null)
        {
            if (!portEntity.IsMobAvailiable())
            {
                // The bubble and handler are removed first, so repeated calls never stack them.
                // They return only while the port's area is locked.
                Bubbles.Hide(BubbleNode, "area");
                var moData = GetData<ComponentMapObjectData>();
                moData.OnSelectFirst -= OnSelectArea;
                if (!AreaManager.FindArea(portEntity.ViewObjectPosition).Unlocked)
                {
                    Bubbles.ShowCustom(BubbleNode, "area", new[] { Bubbles.BIcon(Bubbles.GetSprite(Icons.area)) });
                    moData.OnSelectFirst += OnSelectArea;
                }
            }
        }
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        switch (_newState)
        {
            case EntityState.BROKEN:
                ShowAreaBubble();
                // Breaking down from IDLE points the camera at the current area.
                if (CurrentEntityState == EntityState.IDLE)
                {
                    if (currentArea != null)
                        GameCamera.instance.ShowObject(currentArea.Transform, currentArea.gameObject);
                }
                break;
        }
        return base.OnStateChanged(_newState);
    }

    private bool OnSelectArea(bool _isCurrent)
    {
        if (!_isCurrent)
            return false;
        // Falls back to the area under the captain when Place has not set one.
        if (currentArea == null)
        {
            currentArea = AreaManager.FindArea(ViewObjectPosition);
        }
        AreaManager.instance.Activate(currentArea.Index);
        GUIManager.Instance.OnAreaSelect(currentArea);
        return true;
    }
}
