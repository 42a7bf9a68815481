// A stand-in for Unity's physics (UnityEngine): axis-aligned box colliders, raycasts, trigger messages,
// CharacterController.Move and plain Rigidbody motion. Rotation does not turn a collider's box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public LayerMask excludeLayers;
        public abstract Bounds bounds { get; }

        protected Bounds Box(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Box(center, size);
    }

    public class CharacterController : Collider
    {
        public float height = 2f, radius = 0.5f;
        public Vector3 center;
        public bool isGrounded { get; private set; }
        public override Bounds bounds => Box(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));

        // Moves until a solid collider stops it, then tells this object's scripts of each hit.
        public void Move(Vector3 motion)
        {
            var hits = new List<ControllerColliderHit>();
            transform.position += Physics.Sweep(this, motion, hits);
            isGrounded = hits.Any(h => h.normal.y > 0.5f);
            foreach (var hit in hits) Engine.Send(gameObject, "OnControllerColliderHit", hit);
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 normal { get; internal set; }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionY = 4, FreezeRotation = 112
    }

    public enum ForceMode { Impulse = 1 }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;

        /// <summary>
        /// Torque is ignored in this stub; Unity's AddTorque spins a non-kinematic body.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) { }

        internal void Step(float dt)
        {
            if (isKinematic) return;
            if (useGravity) linearVelocity.y += Physics.gravity * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) linearVelocity.y = 0f;
            Vector3 motion = linearVelocity * dt;
            var body = gameObject.GetComponents<Collider>().FirstOrDefault(c => c.enabled && !c.isTrigger);
            if (body == null)
            {
                transform.position += motion;
                return;
            }
            var hits = new List<ControllerColliderHit>();
            Vector3 moved = Physics.Sweep(body, motion, hits);
            transform.position += moved;
            // Whatever stopped it takes that part of its velocity away, so it rests on the ground.
            for (int axis = 0; axis < 3; axis++)
                if (hits.Any(h => h.normal[axis] != 0f)) linearVelocity[axis] = 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        internal float distance { get; set; }
    }

    public static class Physics
    {
        internal const float gravity = -9.81f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() =>
            Engine.Live<Collider>().Where(c => c.enabled).ToList();

        static bool Inside(Bounds b, Vector3 p) =>
            p.x > b.min.x && p.x < b.max.x && p.y > b.min.y && p.y < b.max.y && p.z > b.min.z && p.z < b.max.z;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        // The nearest solid collider on the mask along the ray; one the ray starts inside is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (var c in Colliders())
            {
                // Triggers are always skipped here, whereas Unity's raycasts hit triggers by
                // default.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (Inside(b, origin)) continue;
                float enter = 0f, exit = maxDistance;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    if (Math.Abs(dir[axis]) < 1e-6f)
                    {
                        if (origin[axis] < b.min[axis] || origin[axis] > b.max[axis]) exit = -1f;
                        continue;
                    }
                    float t1 = (b.min[axis] - origin[axis]) / dir[axis], t2 = (b.max[axis] - origin[axis]) / dir[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter > exit || (found && enter >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { point = origin + dir * enter, collider = c, distance = enter };
                found = true;
            }
            return found;
        }

        /// <summary>
        /// The orientation argument is ignored and the box stays aligned to the axes; Unity turns
        /// the box by it.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Colliders().Where(c => c.bounds.Intersects(box)).ToArray();
        }

        // Moves a collider's box axis by axis (Y, X, Z), stopping at the face of each solid collider in
        // the way; one it already overlaps, or whose excludeLayers holds its layer, lets it through.
        internal static Vector3 Sweep(Collider self, Vector3 motion, List<ControllerColliderHit> hits)
        {
            Bounds b = self.bounds;
            var root = self.transform.root;
            var others = Colliders().Where(c => !c.isTrigger && c.transform.root != root
                && (c.excludeLayers & (1 << self.gameObject.layer)) == 0).ToList();
            Vector3 moved = Vector3.zero;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = motion[axis];
                if (d == 0f) continue;
                Collider stop = null;
                foreach (var c in others)
                {
                    Bounds o = c.bounds;
                    if (!Overlaps(b, o, (axis + 1) % 3) || !Overlaps(b, o, (axis + 2) % 3)) continue;
                    float gap = d > 0f ? o.min[axis] - b.max[axis] : o.max[axis] - b.min[axis];
                    if (d > 0f ? gap > -0.01f && gap < d : gap < 0.01f && gap > d)
                    {
                        d = d > 0f ? Math.Max(gap, 0f) : Math.Min(gap, 0f);
                        stop = c;
                    }
                }
                b.center[axis] += d;
                moved[axis] = d;
                if (stop == null) continue;
                var normal = Vector3.zero;
                normal[axis] = motion[axis] > 0f ? -1f : 1f;
                hits.Add(new ControllerColliderHit { collider = stop, normal = normal });
            }
            return moved;
        }

        static bool Overlaps(Bounds a, Bounds b, int axis) => a.min[axis] < b.max[axis] && a.max[axis] > b.min[axis];

        static bool HasBody(Collider c) =>
            c.gameObject.GetComponentInParent<Rigidbody>() != null || c.gameObject.GetComponentInParent<CharacterController>() != null;

        // The physics step: bodies move, then trigger messages go to the scripts of both sides.
        internal static void Step()
        {
            foreach (var rb in Engine.Live<Rigidbody>()) rb.Step(Time.deltaTime);
            var all = Colliders().Select(c => (c, box: c.bounds, body: HasBody(c), root: c.transform.root)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    if ((a.c.isTrigger || b.c.isTrigger) && (a.body || b.body) && a.root != b.root && a.box.Intersects(b.box))
                        now.Add((a.c, b.c));
                }
            foreach (var (a, b) in now)
            {
                string message = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                Engine.Send(a.gameObject, message, b);
                Engine.Send(b.gameObject, message, a);
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2))
            {
                Engine.Send(a.gameObject, "OnTriggerExit", b);
                Engine.Send(b.gameObject, "OnTriggerExit", a);
            }
            touching = now;
        }
    }
}
