// Stand-in for the engine's physics (3D and 2D): bodies and colliders keep their state (velocity, forces applied as
// velocity changes, flags); no solver runs, so nothing moves or collides by itself: the caller sends collision and
// trigger messages (Host.Send(go, "OnCollisionEnter2D", new Collision2D { ... })). Queries (raycasts, sphere/circle
// casts, overlaps) answer from the enabled colliders of active objects in the layer mask, each shape taken as plain
// geometry at its Transform: sphere, box (turned with the Transform), capsule, circle; other shapes as their bounds.
// BoxCast finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get { return velocity; } set { velocity = value; } }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float linearDamping { get { return drag; } set { drag = value; } }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        /// <summary>
        /// The change lands on velocity at once, even when isKinematic is set or constraints freeze
        /// the body, while Unity applies forces during the next physics step and not at all to a
        /// kinematic body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { velocity += Change(force, mode); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { angularVelocity += Change(torque, mode); }
        public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z)); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var d = position - explosionPosition;
            // upwardsModifier is ignored here, and a radius of 0 reaches only a body at the
            // explosion point, while in Unity a radius of 0 applies the full force at any
            // distance.
            if (d.magnitude <= explosionRadius) AddForce(d.normalized * explosionForce * (1f - d.magnitude / Mathf.Max(explosionRadius, 1e-5f)), mode);
        }
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return f / mass;
                case ForceMode.VelocityChange: return f;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                default: return f / mass * Time.fixedDeltaTime;
            }
        }
        /// <summary>
        /// MovePosition and MoveRotation set the Transform at once, while Unity moves the body
        /// during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { this.position = position; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { }
    }

    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public Vector2 linearVelocity { get { return velocity; } set { velocity = value; } }
        public float linearVelocityX { get { return velocity.x; } set { velocity = new Vector2(value, velocity.y); } }
        public float linearVelocityY { get { return velocity.y; } set { velocity = new Vector2(velocity.x, value); } }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float linearDamping { get { return drag; } set { drag = value; } }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; } set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; } }
        public RigidbodyConstraints2D constraints { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }
        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        /// <summary>
        /// As in Rigidbody, forces and torques change velocity at once, also for Kinematic or
        /// Static bodies and when simulated is false; Unity applies them only to simulated Dynamic
        /// bodies during the physics step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime; }
        public void AddRelativeForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { AddForce(transform.TransformDirection(force), mode); }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime; }
        public void MovePosition(Vector2 position) { this.position = position; }
        public void MoveRotation(float angle) { rotation = angle; }
        public void Sleep() { velocity = Vector2.zero; angularVelocity = 0; }
        public void WakeUp() { }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>
        /// Every 3D collider here, box, sphere and capsule included, reports bounds centred on the
        /// Transform and sized by its lossyScale, while in Unity bounds enclose the collider's own
        /// shape, center and size; OverlapBox tests these bounds.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public PhysicMaterial material { get; set; }
        public Vector3 ClosestPoint(Vector3 position) { return Closest(position); }
        internal virtual Vector3 Closest(Vector3 p) { return bounds.ClosestPoint(p); }
        // Closest point to p of a box (local center and size) turned and scaled with the Transform; p itself inside.
        internal Vector3 Box(Vector3 p, Vector3 center, Vector3 size)
        {
            var rot = transform.rotation;
            var c = transform.TransformPoint(center);
            var h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            var d = Quaternion.Inverse(rot) * (p - c);
            return c + rot * new Vector3(Mathf.Clamp(d.x, -Mathf.Abs(h.x), Mathf.Abs(h.x)), Mathf.Clamp(d.y, -Mathf.Abs(h.y), Mathf.Abs(h.y)), Mathf.Clamp(d.z, -Mathf.Abs(h.z), Mathf.Abs(h.z)));
        }
        internal static Vector3 Ball(Vector3 p, Vector3 c, float r) { var d = p - c; return d.magnitude <= r ? p : c + d.normalized * r; }
        internal static float MaxAbs(params float[] axes) { return axes.Max(Mathf.Abs); }
    }
    public partial class PhysicMaterial : Object { public float bounciness { get; set; } public float dynamicFriction { get; set; } public float staticFriction { get; set; } }
    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Vector3 Closest(Vector3 p) { return Box(p, center, size); }
    }
    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Vector3 Closest(Vector3 p) { var s = transform.lossyScale; return Ball(p, transform.TransformPoint(center), radius * MaxAbs(s.x, s.y, s.z)); }
    }
    public partial class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        // Along the local y axis: the ball around the nearest point of the segment between the two end centres.
        internal override Vector3 Closest(Vector3 p)
        {
            var s = transform.lossyScale;
            float r = radius * MaxAbs(s.x, s.z), half = Mathf.Max(0f, height * Mathf.Abs(s.y) / 2f - r);
            var c = transform.TransformPoint(center);
            return Ball(p, c + transform.up * Mathf.Clamp(Vector3.Dot(p - c, transform.up), -half, half), r);
        }
    }
    public partial class MeshCollider : Collider { public bool convex { get; set; } public Mesh sharedMesh { get; set; } }
    public partial class CharacterController : Collider
    {
        public bool isGrounded { get; set; }
        public Vector3 velocity { get; private set; }
        /// <summary>
        /// Move here shifts the Transform with no collision or sliding and never sets isGrounded,
        /// which only the caller changes, while Unity stops and slides the controller against
        /// colliders and updates isGrounded.
        /// </summary>
        public void Move(Vector3 motion) { transform.position += motion; velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero; }
        /// <summary>
        /// SimpleMove here keeps the y speed and adds no gravity, while Unity ignores the y part
        /// and applies gravity itself.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return isGrounded; }
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        public virtual Bounds bounds { get { return new Bounds((Vector3)(Vector2)transform.position + (Vector3)offset, transform.lossyScale); } }
        /// <summary>
        /// A point counts as inside when it lies in the bounds box, so it can fall in a circle's
        /// corner; Unity tests the collider's real shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point) { return bounds.Contains(new Vector3(point.x, point.y, bounds.center.z)); }
        /// <summary>
        /// IsTouching here only compares bounds, while Unity reports contacts found by the last
        /// physics step.
        /// </summary>
        public bool IsTouching(Collider2D collider) { return bounds.Intersects(collider.bounds); }
        internal virtual Vector2 Closest(Vector2 p) { return bounds.ClosestPoint(new Vector3(p.x, p.y, bounds.center.z)); }
    }
    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        /// <summary>
        /// These bounds ignore the Transform's rotation, while Unity's bounds enclose the rotated
        /// box.
        /// </summary>
        public override Bounds bounds { get { var s = Vector3.Scale(size, transform.lossyScale); return new Bounds((Vector3)(Vector2)transform.position + (Vector3)offset, new Vector3(s.x, s.y, 0)); } }
    }
    public partial class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        float worldRadius { get { return radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)); } }
        public override Bounds bounds { get { return new Bounds((Vector3)(Vector2)transform.position + (Vector3)offset, new Vector3(worldRadius * 2, worldRadius * 2, 0)); } }
        internal override Vector2 Closest(Vector2 p) { return Collider.Ball(p, bounds.center, worldRadius); }
    }
    public enum CapsuleDirection2D { Vertical, Horizontal }
    public partial class CapsuleCollider2D : Collider2D { public Vector2 size { get; set; } = new Vector2(0.5f, 1f); public CapsuleDirection2D direction { get; set; } }
    public partial class PolygonCollider2D : Collider2D { public Vector2[] points { get; set; } = new Vector2[0]; }
    public partial class EdgeCollider2D : Collider2D { public Vector2[] points { get; set; } = new Vector2[0]; }
    public partial class CompositeCollider2D : Collider2D { }

    public partial class Joint : Component { public Rigidbody connectedBody { get; set; } public float breakForce { get; set; } = float.PositiveInfinity; }
    public partial struct JointSpring { public float spring, damper, targetPosition; }
    public partial struct JointMotor { public float targetVelocity, force; public bool freeSpin; }
    public partial struct JointLimits { public float min, max, bounciness; }
    public partial class HingeJoint : Joint
    {
        public Vector3 axis { get; set; } = Vector3.right;
        public float angle { get; set; }
        public bool useSpring { get; set; }
        public bool useMotor { get; set; }
        public bool useLimits { get; set; }
        public JointSpring spring { get; set; }
        public JointMotor motor { get; set; }
        public JointLimits limits { get; set; }
    }
    public partial class FixedJoint : Joint { }

    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }
    public partial struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }

    /// <summary>Collision details that the caller builds and sends with OnCollisionEnter/Stay/Exit.</summary>
    public partial class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public int contactCount { get { return contacts.Length; } }
        public ContactPoint GetContact(int index) { return contacts[index]; }
    }

    /// <summary>Collision details that the caller builds and sends with OnCollisionEnter2D/Stay2D/Exit2D.</summary>
    public partial class Collision2D
    {
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Rigidbody2D otherRigidbody { get { return otherCollider != null ? otherCollider.attachedRigidbody : null; } }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public int contactCount { get { return contacts.Length; } }
        public ContactPoint2D GetContact(int index) { return contacts[index]; }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool Raycast(Vector3 origin, Vector3 direction) { return Raycast(origin, direction, float.PositiveInfinity); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return Raycast(origin, direction, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit hit; return Raycast(origin, direction, out hit, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, float.PositiveInfinity); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return First(Casts(origin, 0f, direction, maxDistance, layerMask), out hitInfo); }
        public static bool Raycast(Ray ray) { return Raycast(ray.origin, ray.direction); }
        public static bool Raycast(Ray ray, float maxDistance) { return Raycast(ray.origin, ray.direction, maxDistance); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray.origin, ray.direction); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray.origin, ray.direction, maxDistance); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Casts(origin, 0f, direction, maxDistance, layerMask); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return First(Casts(origin, radius, direction, maxDistance, DefaultRaycastLayers), out hitInfo); }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return Colliders(layerMask).Where(c => (c.Closest(position) - position).magnitude <= radius).ToArray(); }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) { return Colliders(AllLayers).Where(c => c.bounds.Intersects(new Bounds(center, halfExtents * 2f))).ToArray(); }
        public static bool CheckSphere(Vector3 position, float radius) { return CheckSphere(position, radius, DefaultRaycastLayers); }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return OverlapSphere(position, radius, layerMask).Length > 0; }
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }

        static IEnumerable<Collider> Colliders(int layerMask) { return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0); }

        static bool First(RaycastHit[] hits, out RaycastHit hitInfo) { hitInfo = hits.FirstOrDefault(); return hits.Length > 0; }

        // Colliders that the ray starts inside are not hit, as in the engine.
        static RaycastHit[] Casts(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
            {
                float t = Trace(c.Closest, origin, dir, radius, maxDistance);
                if (t <= 0f) continue;
                var p = origin + dir * t;
                var back = p - dir * 1e-3f;
                hits.Add(new RaycastHit { collider = c, distance = t, point = c.Closest(p), normal = (back - c.Closest(back)).normalized });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Distance along dir at which a ball of the radius first touches the shape given by its closest-point
        // function (sphere tracing: each step goes as far as the distance left), or -1 when it doesn't within maxDistance.
        internal static float Trace(Func<Vector3, Vector3> closest, Vector3 origin, Vector3 dir, float radius, float maxDistance)
        {
            float t = 0f;
            // A ray that runs close along a surface advances in tiny steps and can use up the 500
            // steps, so it reports a miss where Unity's exact geometry may find a hit.
            for (int i = 0; i < 500 && t <= maxDistance; i++)
            {
                var p = origin + dir * t;
                float d = (closest(p) - p).magnitude - radius;
                if (d < 1e-4f) return t;
                if (dir == Vector3.zero) break;
                t += d;
            }
            return -1f;
        }
    }

    public static partial class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault(); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) { return Casts(origin, 0f, direction, distance, layerMask); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Casts(origin, radius, direction, distance, layerMask).FirstOrDefault(); }
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D(); }
        public static Collider2D OverlapCircle(Vector2 point, float radius) { return OverlapCircle(point, radius, DefaultRaycastLayers); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) { return OverlapCircleAll(point, radius, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) { return Colliders(layerMask).Where(c => (c.Closest(point) - point).magnitude <= radius).ToArray(); }
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle) { return OverlapBox(point, size, angle, DefaultRaycastLayers); }
        /// <summary>
        /// angle is ignored here; Unity turns the box by it.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) { return Colliders(layerMask).FirstOrDefault(c => c.bounds.Intersects(new Bounds(new Vector3(point.x, point.y, c.bounds.center.z), size))); }
        public static Collider2D OverlapPoint(Vector2 point) { return OverlapCircle(point, 0f); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) { return OverlapCircle(point, 0f, layerMask); }
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }

        static IEnumerable<Collider2D> Colliders(int layerMask) { return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0); }

        // A ray that starts inside a collider hits it at distance 0; a zero direction finds the colliders at the point.
        static RaycastHit2D[] Casts(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(layerMask))
            {
                float t = Physics.Trace(p => c.Closest(p), origin, dir, radius, distance);
                if (t < 0f) continue;
                var at = origin + dir * t;
                var back = at - dir * 1e-3f;
                // A ray that starts inside a collider gets a zero normal here, since both points
                // lie inside; Unity sets that normal to the reverse of the ray direction.
                hits.Add(new RaycastHit2D { collider = c, distance = t, point = c.Closest(at), normal = (back - c.Closest(back)).normalized });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
