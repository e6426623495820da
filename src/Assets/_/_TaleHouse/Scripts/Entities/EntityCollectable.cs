/*
 * Makes a map entity collectable a limited number of times, optionally at the cost of one required
 * item. Init reads the lives count and the required item from the entity's filter values.
 * CanCollect and Collect both refuse while a collect animation is running. Collect consumes the
 * item, lets the static OnCollect handlers veto, lowers lives and raises OnCollected. It then
 * finishes either at once or after the coroutine supplied by OnCollectAnimation; in both cases
 * DoCollect plays the deferred item effects and removes the emptied object. Lives is saved under
 * "lv".
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Объект может подбираться на карте при совпадении необходимых условий
    /// </summary>
    [RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter), typeof(ComponentAnimator))]
    public abstract class EntityCollectable : EntityBase
    {
        /// <summary>
        /// Событие выражает возможность подобрать
        /// </summary>
        public static event Func<EntityCollectable, bool, bool> OnCollect;

        /// <summary>
        /// Событие триггерит анимацию подбора
        /// </summary>
        public static event Func<EntityCollectable, IEnumerator> OnCollectAnimation;

        /// <summary>
        /// Событие сработает после подбора
        /// </summary>
        public static event Action<EntityCollectable> OnCollected;

        protected ComponentAnimatorData anims;

        /// <summary>
        /// Handle of the running collect animation. It is set when the animation starts and cleared
        /// when it ends, and while it is set CanCollect and Collect both return false.
        /// </summary>
        private Coroutine CurrentAnimation;

        /// <summary>
        /// Максимально количество жизней
        /// </summary>
        public byte LivesMax { get; protected set; }

        /// <summary>
        /// Необходимый для подбора предмет
        /// </summary>
        public ItemData ItemRequired { get; protected set; }

        /// <summary>
        /// Количество доступных подборов
        /// </summary>
        public byte Lives { get; protected set; }

        private FilterValuesLocalData GetFilter()
        {
            // Logs an error and returns null when the entity has no local filter values, so
            // callers must check the result.
            var _filter = FilterValues.GetLocals(EntityData);
            if (!_filter)
            {
                Debug.LogError("FilterValues not found!");
                return null;
            }

            return _filter;
        }

        protected override void Init()
        {
            base.Init();

            // Without filter values Init stops here, and LivesMax, Lives, ItemRequired and anims
            // keep their defaults.
            var _filter = GetFilter();
            if (!_filter)
            {
                return;
            }

            // When the filter lacks these keys, lives default to 1 and the required item to none.
            // Lives then starts full.
            LivesMax = _filter.GetValue("Lives", (byte)1);
            ItemRequired = _filter.GetValue("Required", (ItemData)null);
            Lives = LivesMax;
            
            anims = GetData<ComponentAnimatorData>();
        }

        /// <summary>
        /// Проверка возможности подбора
        /// </summary>
        public virtual bool CanCollect()
        {
            if (CurrentAnimation != null)
            {
                return false;
            }
            
            // True when there is no required item, or when the player holds at least one of it.
            // This checks only ownership; Collect separately checks that one can be removed.
            return !ItemRequired || Player.Items.ItemCount(ItemRequired.id) > 0;
        }

        /// <summary>
        /// Подобрать (необходима проверка CanCollect before this)
        /// </summary>
        public virtual bool Collect(bool _forced = false)
        {
            if (CurrentAnimation != null)
            {
                return false;
            }

            // A forced collect skips both the item check and the item's removal.
            var _isRequireItem = !_forced && ItemRequired;
            if (_isRequireItem && !Player.Items.CanRemoveItem(ItemRequired.id, 1))
            {
                return false;
            }
            
            // Item effects are deferred between EffectDelayBegin and EffectDelayEnd, and the
            // captured stack is played later in DoCollect. On a veto the delay is still ended, so
            // each begin keeps its matching end.
            Player.Items.EffectDelayBegin();
            {
                if (!OnCollect.Execute(this, _forced, Extensions.FuncMode.All, true))
                {
                    Player.Items.EffectDelayEnd();
                    return false;
                }
            }

            var _stack = Player.Items.EffectDelayEnd();
            {
                if (_isRequireItem)
                {
                    // The item is removed only after the handlers have accepted, so a veto costs
                    // the player nothing.
                    Player.Items.RemoveItem(ItemRequired.id, 1, ViewGameObject, StatisticTag.UNIT);
                }

                // Lives drop before OnCollected, so handlers see the new count. With LivesMax 3,
                // the third collect leaves 0 and marks the entity temporary.
                CollectLivesChange();

                OnCollected.Execute(this);

                if (Lives <= 0)
                {
                    IsTemporary = true;
                }

                // Only the last subscriber's enumerator is used, as with any multicast delegate
                // that returns a value. When one is given, Collect returns true at once and
                // DoCollect runs after the animation coroutine ends.
                if (OnCollectAnimation != null)
                {
                    var _anim = OnCollectAnimation(this);
                    if (_anim != null)
                    {
                        Player.StartCoroutine(CompleteCollection(_anim, () => DoCollect(_stack)));
                        return true;
                    }
                }
            }

            return DoCollect(_stack);
        }

        /// <summary>
        /// Выполняет подбор предметов
        /// </summary>
        private bool DoCollect(PlayerItems.EffectStack _stack)
        {
            foreach (var _item in _stack.Stack)
            {
                // Deferred effects are attributed to this view object before they are played.
                _item.Object = ViewGameObject;
            }
            Player.Items.EffectDelayExecute(_stack);

            // Once lives are used up, the entity is destroyed but keeps its view. The view is
            // tweened toward zero scale and destroyed after the same 0.8 seconds.
            if (Lives <= 0 && ViewGameObject != null)
            {
                Destroy(false, false);

                TweenScaleMulti.Begin(ViewGameObject, .8f, ViewObjectTransform.localScale, Vector3.one, Vector3.one * 1.1f, Vector3.zero);
                Destroy(ViewGameObject, .8f);
            }
            return true;
        }

        private IEnumerator CompleteCollection(IEnumerator _anim, Action _onComplete)
        {
            // The animation runs as its own coroutine so that its handle can be stored and
            // awaited.
            CurrentAnimation = Player.StartCoroutine(_anim);
            yield return CurrentAnimation;
            CurrentAnimation = null;
            _onComplete();
        }

        protected virtual void CollectLivesChange()
        {
            // The guard stops the byte from wrapping from 0 to 255.
            if (Lives > 0)
            {
                Lives--;
            }
        }

        public override JsonObject Serialize()
        {
            var _json = base.Serialize();

            _json.Add("lv", Lives);

            return _json;
        }

        public override void Deserialize(JsonObject _data)
        {
            base.Deserialize(_data);

            // A save without "lv" restores full lives.
            Lives = JSONHelper.Get(_data, "lv", LivesMax);
        }
    }
}
