/*
 * Coordinates every FarmBarnAnimator on one farm building. It uses the building's job queue events
 * to drive their clips. Once the entity becomes visible, it gives each animator its Owner,
 * subscribes to the ComponentJobQueueData events and restores the current grow or ready state. New
 * jobs and claimed drops start one-by-one waves over all animators. A pointer drag starts rings
 * spreading outward by distance from one animator. Production progress maps the remaining time to
 * a grow stage from 0 to 3. Starting a new wave stops the running ones through StopAllCoroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using Input = Mimenia.SDK.Input;

public class FarmBarnAnimatorsController : MonoBehaviour
{
    /// <summary>
    /// Static, so the flag is shared by every controller. It is true while one of the wave
    /// coroutines is running.
    /// </summary>
    public static bool inProcess = false;
    [NonSerialized, HideInInspector] public EntityView View;
    [NonSerialized, HideInInspector] public ComponentJobQueueData JobData;

    [SerializeField]
    public FarmBarnAnimator[] animators;

    public float speed = 1;

    /// <summary>
    /// Null until the view exists and its entity is an EntityFarm. Most handlers bail out on null.
    /// </summary>
    public EntityFarm Farm
    {
        get
        {
            if (View != null)
                return View.Entity as EntityFarm;

            return null;
        }
    }

    private void Awake()
    {
        // GetComponentInParent also checks this GameObject, so the second lookup only matters if
        // the first returns null.
        View = GetComponentInParent<EntityView>() ?? GetComponent<EntityView>();
        
        if (View == null || View.Entity == null)
        {
            return;
        }

        // Setup is deferred until the entity reports it was created, because the job data is read
        // from the entity then.
        View.Entity.OnThisEntityVisibility += EntityOnOnThisEntityVisibility;
    }

    private void OnDestroy()
    {
        // Removes every handler added in Event, so a destroyed controller no longer gets queue
        // callbacks.
        if (JobData != null)
        {
            JobData.OnDropClaimed -= OnDropUpdate;
            JobData.OnProduceUpdate -= OnProduceUpdate;
            JobData.OnProduceFinish -= OnProduceFinish;
            JobData.OnProduceBegin -= OnProduceBegin;
        }

        if (View != null && View.Entity != null)
        {
            View.Entity.OnThisEntityVisibility -= EntityOnOnThisEntityVisibility;
        }
    }

    private void EntityOnOnThisEntityVisibility(EntityView entityView, bool create)
    {
        if (create)
        {
            Event();
        }
    }

    /// <summary>
    /// Can run more than once for the same entity. Owner assignment and the event wiring are
    /// written so that repeating them is harmless.
    /// </summary>
    private void Event()
    {
        if (Farm == null)
        {
            return;
        }

        foreach (var animator in animators)
        {
            animator.Owner = this;
        }

        JobData = View.Entity.GetData<ComponentJobQueueData>();
        if (JobData == null)
        {
            Debug.LogError("Entity does not have ComponentJobQueueData");
            return;
        }

        // Removing before adding keeps each handler attached once, even when Event runs again.
        JobData.OnDropClaimed -= OnDropUpdate;
        JobData.OnProduceUpdate -= OnProduceUpdate;
        JobData.OnProduceFinish -= OnProduceFinish;
        JobData.OnProduceBegin -= OnProduceBegin;
        JobData.OnDropClaimed += OnDropUpdate;
        JobData.OnProduceUpdate += OnProduceUpdate;
        JobData.OnProduceFinish += OnProduceFinish;
        JobData.OnProduceBegin += OnProduceBegin;

        // Restores the state of a running job or of a waiting drop right after setup.
        if (JobData.GetCurrentJob() != null)
        {
            InProcessAll(FarmBarmAnimState.grow);
           OnProduceUpdate(JobData, JobData.GetCurrentJob());
        }

        else if(JobData.GotDrop())
        {
            InProcessAll(FarmBarmAnimState.ready);
            OnProduceFinish(JobData, JobData.GetCurrentJob());
        }
    }

    /// <summary>
    /// Stops any wave, then sets the busy flag on each animator not already in nextState. Passing
    /// false lets those animators return to idle.
    /// </summary>
    private void InProcessAll(FarmBarmAnimState nextState, bool _inProcess = true)
    {
        StopAllCoroutines();
        foreach (var anim in animators)
        {
            if (anim.currentState != nextState)
            {
                anim.inProcess = _inProcess;
            }
        }
    }

    /// <summary>
    /// Returns to idle only the animators whose busy flag is false.
    /// </summary>
    private void ClearAll()
    {
        StopAllCoroutines();
        foreach (var anim in animators)
        {
            anim.StopAnimation();
        }
    }

    /// <summary>
    /// Tests a distance ring from distance minus 1 up to distance. For example, 1.5 accepts
    /// distances in (0.5, 1.5], while 1 or less accepts anything up to distance.
    /// </summary>
    bool CheckPos(Vector3 a, Vector3 b, float distance = 1.5f)
    {
        float minDistance = distance - 1;

        if (minDistance > 0)
        {
            float dist = Vector3.Distance(a, b);
            
            return dist <= distance && dist > minDistance;
        }

        return Vector3.Distance(a, b) <= distance;
    }


    public void StartGrowAnim(FarmBarmAnimState state, FarmBarnAnimator currentAnim, string dropName)
    {
        StartCoroutine(StartAnimation(state, currentAnim, dropName));
    }

    /// <summary>
    /// Plays the state on the chosen animator first, waits 0.2 s, then moves outward one ring at a
    /// time. It pauses 0.1 s after a ring where any animator changed, and one frame otherwise.
    /// </summary>
    IEnumerator StartAnimation(FarmBarmAnimState state, FarmBarnAnimator currentAnim, string dropName)
    {
        var counts =  Neighbors(currentAnim);

        currentAnim.TryStartAnimation(state, dropName);
        yield return new WaitForSeconds(0.2f);

        foreach (var neighbors in counts)
        {
            bool isFind = false;
            foreach (var neighbor in neighbors)
            {
                inProcess = true;
                if(neighbor.TryStartAnimation(state, dropName))
                {
                    isFind = true;
                }
            }

            if (isFind)
            {
                yield return new WaitForSeconds(0.1f);
            }

            else
            {
                yield return null;
            }
        }
        inProcess = false;
    }
    /// <summary>
    /// Groups the other animators into rings of width 1 around currentAnim. Radius 1 holds
    /// distances up to 1, radius 2 holds (1, 2], and so on. With a farthest distance of 3.2 the
    /// radius runs from 1 to 5, giving five rings.
    /// </summary>
    public List<List<FarmBarnAnimator>> Neighbors(FarmBarnAnimator currentAnim)
    {
        List<List<FarmBarnAnimator>> neighbors = new List<List<FarmBarnAnimator>>();

        // The outer bound uses only the first and last animators in the array. The array must not
        // be empty.
        var firstMaxDistance = Vector3.Distance(currentAnim.myPosition, animators[0].myPosition);
        var secondMaxDistance = Vector3.Distance(currentAnim.myPosition, animators[animators.Length - 1].myPosition);

        float radius = 1;
        float maxDistance = firstMaxDistance > secondMaxDistance ? firstMaxDistance : secondMaxDistance;
        
        while(radius <= maxDistance + 2.5f)
        {
            List<FarmBarnAnimator> temp = new List<FarmBarnAnimator>();

            foreach(var anim in animators)
            {
                if(anim == currentAnim)
                {
                    continue;
                }

                if(CheckPos(currentAnim.myPosition, anim.myPosition, radius))
                {
                    temp.Add(anim);
                }
            }

            radius++;
            neighbors.Add(temp);
        }

        return neighbors;
    }
    /// <summary>
    /// Starts the state on each animator in array order. It waits 0.5 s after each one that
    /// changed, and a single frame after each one already in that state.
    /// </summary>
    IEnumerator StartAnimation(FarmBarmAnimState state, string dropName)
    {
        foreach (var anims in animators)
        {
            inProcess = true;
            if (!anims.TryStartAnimation(state, dropName))
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(0.5f);
        }
        inProcess = false;
    }

    /// <summary>
    /// A claimed drop clears busy flags outside harvest and starts a sequential harvest wave named
    /// after that drop.
    /// </summary>
    private void OnDropUpdate(ComponentJobQueueData arg1, EntityDrop drop)
    {
        if (Farm == null)
        {
            return;
        }

        InProcessAll(FarmBarmAnimState.harvest, false);
        StopAllCoroutines();

        StartCoroutine(StartAnimation(FarmBarmAnimState.harvest, drop.AsItem.name));
    }

    /// <summary>
    /// Puts every animator straight into the ready clip, named after the first drop in the queue,
    /// with no wave.
    /// </summary>
    private void OnProduceFinish(ComponentJobQueueData jobData, EntityJob job)
    {
        if(jobData == null)
        {
            return;
        }

        StopAllCoroutines();

        foreach (var anim in animators)
        {
            anim.StartAnimation(FarmBarmAnimState.ready, jobData.GetDrop().First().AsItem.name);
        }
    }

    private void OnProduceUpdate(ComponentJobQueueData jobData, EntityJob job)
    {
        if (Farm == null)
        {
            return;
        }

        var dataItem = jobData.Settings.RecipeList.Find(x => x.Item.id == job.AsItem.id);
        // Stage = 3 - (int)(3 × (remaining - 1) / recipe time), where recipe time is 60 if the
        // recipe is not found. With a time of 60 and 41 remaining: 3 × 40 / 60 = 2, so stage 1.
        // With 1 remaining, the stage is 3.
        var currentAnimStage = 3 - (int)(3f * ((jobData.GetCurrentJob().endingTime - Clocks.time) - 1) / (dataItem == null ? 60 : dataItem.Time));

        foreach (var anim in animators)
        {
            // Only animators already marked busy switch to the new stage clip.
            anim.TryStartAnimation(job.AsItem.name, currentAnimStage);
        }
    }


    void CheckStartAnim(string dropName, FarmBarmAnimState state = FarmBarmAnimState.grow)
    {
        StopCoroutine(CheckAnimation(state, dropName));
        StartCoroutine(CheckAnimation(state, dropName));
    }

    /// <summary>
    /// While the left button is held, each frame projects the pointer to navigation coordinates and
    /// hovers every animator within 0.5 of it. On release, a ring wave starts from the last
    /// animator in the array.
    /// </summary>
    IEnumerator CheckAnimation(FarmBarmAnimState state, string dropName)
    {
        
        while (Input.GetMouseButton(0))
        {
            Vector3 currentPos = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);

            foreach (var anim in animators)
            {
                if (CheckPos(anim.myPosition, currentPos, 0.5f))
                {
                    anim.MouseEnter(state == FarmBarmAnimState.grow);
                }
            }

            yield return null;
        }

        int start = animators.Length - 1;

        StartGrowAnim(state, animators[start], dropName);
        StopCoroutine(CheckAnimation(state, dropName));
    }
    /// <summary>
    /// A new job clears busy flags, drops idle animators back to idle, and starts a sequential grow
    /// wave for the job's item.
    /// </summary>
    private void OnProduceBegin(ComponentJobQueueData arg1, EntityJob job)
    {
        if (Farm == null && JobData.GetCurrentJob() != null)
        {
            return;
        }
        InProcessAll(FarmBarmAnimState.grow, false);
        ClearAll();
        StopAllCoroutines();

        StartCoroutine(StartAnimation(FarmBarmAnimState.grow, job.AsItem.name));
    }

    /// <summary>
    /// Rebuilds the animator list from the children and makes this controller their owner.
    /// </summary>
    public void FindIcons()
    {
        animators = GetComponentsInChildren<FarmBarnAnimator>();

        foreach (var anim in animators)
        {
            anim.Owner = this;
        }
    }

   
    /// <summary>
    /// Picks a yard point on a random path waypoint that is at least about 0.89 (squared distance
    /// 0.8) from every animator except _except. Without a path, it returns a random point from the
    /// yard size instead.
    /// </summary>
    public Vector3 GetYardPosition(FarmBarnAnimator _except = null)
    {
        var path = Farm.GetPath();

        if (path == null)
        {
            return Extensions.RandomXZ(Farm.YardSize, -0.4f, 0.4f);
        }

        int attempt = 0;
        Vector3 position = Vector3.zero;

        // Tries at most five times and returns the last sample even if it is still busy.
        while (attempt++ < 5)
        {
            var unitPathPosition = path.GetRandom();
            position = unitPathPosition.GetRandomPoint(true, View.gameObject.transform);

            bool isBusy = false;

            foreach (var unit in animators)
            {
                if (_except == unit)
                {
                    continue;
                }
                if ((unit.transform.localPosition - position).sqrMagnitude < 0.8f)
                {
                    isBusy = true;
                    break;
                }
            }

            if (!isBusy)
            {
                break;
            }
        }

        return position;
    }
}
