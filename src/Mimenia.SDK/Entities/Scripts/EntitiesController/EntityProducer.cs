/*
 * Runs a production building's job queue: a job is started from a recipe by paying its components,
 * and finished output is collected with bonus multipliers. Init must run first, because it fetches
 * the job queue, map-object and animator data that every other member uses. It also hooks queue
 * events so that the animator's "on" flag and the static OnStart and OnReady events follow
 * production. StartJob needs the producer to be idle, meaning no job and no uncollected drop.
 * TryCollect needs a drop, lets OnTryCollect listeners veto, claims all drops with bonuses from
 * nearby decorations and fences, then shows the item effects after a short delay.
 */
using System;
using Mimenia.SDK;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [RequireComponent(typeof(ComponentJobQueue))]
    public abstract class EntityProducer : EntityBase
    {
        protected ComponentMapObjectData map;
        protected ComponentAnimatorData anim;
        
        public ComponentJobQueueData jobs { get; protected set; }

        protected EntityProducer()
        {
        }

        protected override void Init()
        {
            base.Init();

            // jobs is used below and in the other members without a null check, while map and anim
            // may be absent.
            jobs = GetData<ComponentJobQueueData>();
            map   = GetData<ComponentMapObjectData>();
            anim  = GetData<ComponentAnimatorData>();
            
            // The animator flag is only driven when animator data exists. On finish it is cleared
            // only if the queue holds no further job, so jobs that run back to back keep it on.
            if(anim != null)
            {
                jobs.OnProduceBegin += (_data, _job) =>
                {
                    anim.SetBool("on", true);
                };
                
                jobs.OnProduceFinish += (_data, _job) =>
                {
                    if(!jobs.GotJob())
                        anim.SetBool("on", false);
                };
            }

            // The static events are shared by every producer and pass this instance, so listeners
            // must tell producers apart by the argument.
            jobs.OnProduceBegin += (_data, _job) =>
            {
                OnStart.Execute(this);
            };

            jobs.OnProduceFinish += (_data, _job) =>
            {
                OnReady.Execute(this);
            };
        }

        /// <summary>
        /// Re-announces the current state when the view is enabled. With the base IsIdle, a
        /// producer holding a drop is ready and never idle, so at most one of the two events fires.
        /// </summary>
        protected override void OnViewEnable()
        {
            if (IsReady())
            {
                OnReady.Execute(this);
            }
            if(IsIdle())
            {
                OnIdle.Execute(this);
            }
        }

        private void JobsOnOnProduceBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
        {
            StartDisney();
        }

        private void JobsOnOnProduceFinish(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
        {
            map.StopDisney();   
        }

        private void StartDisney()
        {
            if (CBQuestManager.currentFestivalMultiplier > 1 && jobs.GetCurrentJob() != null)
            {
                map.StartDisney();
            }
        }

        private void CBQuestManager_OnFestivalEnd()
        {
            map.StopDisney();   
        }

        #region Jobs
        public static event Func<EntityProducer, bool> OnTryCollect;
        public static event Action<EntityProducer> OnReady;
        public static event Action<EntityProducer> OnCollect;
        public static event Action<EntityProducer> OnIdle;
        public static event Action<EntityProducer> OnStart;
        
        /// <summary>
        /// Only checks that the recipe's components can be removed once; it does not check whether
        /// the producer is idle.
        /// </summary>
        public bool CanStartJob(ItemData _item)
        {
            var recipe = _item.GetRecipe(EntityData);
            return Player.Items.CanRemoveItems(recipe.Components, 1);
        }

        /// <summary>
        /// Returns false when the producer is busy or the recipe is null. If RemoveItems fails, the
        /// cost goes through Payment.Pay, whose callback later queues the job and raises OnStart.
        /// In that case true is returned before the job exists.
        /// </summary>
        public virtual bool StartJob(ItemCraftData _recipe)
        {
            if (!IsIdle()) return false;
            
            if(_recipe == null)
            {
                Debug.LogError("Reciece is null for " + EntityData);
                return false;
            }
            
            if (!Player.Items.RemoveItems(_recipe.Components, ViewGameObject, StatisticTag.RECIPE))
            {
                Payment.Pay(_recipe.Components, StatisticTag.RECIPE, delegate
                {
                    jobs.AddJob(_recipe);
                    OnStart.Execute(this);
                }, null, ViewGameObject);
                return true;
            }

            map.Pump();
            jobs.AddJob(_recipe);
            return true;
        }

        /// <summary>
        /// Uses the first recipe in the settings. An empty list leaves recipe null, so the overload
        /// logs an error and returns false, and that result is discarded here.
        /// </summary>
        public void StartJob()
        {
            ItemCraftData recipe = null;
            if (jobs.Settings.RecipeList.Count > 0)
                recipe = jobs.Settings.RecipeList[0];
            
            StartJob(recipe);
        }

        public void StartJob(ItemData _item)
        {
            var recipe = _item.GetRecipe(EntityData);
            StartJob(recipe);
        }

        public bool IsReady()
        {
            return jobs.GotDrop();
        }

        /// <summary>
        /// Virtual, so subclasses can change what counts as idle, which also gates StartJob and
        /// OnViewEnable.
        /// </summary>
        public virtual bool IsIdle()
        {
            return !jobs.GotJob() && !jobs.GotDrop();
        }

        public bool IsWorking()
        {
            return jobs.GotJob() ;
        }

        [NotNull]
        public EntityDrop[] GetDrop()
        {
            return jobs.GetDrop();
        }
        #endregion

        public struct BonusValue
        {
            public float CoinKoef;
            public float GoodsKoef;

            public BonusValue(float _coin, float _goods)
            {
                CoinKoef = _coin;
                GoodsKoef = _goods;
            }
        }
        
        /// <summary>
        /// Returns null when there is no map object. Otherwise each multiplier starts at 1 and adds
        /// each bonus node's decoration bonus, and coins also get the fence bonus. For example,
        /// decorations with coin 0.1 and 0.2, goods 0.05 each, and a fence bonus of 0.1 give coin
        /// 1.4 and goods 1.1.
        /// </summary>
        [CanBeNull]
        public Dictionary<ItemData, float> GetBonusKoef()
        {
            if (map == null || map.mapObject == null)
                return null;
            
            float coin = 1;
            float goods = 1;
            
            foreach(var node in map.mapObject.BonusNodes)
            {
                // Nodes without a map object, or whose entity is not an EntityDecoration, add
                // nothing.
                if(node.mapObject == null)
                    continue;

                var bonus = node.mapObject.data.Entity as EntityDecoration;
                if(bonus == null)
                    continue;

                coin += bonus.CoinBonus;
                goods += bonus.GoodsBonus;
            }

            coin += Fences.HouseFenceBuilder.Instance.GetCoinBonus(map.mapObject.data.Entity.ID);

            Dictionary<ItemData, float> dict = new Dictionary<ItemData, float>();
            dict.Add(Player.Items.Coins.Data, coin);
            dict.Add(Player.Items.Goods.Data, goods);
            return dict;
        }
        
        public bool TryCollect()
        {
            if(!IsReady()) return false;
            
            // Collection continues only if executing the OnTryCollect listeners in FuncMode.Any
            // returns true.
            bool collect = OnTryCollect.Execute(this, Extensions.FuncMode.Any, true);
            if (!collect)
                return false;

            // Item effects raised while claiming are held between EffectDelayBegin and
            // EffectDelayEnd. On a failed claim the delay is ended before returning, so it is
            // never left open.
            Player.Items.EffectDelayBegin();
            if(!jobs.ClaimDropAll(true, GetBonusKoef()))
            {
                Player.Items.EffectDelayEnd();
                return false;
            }

            map.Pump();
            var effects = Player.Items.EffectDelayEnd();
            Controller.StartCoroutine(WaitAndDrop(effects));
            OnCollect.Execute(this);
            OnIdle.Execute(this);
            return true;
        }

        /// <summary>
        /// Waits 0.4 s, or 0.1 s for the Farm category. Then, if a view exists, each effect is
        /// anchored to the bubble node (non-farm) or the view object (farm). Items whose database
        /// category casts to more than 1 go to the player HUD and the rest use Auto.
        /// </summary>
        protected virtual IEnumerator WaitAndDrop(PlayerItems.EffectStack stack)
        {
            yield return new WaitForSeconds(EntityData.Category != EntityCategory.Farm ? .4f : .1f);
            foreach(var item in stack.Stack)
            {
                if (ViewObject != null)
                {
                    item.Object = EntityData.Category != EntityCategory.Farm ? BubbleNode.gameObject : ViewGameObject;
                }
                item.Type = (int)ItemDatabase.instance[item.ID].Category > 1 ? DisplayType.ToPlayerHud : DisplayType.Auto;
            }
            Player.Items.EffectDelayExecute(stack);
        }
    }
}
