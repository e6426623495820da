/*
 * Drives a tappable map object that switches between an active PRODUCE state and an inactive IDLE
 * state. Tapping it while active asks ClickerManager to register the click, and a successful click
 * deactivates it. Its view-enable hook does nothing and Serialize returns null.
 */
namespace Mimenia.SDK.Entities
{
    public class EntityClicker : EntityGarbage 
    {
        public bool IsAvailable;
        private bool isActive;
        private ComponentMapObjectData map;
        
        public EntityClicker()
        {

        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                // Every assignment triggers a state change, even to the current value.
                StateChange(value ? EntityState.PRODUCE : EntityState.IDLE);
            }
        }

        protected override void Init()
        {
            base.Init();
            map = GetData<ComponentMapObjectData>();
            map.OnSelectFirst += OnTap;
            IsAvailable = true;
        }

        private bool OnTap(bool _b)
        {
            if (IsActive)
            {
                if(ClickerManager.Instance.DoClick(this))
                    IsActive = false;
                
                return true;
            }

            return false;
        }

        protected override EntityState OnStateChanged(EntityState _newState)
        {
            if (_newState == EntityState.BROKEN || _newState == EntityState.IDLE)
            {
                // Entering a new state plays idle or grow, while re-entering the same state plays
                // harvest or ready. Clickability follows, with priority 15 while active.
                anims.SwitchToState(CurrentEntityState != _newState ? "idle" : "harvest");
                map.IsClickableSet(this, false, 0);
            }
            else
            {
                anims.SwitchToState(CurrentEntityState != _newState ? "grow" : "ready");
                map.IsClickableSet(this, true, 15);
            }
            
            return _newState;
        }

        protected override void OnViewEnable()
        {
        }

        public override JsonObject Serialize()
        {
            return null;
        }
    }
}
