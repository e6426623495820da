/*
 * A citizen who walks around, cries and offers a quest when broken, and plays with the cat when
 * she stops. State changes made after initialisation drive her: IDLE halts her, BROKEN resets the
 * first premade quest's completion flag and takes that quest, and states other than UPGRADE resume
 * walking. Finishing the quest, or stopping while a cat that isn't broken exists, puts her in
 * UPGRADE, brings or spawns the cat beside her, and after 5 s returns her to MOVE if the cat isn't
 * broken. OnStartMove and OnStopMove let listeners follow her walks.
 */
using System.Collections;
using UnityEngine;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

public class EntityGirl : EntityCitizen
{
    public System.Action OnStartMove;
    public System.Action OnStopMove;
    protected override void OnAfterStateChanged(EntityState _newState)
    {
        // Ignored before a view exists and during initialisation, so loading a saved state starts
        // no animations or quests.
        if(ViewObject == null || IsInitializing) return;

        switch (_newState)
        {
            case EntityState.IDLE:
                DisapplyOnStop();
                MoveStop();
                break;
            case EntityState.BROKEN:
                // Clears the completion flag of the first premade quest so that quest can be
                // offered again.
                Player.Current.CitizenQuests.ResetCompletionFlag(MainGenerator.PremadeQuests.First().ComplexID);
                TakeQuest();
                MoveStop();
                PlayСry();
                break;
            case EntityState.UPGRADE:
                // UPGRADE is the cat-play state entered by PlayWithCat, and she stays where she
                // is.
                break;
            default:
                StartMoving();
                break;
        }
    }

    protected override void StartMoving(EntityBase _target = null)
    {
        // A broken girl never starts walking, even when asked to directly.
        if(CurrentEntityState == EntityState.BROKEN) return;

        base.StartMoving(_target);

        // Listeners are told about the walk even if the base call didn't actually move her.
        if (OnStartMove != null) OnStartMove();
    }

    protected override bool CanTakeQuest()
    {
        // Only a broken girl offers a quest, and only when she holds none and the city belongs to
        // the current player.
        if(CurrentEntityState != EntityState.BROKEN) return false;
        if(CurrentEntityState == EntityState.IDLE) return false;
        if(Quest != null || !Player.IsCurrent()) return false;
        return true;
    }

    public void PlayСry()
    {
        if(ViewObject != null && ViewObject.gameObject.activeInHierarchy)
        {
            unit.appearance.TriggerState("cry");
        }
    }

    protected override IEnumerator Hello(string _animName)
    {
        // Greetings are skipped while she plays with the cat.
        if(CurrentEntityState != EntityState.UPGRADE)
            yield return ViewObject.StartCoroutine(base.Hello(_animName));
    }

    private void PlayWithCat()
    {
        // UPGRADE is set first so she counts as busy: OnStop won't start a second play and Hello
        // skips greetings.
        CurrentEntityState = EntityState.UPGRADE;
        MoveStop();
        unit.appearance.TriggerState("game_cat");
        var cat = Player.Current.Entities.GetEntity<EntityCat>();
        if(cat != null)
        {
            // An existing cat is moved beside her by rebuilding its view at an offset of (0.5, 0,
            // -0.5), but only while her view is active.
            if(ViewObject.gameObject.activeInHierarchy)
            {
                cat.ViewObjectDestroy();
                cat.ViewObjectCreate(ViewObjectPosition + new Vector3(0.5f, 0, -0.5f));
            }
        }
        else
        {
            // If there is no cat, the spawner creates one.
            cat = GirlSpawner.Instance.SpawnCat();
        }
        unit.appearance.TurnToward(cat.ViewObjectPosition);
        cat.StateChange(EntityState.IDLE);
    }

    protected override void CompleteQuest(bool _isComplete)
    {
        base.CompleteQuest(_isComplete);
        if(_isComplete)
        {
            PlayWithCat();
            // After 5 s she goes back to MOVE, unless the cat is missing or broken by then.
            ViewObject.StartCoroutine(WaitAndChangeState(EntityState.MOVE));
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if(ViewObject != null)
        {
            // Stops pending coroutines such as WaitAndChangeState so they don't act on a destroyed
            // entity.
            ViewObject.StopAllCoroutines();
        }
        base.Destroy(_isClearing, _removeViewObject);
    }

    IEnumerator WaitAndChangeState(EntityState state)
    {
        yield return new WaitForSeconds(5f);
        var cat = Player.Current.Entities.GetEntity<EntityCat>();
        if(cat != null && cat.CurrentEntityState != EntityState.BROKEN)
        {
            StateChange(state);
        }
    }

    protected override void OnStop(Unit _unit)
    {
        if(CurrentEntityState == EntityState.BROKEN)
        {
            // A broken girl cries instead of handling the stop.
            PlayСry();
            return;
        }
        if (OnStopMove != null) OnStopMove();
        Target = null;
        var cat = Player.Current.Entities.GetEntity<EntityCat>();
        // Play starts only when she has a view, the cat isn't broken and she isn't already
        // playing.
        if(ViewObject != null && cat != null && cat.CurrentEntityState != EntityState.BROKEN && CurrentEntityState != EntityState.UPGRADE)
        {
            PlayWithCat();
            if(ViewObject.gameObject.activeInHierarchy)
            {
                ViewObject.StartCoroutine(WaitAndChangeState(EntityState.MOVE));
            }
        }
    }
}
