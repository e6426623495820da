/*
 * Chooses a car's facing from a target's direction on screen, using the camera's right and up
 * axes. Moving and idle clips have separate names for each vertical direction.
 */
using UnityEngine;

public class UnitAppearance2DCar : UnitAppearance2D
{
    public StringHashed AnimFwdMove = "edet_levo";
    public StringHashed AnimBackMove = "edet_pravo";
    public StringHashed AnimFwdIdle = "stoit_levo";
    public StringHashed AnimBackIdle = "stoit_pravo";
    protected Vector3 Up;
    protected override void Awake()
    {
        base.Awake();
        Up = Camera.main.transform.up;
    }
    protected bool IsDown = true;
    /// <summary>
    /// Ignores near-zero offsets. A target right and down sets Reverted true; right and up sets it
    /// false.
    /// </summary>
    public override void TurnToward(Vector3 targetPosition)
    {
        var path = targetPosition - trans.position;
        float dot = Vector3.Dot(Right, path);
        float dotUD = Vector3.Dot(Up, path);
        if (Mathf.Abs(dot) < .001f && Mathf.Abs(dotUD) < .001f)
        {
            return;
        }
        IsDown = (dotUD < 0);
        Reverted = (dot > 0) ^ !IsDown;
    }
}
