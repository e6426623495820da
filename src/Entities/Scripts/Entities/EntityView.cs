/*
 * A Unity component on an entity's GameObject that links back to its EntityBase. It lazily
 * provides a bubble node and a "childs" node, under which child entity views are parented. Awake
 * caches the Transform that both nodes rely on.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

[SelectionBase]
public class EntityView : MonoBehaviour, IEntityView
{
    [System.NonSerialized]
    public EntityBase Entity;
    
    [System.NonSerialized]
    public Transform Transform;
    
    [System.NonSerialized]
    private Transform bubbleNode;

    [System.NonSerialized]
    private Transform childNode;

    public Transform BubbleNode
    {
        get
        {
            Transform result;
            if (bubbleNode != null)
            {
                result = bubbleNode;
            }
            else
            {
                result = bubbleNode = Bubbles.GetBubbleNode(Transform);
            }
            return result;
        }
    }

    public bool ChildNodeExists => childNode != null;

    public Transform ChildNode
    {
        get
        {
            if (childNode == null)
            {
                var newNode = new GameObject("childs");
                childNode = newNode.transform;
                var t = Transform;
                var mapObject = GetComponent<MapObject>();
                // Sits under the MapObject's ScalingRoot when one exists, so children follow that
                // scaling; otherwise it sits under this transform. Its local transform is then
                // reset.
                childNode.SetParent(mapObject != null ? mapObject.ScalingRoot.transform : t, false);
                childNode.localScale = Vector3.one;
                childNode.localPosition = Vector3.zero;
                childNode.localRotation = Quaternion.identity;
            }
            return childNode;
        }
    }

    private IEntityView[] viewInterfaces;

    /// <summary>
    /// Collected once, including inactive children and this component itself; views added later are
    /// not picked up.
    /// </summary>
    public IEntityView[] ViewInterfaces => viewInterfaces ?? (viewInterfaces = GetComponentsInChildren<IEntityView>(true));

    protected virtual void Awake()
    {
        Transform = this.gameObject.transform;
    }

    protected virtual void Start()
    {
    }

	public virtual void Init(EntityBase _base, EntityData _data)
    {
    }
}
