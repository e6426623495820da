/*
 * Points floating arrows or an animated hand at the owner's entity and UI targets, according to
 * ArrowMode, then completes at once. The pointers stay on screen after completion, because they
 * are keyed to the root and cleared only by the next FloatingGUI.Hide for that root. Set lets a
 * caller configure the mode, side offset and rotation in one chained call.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionArrow : TutorialAction
{
    public const string Name = "Misc/Arrow";

    /// <summary>
    /// Hide has no case below; it only clears the root's pointers.
    /// </summary>
    public enum Mode : byte { FirstEntity, FirstUI, UI2Entity, Entity2UI, Hide, UIs, Entities, SwapClear }

    public Mode ArrowMode = Mode.FirstEntity;

    public Vector3 Side = Vector3.zero;
    public float ArrowRotation = 0;

    protected override void Begin()
    {
        // Clears any pointer previously shown for this root before showing a new one.
        FloatingGUI.Hide(Root);
        switch (ArrowMode)
        {
            case Mode.FirstEntity:
                // Only the first non-null entity gets the arrow; the break leaves the loop.
                foreach (var obj in Owner.Targets)
                {
                    if(obj == null) continue;
                    FloatingGUI.ArrowShow(Root, obj.ViewObjectTransform, Side, ArrowRotation);
                    break;
                }
            break;

            case Mode.FirstUI:
                foreach (var obj in Owner.UITargets)
                {
                    if (obj == null) continue;
                    FloatingGUI.ArrowShow(Root, obj.transform, Side, ArrowRotation);
                    break;
                }
            break;

            // The hand starts at the first UI target and then moves through every non-null entity
            // in order.
            case Mode.UI2Entity:
                foreach (var obj in Owner.UITargets)
                {
                    if (obj == null) continue;
                    FloatingGUI.HandBegin(Root, obj.transform, Easing.easeInOutBack);
                    break;
                }
                // Entity2UI mirrors this: the hand starts at the first entity and visits each UI
                // target.
                foreach (var obj in Owner.Targets)
                {
                    if(obj != null) FloatingGUI.HandAppend(Root, obj.ViewObjectTransform, Easing.easeInOutCirc);
                }
            break;
        
            case Mode.Entity2UI:
                foreach (var obj in Owner.Targets)
                {
                    if (obj == null) continue;
                    FloatingGUI.HandBegin(Root, obj.ViewObjectTransform, Easing.easeInOutBack);
                    break;
                }
                foreach (var obj in Owner.UITargets)
                {
                    if (obj != null) FloatingGUI.HandAppend(Root, obj.transform);
                }
            break;
        
            // Entities and UIs only append path points without a HandBegin, so they extend
            // whatever hand path the root already has.
            case Mode.Entities:
                foreach (var obj in Owner.Targets)
                {
                    if (obj != null) FloatingGUI.HandAppend(Root, obj.ViewObjectTransform, Easing.easeInOutCirc);
                }
            break;
        
            case Mode.UIs:
                foreach (var obj in Owner.UITargets)
                {
                    if (obj != null) FloatingGUI.HandAppend(Root, obj.transform, Easing.easeInOutBack);
                }
            break;

            case Mode.SwapClear:
            foreach (var obj in Owner.UITargets)
            {
                if (obj == null) continue;
                FloatingGUI.HandBegin(Root, obj.transform, Easing.easeInOutBack);
                break;
            }
            // Only the first target entity is used, or null if there is none.
            var ent = Owner.Targets.First((EntityBase) null);
            if (ent != null)
            {
                var tr = ent.ViewObjectTransform;
                // i takes the values 0, π, 2π, 3π and 4π, giving five points. x and z alternate
                // between about 0.707 and -0.707 of Side. y follows cos(i/5): 1, 0.81, 0.31,
                // -0.31, -0.81. The result is a zigzag that descends across the entity.
                for (float i = 0; i < Mathf.PI * 5; i += Mathf.PI)
                {
                    FloatingGUI.HandAppend(Root, tr, Easing.easeInOutCirc, Vector3.Scale(new Vector3(Mathf.Cos(-0.25f * Mathf.PI + i), Mathf.Cos(i / 5), Mathf.Sin(-0.25f * Mathf.PI + i)), Side));
                }
            }
            break;
        }

        Complete();
    }

    public TutorialActionArrow Set(Mode _arrowMode = Mode.FirstEntity, Vector3 _side = new Vector3(), float _rotation = 0)
    {
        ArrowMode = _arrowMode;
        Side = _side;
        ArrowRotation = _rotation;
        return this;
    }
}
