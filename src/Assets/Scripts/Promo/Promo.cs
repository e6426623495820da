/*
 * Drives a scripted promo scene. OnEnable waits, closes all windows and plays the cutscene. The
 * cutscene can then call the public step methods: BaseShow, DynamicShow, Ready, Collect and
 * Message. Each step does nothing outside play mode and runs its effects in coroutines. Entities
 * is rebuilt in the editor from the house, farm and shop batches and sorted along a diagonal.
 * Ready sweeps through it in that order and Collect sweeps back in reverse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CinemaDirector;
using System;
using Mimenia.SDK.GUI;

public class Promo : MonoBehaviour
{
    public Cutscene TargetCutscene;

    public BatchAnimatorBase[] ShowersBasic;
    public BatchAnimatorBase[] ShowersDynamic;

    public BatchShower[] Houses;
    public BatchShower[] Shops;
    public BatchShower[] Farms;
    public GameObject ElvisPrefab;
    public Bubble Bubble;

    [SerializeField]
    List<Entity> Entities = new List<Entity>();
    
    /// <summary>
    /// Subscribes CantOpen to the global window gate. It also makes every shop batch, once fully
    /// shown, play the "start" state on each target's child Animator.
    /// </summary>
    private void Awake() {
        WindowBase.CanOpenGlobal += CantOpen;

        foreach (var house in Shops) {
            house.OnFinish += t => {
                foreach (var target in t.Targets) {
                    target.GetComponentInChildren<Animator>().Play("start");
                }
            };
        }
    }

    /// <summary>
    /// Handler for WindowBase.CanOpenGlobal; it returns false for every window it is given.
    /// </summary>
    bool CantOpen(WindowBase _windowBase) {
        return false;
    }

    private void OnEnable() {
        if(TargetCutscene != null) {
            // After a delay of 4, closes every open window and starts the cutscene. Nothing
            // happens when no cutscene is assigned.
            this.CallTimeout(() => {
                GUIManager.Instance.CloseAllWindows(true);
                TargetCutscene.Play();
            }, 4);
        }
    }

    public void BaseShow() {
        if (!Application.isPlaying) return;
        // Only this step stops the coroutines already running on this component before starting
        // its own.
        StopAllCoroutines();
        StartCoroutine(baseShow());
    }

    public void DynamicShow() {
        if (!Application.isPlaying) return;
        StartCoroutine(dynamicShow());
    }
    
    public void Ready() {
        if (!Application.isPlaying) return;
        StartCoroutine(ready());
    }

    public void Collect() {
        if (!Application.isPlaying) return;
        StartCoroutine(collect());
    }

    public void Message() {
        if (!Application.isPlaying) return;
        // Places a new copy of the Bubble template under the bubble node of ElvisPrefab's
        // transform. SetParent with false keeps local values, and the position is then reset to
        // the node's origin.
        var node = Bubbles.GetBubbleNode(ElvisPrefab.transform);
        var bubble = Instantiate(Bubble.gameObject).GetComponent<Bubble>();
        bubble.transform.SetParent(node, false);
        bubble.transform.localPosition = Vector3.zero;
    }

    public void CallSteamship() {
        if (!Application.isPlaying) return;
    }

    #region Coroutines
    #region BaseShow

    /// <summary>
    /// Starts each shower 0.5 s after the previous one without waiting for it to finish, so the
    /// batches overlap.
    /// </summary>
    IEnumerator baseShow() {
        foreach(var shower in ShowersBasic) {
            shower.Show();

            yield return new WaitForSeconds(0.5f);
        }
    }

    #endregion
    #region DynamicShow

    IEnumerator dynamicShow() {
        foreach (var shower in ShowersDynamic) {
            shower.Show();
            yield return new WaitForSeconds(0.5f);
        }
        // After the dynamic showers, starts the grow animation on the first animator of each farm
        // target's controller.
        foreach(var batch in Farms) {
            foreach(var target in batch.Targets) {
                var controller = target.GetComponentInChildren<PromoFarmBarnAnimatorsController>();
                controller.StartGrowAnim(FarmBarmAnimState.grow, controller.animators.First(null));
            }
        }
    }

    #endregion
    #region Ready
    /// <summary>
    /// Entities is sorted by OnValidate, so bubbles appear along that diagonal 0.04 s apart. An
    /// entity of any other kind is skipped without a wait.
    /// </summary>
    IEnumerator ready() {
        foreach(var entity in Entities) {
            BubbleGroup group;
            switch (entity.Kind) {
                case Kind.Farm:
                    AudioController.Play("sell", entity.Target);
                    var farmAppeaters = entity.Target.GetComponentInChildren<PromoFarmBarnAnimatorsController>();
                    farmAppeaters.OnProduceFinish(null, null);
                    group = Bubbles.ShowCustom(Bubbles.GetBubbleNode(entity.Target), "coin", new[] { Bubbles.BGood() });
                    break;
                case Kind.House:
                    AudioController.Play("coin", entity.Target);
                    group = Bubbles.ShowCustom(Bubbles.GetBubbleNode(entity.Target), "coin", new[] { Bubbles.BCoin() });
                    break;
                case Kind.Shop:
                    AudioController.Play("boxPut", entity.Target);
                    group = Bubbles.ShowCustom(Bubbles.GetBubbleNode(entity.Target), "coin", new[] { Bubbles.BCoin() });
                    break;
                default:
                    continue;
            }
            ShowAnim(group.gameObject);
            yield return new WaitForSeconds(0.04f);
        }
    }

    #endregion
    #region Collect

    /// <summary>
    /// Walks Entities backwards while j counts up from 1, so the payout grows with each one. The
    /// first house processed drops 125 and the next 150. Shops pay 500 + 25j, and farms drop 50 +
    /// 5j of the secondary currency. Every entity also drops 1 exp.
    /// </summary>
    IEnumerator collect() {
        for (int j = 1, i = Entities.Count - 1; i >= 0; i--, j++) {
            var entity = Entities[i];
            var node = Bubbles.GetBubbleNode(entity.Target);
            Bubbles.HideAll(node, false);
            switch (entity.Kind) {
                case Kind.House: {
                    AudioController.Play("coin", entity.Target);
                    DropContainer.Instance.Drop(ItemDatabase.instance.basicCurrencyId, 100 + j * 25, node.gameObject);
                } break;
                case Kind.Shop: {
                    AudioController.Play("coin", entity.Target);
                    entity.Target.GetComponentInChildren<Animator>().Play("end");
                    DropContainer.Instance.Drop(ItemDatabase.instance.basicCurrencyId, 500 + j * 25, node.gameObject);
                } break;
                case Kind.Farm: {
                    AudioController.Play("boxPick", entity.Target);
                    var farmAppeaters = entity.Target.GetComponentInChildren<PromoFarmBarnAnimatorsController>();
                    foreach (var animator in farmAppeaters.animators) {
                        animator.StartAnimation(FarmBarmAnimState.harvest, 1);
                    }
                    DropContainer.Instance.Drop(ItemDatabase.instance.secondaryCurrency.id, 50 + j * 5, node.gameObject);
                } break;
            }
            AudioController.Play("exp");
            DropContainer.Instance.Drop(ItemDatabase.instance.expId, 1, node.gameObject);
            yield return new WaitForSeconds(0.02f);
        }
    }

    #endregion
    #endregion

    #region Common
    
    /// <summary>
    /// Pops the bubble group's parent from 0.1 through 1.1 to 1 over 0.2 s, using the parent's
    /// current scale as the base.
    /// </summary>
    void ShowAnim(GameObject _target) {
        Vector3 scale = _target.transform.parent.localScale;
        var size = new[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one };
        TweenScaleMulti.Begin(_target.transform.parent.gameObject, 0.2f, scale, size);
    }

    #endregion

    enum Kind {
        House, Shop, Farm
    }

    /// <summary>
    /// Serializable so that the list built in the editor is saved with the scene.
    /// </summary>
    [Serializable]
    class Entity {
        public Kind Kind;
        public Transform Target;
    }

    /// <summary>
    /// Rebuilds the entity list from the Houses, Farms and Shops batches, then sorts it by each
    /// position projected onto the normalized (-1, 0, 1). A target at (1, 0, 0) projects to about
    /// -0.71 and so sorts before one at the origin. A target that is null would throw here.
    /// </summary>
    void OnValidate() {
        Entities.Clear();
        foreach(var house in Houses) {
            foreach(var target in house.Targets) {
                Entities.Add(new Entity() {
                    Kind = Kind.House,
                    Target = target.transform
                });
            }
        }
        foreach (var farm in Farms) {
            foreach (var target in farm.Targets) {
                Entities.Add(new Entity() {
                    Kind = Kind.Farm,
                    Target = target.transform
                });
            }
        }
        foreach (var shop in Shops) {
            foreach (var target in shop.Targets) {
                Entities.Add(new Entity() {
                    Kind = Kind.Shop,
                    Target = target.transform
                });
            }
        }
        var normal = new Vector3(-1, 0, 1).normalized;
        Entities.Sort((Entity l, Entity r) =>{
            float diff = Vector3.Dot(l.Target.position, normal) - Vector3.Dot(r.Target.position, normal);
            return Math.Sign(diff);
        });
    }
}
