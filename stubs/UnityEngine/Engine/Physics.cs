// Stand-in for UnityEngine (Unity engine API): colliders, rigidbodies and raycasts; a ray is tested against the colliders' world bounds, and a hinge motor turns its body.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                    corners[i] = transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                return Physics.Enclose(corners);
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = default(RaycastHit);
            foreach (var h in hits) if (hitInfo.collider == null || h.distance < hitInfo.distance) hitInfo = h;
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                float d;
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Hit(c.bounds, ray, out d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d });
            }
            return hits.ToArray();
        }

        internal static Bounds Enclose(Vector3[] points)
        {
            if (points.Length == 0) return new Bounds();
            Vector3 lo = points[0], hi = points[0];
            foreach (var p in points)
            {
                lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        static bool Hit(Bounds b, Ray ray, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, dir = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return false;
            }
            // A ray that starts inside the box hits it at distance 0 in this stub, whereas Unity
            // does not report a collider that the ray starts inside.
            distance = near;
            return true;
        }
    }

    public class Rigidbody2D : Component
    {
        public float angularVelocity, angularDrag = 0.05f;

        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0f, 0f, value); } }
        public void MoveRotation(float angle) { rotation = angle; }

        internal void Step(float dt)
        {
            if (angularVelocity == 0) return;
            rotation += angularVelocity * dt;
            angularVelocity *= 1f / (1f + dt * angularDrag);
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
    }

    public class HingeJoint2D : Behaviour
    {
        public bool useMotor;
        public JointMotor2D motor;

        void Update()
        {
            var body = GetComponent<Rigidbody2D>();
            if (body == null) return;
            // The motor sets the angular speed at once in this stub, whereas Unity drives it by a
            // torque capped by maxMotorTorque.
            if (useMotor) body.angularVelocity = motor.motorSpeed;
            // The body turns only through this hinge, once per frame by Time.deltaTime, whereas in
            // Unity the physics engine steps every Rigidbody2D in fixed steps, hinge or not.
            body.Step(Time.deltaTime);
        }
    }
}
