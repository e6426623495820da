/*
 * Represents one fence segment on the map. Set registers it with MapSimple at its tile's node
 * position, and destroying it removes it again. Taps come in through IClickable and are passed to
 * the HouseFenceBuilder singleton. SetDoor and SetFence swap the child sprite.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Fences
{
    public class FenceView : MonoBehaviour, IEventSystemHandler, IClickable, IMapObject
    { 
        /// <summary>
        /// The explicit IMapObject members return the MonoBehaviour's own gameObject and transform.
        /// </summary>
        GameObject IMapObject.gameObject
        {
            get { return base.gameObject;}
        }

        Transform IMapObject.transform
        {
            get { return base.transform;}
        }

        public FenceTile Tile;
        
        [SerializeField] 
        private Sprite Door;
        [SerializeField] 
        private Sprite Fence;
        
        /// <summary>
        /// Static, so every fence reports the same footprint: 0.5 by 0.5 with no height.
        /// </summary>
        private static Vector3 size = new Vector3(0.5f, 0, 0.5f);
        
        void OnTap()
        {
           HouseFenceBuilder.Instance.OnClick(this);
        }

        /// <summary>
        /// Returns false and leaves the current sprite in place when no door sprite is assigned, so
        /// the caller can tell whether a door was shown.
        /// </summary>
        public bool SetDoor()
        {
            if (Door != null)
            {
                GetComponentInChildren<SpriteRenderer>().sprite = Door;
                return true;
            }

            return false;
        }
        
        public void SetFence()
        {
            if (Fence != null)
            {
                GetComponentInChildren<SpriteRenderer>().sprite = Fence;
            }
        }

        public void Set()
        {
            // Tile must be assigned before this call, because its node supplies the position.
            MapSimple.Instance.ObjectPut(this, Tile.Node.position, -1);
        }

        void OnDestroy()
        {
            MapSimple.Instance.ObjectRemove(this);
        }
        
        public Vector3 Size { get { return size; } }
        
        public bool IsClickable { get { return true; } }
        
        public bool IsDynamic { get { return false; } }

        void IClickable.OnTap()
        {
            OnTap();
        }
    }
}
