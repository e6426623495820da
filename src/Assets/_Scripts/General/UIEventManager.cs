/*
 * Static delegate fields serve as global UI events for drag, order and main-UI visibility
 * notifications. ClearAll prunes only onMobMenuDragStart, removing handlers whose target object
 * compares equal to null.
 */
using Mimenia.SDK.Entities;

public class UIEventManager {

    public delegate void MobMenuDragOverAct(byte mobId);
    public delegate void MobMenuDragEndAct();

    public static MobMenuDragOverAct onMobMenuDragStart;
    public static MobMenuDragEndAct onMobMenuDragEnd;

    public delegate void ReciepeDragOverAct(int itemId);
    public delegate void ReciepeDragEndAct();

    public static ReciepeDragOverAct onReciepeDragStart;
    public static ReciepeDragEndAct onReciepeDragEnd;

    public static System.Action<EntityBase> OnProducerDragStart;

    public delegate void NeedShowMainUI(bool show);
    public static NeedShowMainUI needShowMainUI;

    public delegate void DeckOrdersHandler(int orderIndex);
    public static DeckOrdersHandler onDeckOrderAppear;
    public static DeckOrdersHandler onDeckOrderComplete;

    public delegate void UnitOrdersHandler(int unitIndex);
    public static UnitOrdersHandler onUnitOrderAppear;
    public static UnitOrdersHandler onUnitOrderComplete;
    public static UnitOrdersHandler onUnitOrderEnded;

    public delegate void NeedHideBecausePortrait(bool hide);
    public static NeedHideBecausePortrait NeedHide;

    public static void ClearAll() {
        onMobMenuDragStart = Clear(onMobMenuDragStart) as MobMenuDragOverAct;
    }

    /// <summary>
    /// Returns the delegate without the stale handlers, or null when there was none or none remain.
    /// </summary>
    private static System.Delegate Clear(System.Delegate _delegate) {
        if (_delegate == null) {
            return null;
        }

        var handlers = _delegate.GetInvocationList();

        for (int i = 0; i < handlers.Length; i++) {
            // Equals(null) is true for a Unity object that was destroyed while its C# reference
            // survives. Static handlers have a null Target and are kept.
            if (handlers[i].Target != null && handlers[i].Target.Equals(null)) {
                // Delegate.Remove returns a new delegate, so the result must be reassigned.
                // Looping over the invocation array taken earlier stays valid while that happens.
                _delegate = System.Delegate.Remove(_delegate, handlers[i]);
            }
        }
        return _delegate;
    }
}
