// Stand-in of Unity's physics (not rebuilt): colliders are boxes turned with their transforms
// (bounds are the boxes' world-axis extents); once per fixed step a
// non-kinematic Rigidbody's wheel colliders drive it (WheelCollider.Drive), its drag slows it and
// it moves its transform by its velocity, then overlapping pairs where one has a Rigidbody get
// OnTriggerEnter/Stay/Exit (one is a trigger) or OnCollisionEnter/Stay/Exit (neither is).
// Raycast (which, as in Unity, misses a collider it starts in), OverlapSphere and CheckSphere
// test the same bounds with layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float maxAngularVelocity { get; set; } = 7;
        public Vector3 centerOfMass { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Sets the position at once; Unity's MovePosition moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += mode switch
            {
                ForceMode.Force => force / mass * Time.fixedDeltaTime,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }
        /// <summary>
        /// The position is ignored, so no spin results; Unity also adds the torque that the offset
        /// from the centre of mass produces.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        /// <summary>
        /// Returns the body's linear velocity for any point; Unity also adds the part that comes
        /// from angular velocity.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 p) => velocity;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => transform.GetComponentsInParent<Rigidbody>(true).FirstOrDefault();
        /// <summary>The world-space box around the collider's local shape.</summary>
        public Bounds bounds
        {
            get
            {
                var (c, half) = LocalBox();
                var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3(
                        (i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
                return b;
            }
        }
        internal virtual (Vector3 center, Vector3 halfSize) LocalBox() => (Vector3.zero, Vector3.one * 0.5f);

        /// <summary>Whether the two colliders' boxes, turned with their transforms, overlap (separating axes).</summary>
        internal static bool BoxesOverlap(Collider a, Collider b)
        {
            Vector3[] Axes(Collider c) => new[] { c.transform.right, c.transform.up, c.transform.forward };
            Vector3 Half(Collider c) { var h = Vector3.Scale(c.LocalBox().halfSize, c.transform.lossyScale); return new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)); }
            Vector3[] aa = Axes(a), ab = Axes(b);
            Vector3 ha = Half(a), hb = Half(b);
            Vector3 d = b.transform.TransformPoint(b.LocalBox().center) - a.transform.TransformPoint(a.LocalBox().center);
            var tests = new List<Vector3>(aa);
            tests.AddRange(ab);
            foreach (var x in aa) foreach (var y in ab) tests.Add(Vector3.Cross(x, y));
            foreach (var axis in tests)
            {
                if (axis.sqrMagnitude < 1e-8f) continue;
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += Math.Abs(Vector3.Dot(aa[i], axis)) * ha[i];
                    rb += Math.Abs(Vector3.Dot(ab[i], axis)) * hb[i];
                }
                if (Math.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
        public Vector3 ClosestPointOnBounds(Vector3 p) => bounds.ClosestPoint(p);
        /// <summary>
        /// Gives the nearest point on the world-axis bounds; Unity gives the nearest point on the
        /// collider's actual shape, and the point itself when it is inside.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override (Vector3, Vector3) LocalBox() => (center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override (Vector3, Vector3) LocalBox() => (center, Vector3.one * radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        internal override (Vector3, Vector3) LocalBox() => (center, new Vector3(radius, Math.Max(height * 0.5f, radius), radius));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override (Vector3, Vector3) LocalBox()
        {
            var m = sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
            return m == null || m.vertices.Length == 0 ? base.LocalBox() : (m.bounds.center, m.bounds.extents);
        }
    }

    public struct WheelHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        public float forwardSlip, sidewaysSlip;
    }

    /// <summary>A wheel: its torques and steer angle are read by the vehicle model that owns it; the ground is the plane y = 0 or a collider below.</summary>
    public class WheelCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public Vector3 center { get; set; }
        public bool isGrounded => GetGroundHit(out _);
        internal override (Vector3, Vector3) LocalBox() => (center, new Vector3(0.1f, radius, radius));
        public bool GetGroundHit(out WheelHit hit)
        {
            Vector3 p = transform.TransformPoint(center);
            float reach = radius + suspensionDistance;
            hit = new WheelHit { normal = Vector3.up };
            if (Physics.Raycast(p, Vector3.down, out RaycastHit rh, reach, ~0, this))
            {
                hit.point = rh.point; hit.collider = rh.collider;
                return true;
            }
            if (p.y >= 0 && p.y - reach <= 0) { hit.point = new Vector3(p.x, 0, p.z); return true; }
            return false;
        }
        /// <summary>
        /// The body's grounded wheels push it along its forward axis by motor torque over radius and
        /// slow it to a stop by brake torque over radius; the steered wheels turn it about the world
        /// up axis as a bicycle as long as the wheels' spread along the body. No slip or grip limit.
        /// </summary>
        internal static void Drive(Rigidbody body, float dt)
        {
            var wheels = body.GetComponentsInChildren<WheelCollider>().Where(w => w.enabled && w.attachedRigidbody == body).ToArray();
            if (wheels.Length == 0) return;
            Transform t = body.transform;
            float push = 0, brake = 0, steer = 0, front = float.MinValue, back = float.MaxValue;
            int steered = 0;
            foreach (var w in wheels)
            {
                float z = t.InverseTransformPoint(w.transform.TransformPoint(w.center)).z;
                front = Math.Max(front, z);
                back = Math.Min(back, z);
                if (w.steerAngle != 0) { steer += w.steerAngle; steered++; }
                if (w.motorTorque == 0 && w.brakeTorque == 0 || !w.isGrounded) continue;
                push += w.motorTorque / w.radius;
                brake += Math.Abs(w.brakeTorque) / w.radius;
            }
            float before = Vector3.Dot(body.velocity, t.forward);
            float speed = Mathf.MoveTowards(before + push / body.mass * dt, 0, brake / body.mass * dt);
            Vector3 velocity = body.velocity + t.forward * (speed - before);
            if (steered > 0 && front > back)
            {
                float yaw = speed * (float)Math.Tan(steer / steered * Mathf.Deg2Rad) / (front - back) * Mathf.Rad2Deg * dt;
                t.Rotate(0, yaw, 0, Space.World);
                velocity = Quaternion.Euler(0, yaw, 0) * velocity;
            }
            body.velocity = velocity;
        }
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            // Returns the wheel centre and the steer turn only; Unity's pose also moves the wheel
            // by suspension travel and turns it by its spin.
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public GameObject gameObject => collider?.gameObject;
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~4;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static IEnumerable<Collider> Active() =>
            Host.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed);

        internal static void Simulate(float dt)
        {
            foreach (var rb in Host.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                // Gravity, useGravity and angularVelocity play no part in this step; Unity pulls
                // non-kinematic bodies with useGravity by Physics.gravity and turns them by their
                // angular velocity.
                if (!rb.isKinematic) WheelCollider.Drive(rb, dt);
                if (!rb.isKinematic && rb.drag > 0) rb.velocity *= 1 / (1 + rb.drag * dt);
                if (!rb.isKinematic && rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;
            }

            var cols = Active().Select(c => (c, b: c.bounds, rb: c.attachedRigidbody)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var (a, ba, ra) = cols[i];
                    var (b, bb, rbb) = cols[j];
                    if (ra == null && rbb == null || ra != null && ra == rbb) continue;
                    if (!a.isTrigger && !b.isTrigger && (ra == null || ra.isKinematic) && (rbb == null || rbb.isKinematic)) continue;
                    if (!ba.Intersects(bb) || !Collider.BoxesOverlap(a, b)) continue;
                    now.Add((a, b));
                }
            foreach (var pair in now)
                Notify(pair, touching.Contains(pair) ? "Stay" : "Enter");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
                if (!pair.Item1.destroyed && !pair.Item2.destroyed) Notify(pair, "Exit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Notify((Collider a, Collider b) pair, string phase)
        {
            var (a, b) = pair;
            bool trigger = a.isTrigger || b.isTrigger;
            Send(a, b, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger);
            Send(b, a, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger);
        }

        static void Send(Collider self, Collider other, string message, bool trigger)
        {
            object arg = other;
            if (!trigger)
            {
                var va = self.attachedRigidbody?.velocity ?? Vector3.zero;
                var vb = other.attachedRigidbody?.velocity ?? Vector3.zero;
                var point = other.bounds.ClosestPoint(self.bounds.center);
                arg = new Collision
                {
                    collider = other,
                    relativeVelocity = vb - va,
                    contacts = new[] { new ContactPoint { point = point, normal = Vector3.Normalize(self.bounds.center - point), thisCollider = self, otherCollider = other } },
                };
            }
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    if (mb.isActiveAndEnabled && !mb.destroyed) Messages.Call(mb, message, arg);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out hit, maxDistance, layerMask, null);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        internal static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, Collider skip)
        {
            hit = default;
            Vector3 d = Vector3.Normalize(direction);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Active())
            {
                if (c == skip || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (RayBox(origin, d, c.bounds, out float t) && t <= best)
                {
                    best = t; found = true;
                    // The normal is the reversed ray direction; Unity gives the normal of the
                    // surface that was hit.
                    hit = new RaycastHit { collider = c, distance = t, point = origin + d * t, normal = -d };
                }
            }
            return found;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t)
        {
            float tmin = 0, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo || o[i] > hi) { t = 0; return false; } continue; }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) { t = 0; return false; }
            }
            // As in Unity, a ray that starts inside a collider does not detect it.
            t = tmin;
            return tmin > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Active().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = ~0) => OverlapSphere(position, radius, layerMask).Length > 0;
    }
}
