/*
 * Collectable garbage that cannot be dragged and shows an animator state for each remaining life.
 * A default instance saves only its ID and lives, and OnRemoved is raised whenever it is destroyed
 * outside clearing.
 */
using System;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities
{
    public class EntityGarbage : EntityCollectable
    {
        public static event Action<EntityGarbage> OnRemoved;
        
        protected override void Init()
        {
            base.Init();

            GetData<ComponentMapObjectData>().IsDraggable = false;
        }

        protected override void OnViewEnable()
        {
            anims.SwitchToState("Idle_" + Lives);
        }

        public override JsonObject Serialize()
        {
            if (!IsDefault)
            {
                return base.Serialize();
            }

            // An untouched default instance saves nothing.
            if (Lives == LivesMax)
            {
                return null;
            }
            
            var _json = new JsonObject();
            _json.Add("eId", ID);
            _json.Add("lv", Lives);

            return _json;
        }

        protected override void CollectLivesChange()
        {
            // The state is chosen before the decrement: with 2 lives this plays "Harvest_2" and
            // leaves 1.
            anims.SwitchToState("Harvest_" + Lives);
            
            base.CollectLivesChange();
        }

        public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
        {
            if (!_isClearing)
            {
                OnRemoved.Execute(this);
            }
            base.Destroy(_isClearing, _removeViewObject);
        }
    }
}
