/*
 * Unlocks the port-plane entity, summons its airplane once the entity's view is present and
 * visible, and completes the step when the airplane returns. If the view object already exists,
 * the summon happens at once. Otherwise SummonAirplane waits on the visibility event and
 * unsubscribes itself on the first visible notification. End detaches both handlers.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionStartHydroplane : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/StartHydroplane";

    /// <summary>
    /// Сколько точек пропустить
    /// </summary>
    public int SkipPoints;

    private EntityPortPlane entityPortPlane;

    protected override void Begin()
    {
        base.Begin();
        entityPortPlane = Player.Current.Entities.GetEntity<EntityPortPlane>();

        // Without the entity there is nothing to summon, so the step logs an error and completes
        // immediately.
        if (entityPortPlane == null)
        {
            Debug.LogError("PortPlane is not found");
            Complete();
            return;
        }

        entityPortPlane.Unlocked = true;

        if (entityPortPlane.ViewObject != null)
        {
            SummonAirplane(entityPortPlane.ViewObject, true);
        }
        else
        {
            entityPortPlane.OnThisEntityVisibility += SummonAirplane;
        }
    }

    /// <summary>
    /// Запускает гидроплан
    /// </summary>
    /// <param name="view">Расположение гидроплана</param>
    /// <param name="isVisible">В настоящее время он видим?</param>
    private void SummonAirplane(EntityView view, bool isVisible)
    {
        // Invisible notifications are ignored, and the handler stays subscribed until a visible
        // one arrives.
        if (isVisible)
        {
            entityPortPlane.Airplane.onReturn += Airplane_onReturn;
            entityPortPlane.OnThisEntityVisibility -= SummonAirplane;

            // SkipPoints is handed to Summon together with the entity's own return callback.
            entityPortPlane.Airplane.Summon(entityPortPlane.OnReturn, SkipPoints);
        }
    }

    /// <summary>
    /// Событие, когда гидроплан возвращается
    /// </summary>
    private void Airplane_onReturn()
    {
        Complete();
    }

    protected override void End()
    {
        base.End();
        entityPortPlane.Airplane.onReturn -= Airplane_onReturn;
        entityPortPlane.OnThisEntityVisibility -= SummonAirplane;
    }
}
