/*
 * Makes a wandering unit clickable. After the base spawn tween the unit keeps walking inside
 * SpawnArea. On collection the unit stops, a click animation plays, and the base collection runs
 * one second later.
 */
using UnityEngine;

public class ClickerObjectAnimal : ClickerObject
{
    [SerializeField] protected Unit animal;
    protected Animator mechanim;
    public string AnimationName = "Click";
    protected override void Awake()
    {
        base.Awake();
        if (animal == null)
        {
            animal = GetComponentInChildren<Unit>();
        }
        // Needs a Unit on this object or one of its children. The Animator is looked up under that
        // unit, not under this object.
        mechanim = animal.GetComponentInChildren<Animator>();
    }
    protected override void OnInit()
    {
        base.OnInit();
        animal.appearance = animal.appearanceNode.GetComponent<UnitAppearance>();
        if (mechanim != null)
        {
            mechanim.SetBool("IsHungry", false);
            mechanim.SetBool("MoveAlways", true);
        }
        // SpawnArea is a 3D box, so only its X and Z sizes become the 2D extents the unit wanders
        // in.
        animal.MoveAroundGlobal(SpawnArea.center, new Vector2(SpawnArea.size.x, SpawnArea.size.z));
    }
    protected override void OnCollected()
    {
        IsClickable = false;
        animal.StopWalking();
        animal.StopAllCoroutines();
        if (mechanim != null)
        {
            mechanim.SetBool("MoveAlways", false);
            mechanim.ResetTrigger("Move");
            mechanim.Play(AnimationName);
            // The base tween and despawn wait one second so the click animation can play first.
            // Without an Animator they run at once.
            this.CallTimeout(base.OnCollected, 1.0f);
        }
        else
        {
            base.OnCollected();
        }
    }
}
