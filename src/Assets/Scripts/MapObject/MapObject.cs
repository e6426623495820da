/*
 * Connects a placed map entity to Unity collision, pathfinding graph nodes and scale or selection
 * animations. The first call to Init puts the object in a shared static activation list. A single
 * coroutine works through that list a few objects per frame, building each object's box colliders
 * and passing its bounding box to Map.ApplyNavArea. Later Init calls reset scale and node lists
 * and reapply the footprint directly. OnEnable and OnDisable keep objectList current, and
 * disabling releases the graph nodes the object claimed. Select and Deselect drive a tweener,
 * created when first needed, that fades sprites and lifts children.
 */
using Mimenia.SDK.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using UnityEngine.EventSystems;

public class MapObject : MonoBehaviour, IEventSystemHandler, IClickable, IClickChargeable, IMapObject
{
    /// <summary>
    /// Raised by ActQueue once the activation queue has emptied.
    /// </summary>
    public static event Action OnAllCollidersActivated;
    /// <summary>
    /// Invoked at the end of SetCollider, after the colliders are configured and the footprint is
    /// applied.
    /// </summary>
    public static Action<MapObject> OnInit;
    /// <summary>
    /// Invoked at the end of OnDisable, after the nodes have been released.
    /// </summary>
    public static Action<MapObject> OnRemove;

    /// <summary>
    /// Colliders and bounds reach this far below the object's base. A height of 1 gives a box from
    /// -0.2 to 1.0, centred at 0.4 with size 1.2. The same value is the starting scale of the
    /// appearance tween.
    /// </summary>
    public const float ColliderSinkHeight = 0.2f;

    /// <summary>
    /// Holds every enabled MapObject; OnEnable adds to it and OnDisable removes from it.
    /// </summary>
    public static readonly List<MapObject> objectList = new List<MapObject>();

    /// <summary>
    /// Filled by SetCollider. While it is null, IsClickable only stores its flag and
    /// RequestColliders builds the colliders.
    /// </summary>
    private BoxCollider[] colliders;
    /// <summary>
    /// Assigned by SetCollider for dynamic objects only.
    /// </summary>
    private BoxCollider collider;
    /// <summary>
    /// Set once in the first Init from data.MapSize; it stays zero before that, so bounds built
    /// earlier only have the sink height.
    /// </summary>
    public Vector3 MapSize { get; private set; }
    [NonSerialized]
    public ComponentMapObjectData data;
    [System.NonSerialized]
    public EntityView View;
    [HideInInspector]
    public Pathfinding.GraphNode node;
    
    /// <summary>
    /// An object without data reports FreeWalker.
    /// </summary>
    public Type ObjectType { get { return data != null ? data.ObjectType : Type.FreeWalker; } }
    public bool Storeable { get { return data != null && data.Storeable; } }

    public BoxCollider Collider
    {
        get
        {
            // For non-dynamic objects SetCollider never assigns collider, so this returns null
            // after running it.
            if (collider == null)
                SetCollider();
            return collider;
        }
    }
    bool _isClickable = false;
    public bool IsClickable
    {
        get
        {
            return _isClickable;
        }
        set
        {
            // Before the colliders array exists, the flag is only stored. Once ActQueue has
            // activated the object, SetCollider builds colliders that read the new flag. After
            // that, the setter just toggles every cached collider.
            if (_isClickable == value) return;

            _isClickable = value;

            if (colliders == null)
            {
                if (!initialized) return;

                SetCollider();
                return;
            }

            foreach (BoxCollider c in colliders)
            {
                c.enabled = value;
            }
        }
    }
    public Vector3 Size
    {
        get
        {
            // Returns the raw data size, unlike MapSize, which holds the CeilXZ copy.
            return data.MapSize;
        }
    }
    public bool IsDynamic
    {
        get
        {
            // Dynamic objects, FreeWalkers and YardUnits get their own trigger BoxCollider and
            // kinematic Rigidbody in SetCollider.
            return data.IsDynamic || data.ObjectType == Type.FreeWalker || data.ObjectType == Type.YardUnit;
        }
    }
    public Transform BubbleNode { get { return View.BubbleNode; } }
    public Bounds BoundingBox { get { return BoundingBoxCeiled; } }
    public Bounds BoundingBoxCeiled
    {
        get
        {
            return BoundingBoxCeiledFor(transform.position);
        }
    }

    [Obsolete("Use Draggable instead")]
    public bool draggable
    {
        get { return Draggable; }
        set { Draggable = value; }
    }
    [Obsolete("Use IsClickable instead")]
    public bool isClickable
    {
        get { return IsClickable; }
        set { IsClickable = value; }
    }
    [Obsolete("Use BoundingBox instead")]
    public Bounds boundingBox { get { return BoundingBox; } }
    [Obsolete("Use BubbleNode instead")]
    public Transform bubbleNode { get { return BubbleNode; } }

    GameObject IMapObject.gameObject { get { return base.gameObject; } }
    Transform IMapObject.transform { get { return base.transform; } }

    /// <summary>
    /// True when the scaled root is a Billboard; it selects the 2D branches in SetCollider, Pump,
    /// PlayAppearance and StartDisney.
    /// </summary>
    public bool Is2DRoot;
    public GameObject ScalingRoot;
    /// <summary>
    /// Absolute local scale of ScalingRoot captured in Awake. OnDisable and repeat Init restore it
    /// while keeping each axis's current sign.
    /// </summary>
    Vector3 baseScale;

    /// <summary>
    /// Set when the activation queue reaches this object; until then IsClickable changes build no
    /// colliders.
    /// </summary>
    bool initialized = false;
    
    /// <summary>
    /// Checks the node itself, then recurses into children while _maxDepth stays non-negative after
    /// decrementing. Any child named _nodeRestricted is skipped together with its subtree. A depth
    /// of 2 covers the object, its children and its grandchildren.
    /// </summary>
    private static T GetComponentInChildren<T>(Transform _object, int _maxDepth, string _nodeRestricted) where T : Component
    {
        var component = _object.GetComponent<T>();
        if (component != null)
            return component;

        if (--_maxDepth >= 0)
        {
            foreach (Transform child in _object)
            {
                if (child.name == _nodeRestricted)
                    continue;

                var next = GetComponentInChildren<T>(child, _maxDepth, _nodeRestricted);
                if (next != null)
                    return next;
            }
        }

        return null;
    }

    public delegate bool EventHandler(MapObject mapObject);

    public enum Type
    {
        Normal = 0,
        YardUnit = 1,
        Yard = 2,
        FreeWalker = 3,
        NormalWithSafety = 4,
    }

    public static EventHandler onMapObjectSelect;
    public static EventHandler onMapObjectLongPress;

    public Func<MapObject, EntityData, GraphNode, bool> NodeIsAvailable;
    public bool Draggable = true;
    public uint GroupMask = 1;

    /// <summary>
    /// Nodes claimed by the object; OnDisable zeroes their Penalty and mapObject before clearing
    /// the list.
    /// </summary>
    public List<GraphNode> Nodes;
    /// <summary>
    /// Each of these nodes lists this object in its SafetyZones; OnDisable removes it from each
    /// one.
    /// </summary>
    public List<GraphNode> SafetyNodes;
    public List<GraphNode> BonusNodes;
    public int Penalty = 500;
    /// <summary>
    /// An assigned ScalingRoot is kept and its Is2DRoot value stays as serialized. Otherwise a
    /// Billboard within two levels, outside "childs", makes the object 2D. Failing that, the object
    /// itself is scaled from unit scale.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.layer = LayersManager.clickableLayer;

        if (ScalingRoot == null)
        {
            var foundBillboard = GetComponentInChildren<Billboard>(transform, 2, "childs");
            if (foundBillboard != null)
            {
                Is2DRoot = true;
                ScalingRoot = foundBillboard.gameObject;
                baseScale = ScalingRoot.transform.localScale.Abs();
            }
            else
            {
                Is2DRoot = false;
                ScalingRoot = transform.gameObject;
                baseScale = Vector3.one;
            }
        }
        else
            baseScale = ScalingRoot.transform.localScale.Abs();
    }

    private bool isInitialized;
    public void Init()
    {
        if (!isInitialized)
        {
            View = data.Entity.ViewObject;

            isInitialized = true;
            data.Entity.OnThisEntityDestroy += OnBeforeDestroy;
            MapSize = data.MapSize.CeilXZ();

            // Damps the squash amplitude for large footprints. An x of 2 and z of 4 average to 3,
            // giving 1; an x of 4 and z of 8 give 3/6 = 0.5. Small or zero footprints clamp to 1.
            animationKoef = Mathf.Min(1, 3 / (0.5f*MapSize.x + 0.5f*MapSize.z));

            // A 3x2 footprint gives capacities of 6, then (3+2)*2+4 = 14, then 14+(3+2+4)*2 = 32.
            Nodes = new List<GraphNode>((int)MapSize.x * (int)MapSize.z);
            SafetyNodes = new List<GraphNode>(((int)MapSize.x + (int)MapSize.z) * 2 + 4);
            BonusNodes = new List<GraphNode>(SafetyNodes.Capacity + ((int)MapSize.x + (int)MapSize.z + 4) * 2);

            // Default entities with a category go to the back of the queue; all others go to the
            // front and get colliders first.
            if (data.Entity.IsDefault &!(data.Entity.EntityData.Category == EntityCategory.None))
            {
                ActivationQueue.Add(this);
            }
            else
            {
                ActivationQueue.Insert(0, this);
            }
            // Only one drain coroutine runs, hosted on Map.instance; ActQueue clears routine when
            // it finishes so a later Init can restart it.
            if(routine == null)
            {
                routine = Map.instance.StartCoroutine(ActQueue());
            }


            PlayAppearance();
        }
        else
        {
            // A repeat Init skips the queue and restores base scale before replaying the
            // appearance tween.
            ScalingRoot.transform.localScale = Vector3.Scale(baseScale, ScalingRoot.transform.localScale.Sign());

            Nodes.Clear();
            SafetyNodes.Clear();
            BonusNodes.Clear();

            // Fences skip ApplyToMap; builders are judged by their target entity's category.
            EntityBuilder entityBuilder = data.Entity as EntityBuilder;
            var category = entityBuilder != null ? entityBuilder.Entity.Category : data.Entity.EntityData.Category;
            if (category != EntityCategory.Fence)
            {
                ApplyToMap();
            }

            PlayAppearance();
        }
    }
    private void OnBeforeDestroy(bool _b)
    {
        // A true argument leaves everything in place; false removes the colliders and then this
        // component.
        if (_b)
            return;
        
        if(colliders != null)
        {
            foreach (BoxCollider c in colliders)
            {
                Destroy(c);
            }
        }
        Destroy(this);
    }
    /// <summary>
    /// After 0.15 s, repeatedly processes the queue head. Both paths of InitColliders remove that
    /// head, and destroyed entries are removed here, so the loop always advances. It yields one
    /// frame after every fourth processed object.
    /// </summary>
    private static IEnumerator ActQueue()
    {
        yield return new WaitForSeconds(0.15f);
        int i = 0;
        while(ActivationQueue.Count > 0)
        {          
            var obj = ActivationQueue[0];
            if (obj != null)
            {
                obj.InitColliders();
                if (i++ >= 3)
                {
                    i = 0;
                    yield return null;
                }
            }
            else
            {
                ActivationQueue.RemoveAt(0);
            }
        }
        routine = null;
        OnAllCollidersActivated.Execute();
    }
    /// <summary>
    /// Shared by all instances; entries at the front get colliders first.
    /// </summary>
    private static List<MapObject> ActivationQueue = new List<MapObject>(150);
    private static Coroutine routine;
    private void InitColliders()
    {
        // Clickable objects get the full setup. Others only have their existing BoxColliders
        // disabled and leave the queue without ApplyToMap.
        initialized = true;
        if (IsClickable)
        {
            SetCollider();
        }
        else
        {
            foreach (var cls in GetComponents<BoxCollider>())
            {
                cls.enabled = false;
            }
            ActivationQueue.Remove(this);
        }
    }
    /// <summary>
    /// Builds colliders for an object that skipped setup, such as one that was not clickable when
    /// the queue reached it.
    /// </summary>
    public void RequestColliders()
    {
        if (colliders == null)
            SetCollider();      
    }
    private void SetCollider()
    {
        if (IsDynamic)
        {
            if (collider == null)
            {
                collider = gameObject.AddComponent<BoxCollider>();

                Rigidbody rb = gameObject.AddComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.useGravity = false;
                }
            }

            collider.isTrigger = true;
            Vector3 boxSize = data.MapSize;

            // A 2D object scaled at its own root gets a box enlarged uniformly by hypot(x,y)/x; a
            // size of (3,4,z) scales by 5/3. Its centre uses the unscaled height.
            if (Is2DRoot && (ScalingRoot.gameObject == this.gameObject))
            {
                float init_x = boxSize.x;
                float init_y = boxSize.y;
                float sinking_c_hypoth = Mathf.Sqrt(init_x * init_x + init_y * init_y);
                float koef = sinking_c_hypoth / boxSize.x;
                boxSize *= koef;

                collider.center = Vector3.zero + Vector3.up * data.MapSize.y * 0.5f;
                collider.size = boxSize;
            }
            else
            {
                // Otherwise the box spans from ColliderSinkHeight below the base up to the full
                // height.
                collider.center = Vector3.up * (-ColliderSinkHeight + boxSize.y) * 0.5f;
                collider.size = boxSize + Vector3.up * ColliderSinkHeight;
            }
        }

        // All BoxColliders, including pre-existing ones, take the clickable state.
        colliders = GetComponents<BoxCollider>();
        foreach (BoxCollider c in colliders)
        {
            c.enabled = IsClickable;
        }
        // Removing the object here is what lets ActQueue move past it.
        ActivationQueue.Remove(this);
        EntityBuilder entityBuilder = data.Entity as EntityBuilder;
        var category = entityBuilder != null ? entityBuilder.Entity.Category : data.Entity.EntityData.Category;
        if (category != EntityCategory.Fence)
        {
            ApplyToMap();
        }
        OnInit.Execute(this);
    }
    public void ApplyToMap(bool _forceClear = false)
    {
        Map.ApplyNavArea(BoundingBox, this, false, _forceClear);
    }

    public Bounds BoundingBoxCeiledFor(Vector3 _position)
    {
        // The same sunk box as the non-2D collider, but built from the CeilXZ MapSize at any
        // position.
        return new Bounds(_position + Vector3.up * (-ColliderSinkHeight + MapSize.y) * 0.5f, MapSize + Vector3.up * ColliderSinkHeight);
    }
    protected virtual void OnEnable()
    {
        objectList.Add(this);
    }
    protected virtual void OnDisable()
    {
        // Undoes the map registration: restores scale, removes the object from both lists, clears
        // safety zones and frees claimed nodes.
        if(ScalingRoot != null)
            ScalingRoot.transform.localScale = Vector3.Scale(baseScale, ScalingRoot.transform.localScale.Sign());
        
        objectList.Remove(this);

        if (SafetyNodes != null)
        {
            foreach (GraphNode n in SafetyNodes)
            {
                if (n == null)
                    continue;
                if (n.SafetyZones == null)
                    continue;
                n.SafetyZones.Remove(this);
            }
            SafetyNodes.Clear();
        }

        if (Nodes != null)
        {
            foreach (var n in Nodes)
            {
                // Released nodes lose their penalty and their owner reference.
                n.Penalty = 0;
                n.mapObject = null;
            }
            Nodes.Clear();
        }
        if (BonusNodes != null)
        {
            BonusNodes.Clear();
        }
        ActivationQueue.Remove(this);
        
        OnRemove.Execute(this);
    }

    protected virtual void OnDestroy()
    {

    }

    public virtual void OnTap()
    {
        if (data != null)
            data.OnObjectSelect();
    }

    public virtual void OnLongPress()
    {
        // A non-draggable object ignores a long press entirely, including the static handler and
        // selection.
        if (!Draggable)
            return;

        if (onMapObjectLongPress != null)
            onMapObjectLongPress(this);

        Select();
    }

    public void StartDrag(Action _onDragConfirm = null, Action _onDragCancel = null)
    {
        Map.instance.StartDrag(this, _onDragConfirm, _onDragCancel);
    }
		
    public virtual void Select()
    {
        Pump();
        SelectionHighlight.instance.Hide();
        RoadHighlight.instance.Hide();
        
        // The tweener is destroyed after a reverse play completes, so a later Select may build a
        // fresh one.
        SetupSelectionTweener();
        if (tweener) tweener.PlayForward();
    }

    public virtual void Deselect()
    {
        SelectionHighlight.instance.Hide();
        if (tweener) tweener.PlayReverse();
    }

    public void SelectSkipToEnd()
    {
        // Jumps an existing selection tween straight to its end value.
        if (tweener != null)
            tweener.value = tweener.to;
    }

    /// <summary>
    /// Filled green cells are Nodes, yellow wire cells are BonusNodes and red wire cells are
    /// SafetyNodes.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (data == null)
            return;
        {
            Color c = Color.green;
            c.a = 0.5f;
            Gizmos.color = c;
            foreach (GraphNode n in Nodes)
            {
                Vector3 pos = (Vector3)n.position;
                Gizmos.DrawCube(pos, new Vector3(1, 0.05f, 1));
            }
            c = Color.yellow;
            c.a = 0.5f;
            Gizmos.color = c;
            foreach (GraphNode n in BonusNodes)
            {
                Vector3 pos = (Vector3)n.position;
                Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
            }
            c = Color.red;
            c.a = 0.5f;
            Gizmos.color = c;
            foreach (GraphNode n in SafetyNodes)
            {
                Vector3 pos = (Vector3)n.position;
                Gizmos.DrawWireCube(pos, new Vector3(1, 0.05f, 1));
            }
        }    
    }

    public void OnDrawGizmosSelected()
    {
        if (data == null)
            return;
        // Removing the sunk part leaves a green box from the base to the full height, plus a white
        // footprint rectangle at its base.
        var size = BoundingBox.size - Vector3.up * ColliderSinkHeight;
        var center = BoundingBox.center + Vector3.up * ColliderSinkHeight * 0.5f;
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(center, size);
        Gizmos.color = Color.white;
        Gizmos.DrawWireCube(center - new Vector3(0, size.y * 0.5f, 0), new Vector3(BoundingBox.size.x, 0, BoundingBox.size.z));
    }
    
    float animationKoef = 1f;
    private Vector3 AnimKoef(Vector3 _vec)
    {
        // Scales each component's deviation from 1 by animationKoef; with 0.5, (1.1,0.8,1) becomes
        // (1.05,0.9,1).
        return Vector3.one + (_vec - Vector3.one) * animationKoef;
    }
    public void Pump()
    {
        // 2D roots pass baseScale and keep z at 1 in the keyframes; 3D roots pass unit scale and
        // squash x and z together.
        if (Is2DRoot)
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale, new Vector3[] {
                Vector3.one,
                AnimKoef(new Vector3(1.1f, 0.8f, 1)),
                AnimKoef(new Vector3(0.95f, 1.1f, 1)),
                Vector3.one
            });
        }
        else
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one, new Vector3[] {
                Vector3.one,
                AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
                AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
                Vector3.one
            });
        } 
       
    }

    public void PlayAppearance()
    {
        // Uses the same keyframes as Pump but starts from ColliderSinkHeight scale, so the object
        // grows in.
        if (Is2DRoot)
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale, new Vector3[] {
                new Vector3(ColliderSinkHeight, ColliderSinkHeight, 1),
                AnimKoef(new Vector3(1.1f, 0.8f, 1)),
                AnimKoef(new Vector3(0.95f, 1.1f, 1)),
                Vector3.one
            });
        }
        else
        {
            TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one, new Vector3[] {
                Vector3.one * ColliderSinkHeight,
                AnimKoef(new Vector3(1.1f, 0.8f, 1.1f)),
                AnimKoef(new Vector3(0.95f, 1.1f, 0.95f)),
                Vector3.one
            });
        }
       
    }

    public void StartDisney(GameObject obj)
    {
        // Tweens any given object but always passes this object's baseScale.
        TweenScaleDisney.Begin(obj, 2, baseScale, new Vector3[] {
            Vector3.one,
            new Vector3(1.05f, 0.95f, 1.05f),
            new Vector3(0.95f, 1.05f, 0.95f),
            Vector3.one
        });
    }

    public void StopDisney(GameObject obj)
    {
        TweenScaleDisney.Stop(obj);
    }

    public void StartDisney()
    {
        if (Is2DRoot)
        {
            TweenScaleDisney.Begin(ScalingRoot, 2, baseScale, new Vector3[] {
                Vector3.one,
                new Vector3(1.05f, 0.95f, 1.05f),
                new Vector3(0.95f, 1.05f, 0.95f),
                Vector3.one
            });
        }
        else
        {
            TweenScaleDisney.Begin(ScalingRoot, 2, Vector3.one, new Vector3[] {
                Vector3.one,
                new Vector3(1.05f, 0.95f, 1.05f),
                new Vector3(0.95f, 1.05f, 0.95f),
                Vector3.one
            });
        }
        
    }

    public void StopDisney()
    {
        TweenScaleDisney.Stop(ScalingRoot);
    }

    class LiftedObject
    {
        /// <summary>
        /// Stores a transform's local position and the point one unit above it for the selection
        /// lift.
        /// </summary>
        public Transform Target;
        public Vector3 StartPosition, EndPosition;

        public LiftedObject(Transform _object)
        {
            Target = _object;
            StartPosition = _object.localPosition;
            EndPosition = StartPosition + Vector3.up;
        }
    }

    FloatLinearTweener tweener;

    private void SetupSelectionTweener()
    {
        // Only one tweener exists at a time; Select reuses it until a finished reverse play
        // destroys it.
        if (tweener)
            return;

        tweener = gameObject.AddComponent<FloatLinearTweener>();
        
        if (ScalingRoot == null) return;
        
        LiftedObject[] liftedObjects;
        
        // When the object is its own scaling root, each direct child is lifted; otherwise only the
        // scaling root moves.
        if (ScalingRoot == this.gameObject)
        {
            liftedObjects = new LiftedObject[transform.childCount];
            for (int i = liftedObjects.Length - 1; i >= 0; --i)
                liftedObjects[i] = new LiftedObject(transform.GetChild(i));
        }
        else
            liftedObjects = new LiftedObject[] { new LiftedObject(ScalingRoot.transform) };

        SpriteRenderer[] srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

        tweener.Set(
            1, 1, 0.6f, 2.5f, 2.5f,
            delegate (float value)
            {
                for (int i = 0; i < srs.Length; ++i)
                {
                    SpriteRenderer sr = srs[i];

                    if (sr == null)
                        continue;

                    Color col = sr.color;
                    col.a = value;
                    sr.color = col;
                }

                // Squaring eases the lift: a value of 0.5 gives 0.25, a quarter of the way from
                // raised to rest, while alpha is 0.5.
                float x = value * value;

                foreach (LiftedObject obj in liftedObjects)
                {
                    obj.Target.localPosition = Vector3.Lerp(obj.EndPosition, obj.StartPosition, x);
                }
            },
            delegate (bool _arg)
            {
                // Only a finished reverse play pumps the data and removes the tweener.
                if (!tweener.direction)
                {
                    data.Pump();
                    Destroy(tweener);
                }
            }
        );
    }
}
