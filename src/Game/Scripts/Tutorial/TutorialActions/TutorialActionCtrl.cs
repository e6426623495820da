/*
 * Applies camera control limits tied to the owning tutorial and completes. The Restrictions flags
 * are blocked first and the Permissions flags are allowed second, so allowances are applied on top
 * of the block. When AllowTargets or AllowUITargets is off, null is passed instead of that target
 * list.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionCtrl : TutorialAction
{
    public new const string Name = "Camera/SetRestrictions";
    public new const string Description = "Устанавливает ограничения на управление, привязанные к данному туториалу. Они автоматически отменяются в конце туториала.";

    public GameCamera.Restrictions Permissions;
    public GameCamera.Restrictions Restrictions = GameCamera.Restrictions.Everything;
    public bool AllowTargets = true;
    public bool AllowUITargets = true;

    protected override void Begin()
    {
        GameCamera.Block(Owner, Restrictions);
        GameCamera.Allow(Owner, Permissions, AllowTargets ? Owner.Targets : null, AllowUITargets ? Owner.UITargets : null);
        Complete();
    }
}
