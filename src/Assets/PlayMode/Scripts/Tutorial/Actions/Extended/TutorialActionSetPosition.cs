/*
 * Moves targets to Position plus a random offset, measured either from the world origin or, with
 * FirstEntityAsRoot, from the first target, which itself stays in place.
 */
using UnityEngine;

public class TutorialActionSetPosition : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Entities/SetPosition";

    [VectorPositioner]
    public Vector3 Position;

    [Tooltip("Дополнительное случайное смещение относительно итоговой точки")]
    public Vector3 RandomOffset = Vector3.zero;

    [Tooltip("Если истина - позиция будет выставлена относительно первой сущности в целях")]
    public bool FirstEntityAsRoot = false;

    protected override void Begin()
    {
        Vector3 root;
        int j;

        // The first target serves as root only when there are at least two targets; a single
        // target is positioned from the origin.
        if (FirstEntityAsRoot && Targets.Count > 1)
        {
            root = Targets[0].ViewObjectWorldPosition;
            j = 1;
        }
        else
        {
            root = Vector3.zero;
            j = 0;
        }

        for (int i = j; i < Targets.Count; i++)
        {
            Targets[i].ViewObjectWorldPosition = root + Position + RandomOffset.RandomXYZ(-0.5f, 0.5f);
        }

        Complete();
    }
}
