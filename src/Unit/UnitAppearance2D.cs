/*
 * Faces a sprite left or right by the sign of its x scale, turning toward targets relative to the
 * main camera's right axis as read in Awake.
 */
using UnityEngine;

public class UnitAppearance2D : UnitAppearance
{
    protected Vector3 Right;
    protected override void Awake()
    {
        base.Awake();
        Right = Camera.main.transform.right;
    }
    public override bool Reverted
    {
        get { return trans.localScale.x < 0; }
        set
        {
            var s = trans.localScale;
            s.x = Mathf.Abs(s.x) * (value ? -1 : 1);
            trans.localScale = s;
        }
    }
    float dirSaved;
    /// <summary>
    /// Smooths the direction with a 0.2 lerp and flips only once the result passes 0.1. Starting
    /// from 0, a target straight to the right gives 0.2 and sets Reverted.
    /// </summary>
    public override void TurnToward(Vector3 _position)
    {
        var dir = Vector3.Dot(Right, (_position - trans.position).normalized);
        dirSaved = Mathf.Lerp(dirSaved, dir, .2f);
        if (Mathf.Abs(dirSaved) >= .1f)
        {
            Reverted = dirSaved > 0f;
        }
    }
    public override void OnMove(Vector3 position, float speed = 1)
    {
        base.OnMove(position, speed);
        TurnToward(position);
    }
    public override void OnStop()
    {
        base.OnStop();
        dirSaved = 0;
    }
}
