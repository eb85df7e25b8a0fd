// Stand-in for Unity's 2D physics, plain: bodies move by their velocity, colliders are axis-aligned boxes and circles,
// touching pairs get trigger and collision messages, and rays and circles query them. Written for this project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        /// <summary>
        /// Nothing in this stub reads gravityScale or isKinematic, so Step never pulls a body down,
        /// unlike Unity, which applies gravity scaled by this value.
        /// </summary>
        public float gravityScale { get; set; } = 1;
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1;

        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += force * ((mode == ForceMode2D.Force ? Engine.frameTime : 1) / mass);

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) =>
            AddForce(transform.rotation * relativeForce, mode);

        /// <summary>
        /// The position is ignored, so a force off the centre adds no spin, unlike Unity, which
        /// also applies torque.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => go.GetComponentInParent<Rigidbody2D>();

        internal Vector2 center => transform.TransformPoint(offset);

        internal bool Live => isEnabled && !destroyed && go.activeInHierarchy;

        // Half sizes of the box that holds it (a circle's own radius in x).
        internal virtual Vector2 Extent => Vector2.zero;
        internal virtual bool Circle => false;

        // The point of this collider nearest to p.
        internal Vector2 Closest(Vector2 p)
        {
            Vector2 c = center, e = Extent;
            if (Circle)
            {
                Vector2 d = p - c;
                return d.magnitude <= e.x ? p : c + d.normalized * e.x;
            }
            return new Vector2(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y));
        }

        internal bool Overlaps(Collider2D o)
        {
            if (!Circle && !o.Circle)
            {
                Vector2 d = center - o.center, a = Extent, b = o.Extent;
                return Mathf.Abs(d.x) < a.x + b.x && Mathf.Abs(d.y) < a.y + b.y;
            }
            Collider2D round = Circle ? this : o, other = Circle ? o : this;
            return (other.Closest(round.center) - round.center).magnitude < round.Extent.x;
        }

        // Distance along a unit direction to where the ray enters, or -1.
        internal float Enter(Vector2 origin, Vector2 dir)
        {
            Vector2 c = center, e = Extent;
            if (Circle)
            {
                Vector2 m = origin - c;
                float b = m.x * dir.x + m.y * dir.y, q = m.x * m.x + m.y * m.y - e.x * e.x;
                if (q <= 0) return 0;
                float disc = b * b - q;
                return b > 0 || disc < 0 ? -1 : -b - Mathf.Sqrt(disc);
            }
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 2; i++)
            {
                float o = i == 0 ? origin.x : origin.y, d = i == 0 ? dir.x : dir.y;
                float lo = (i == 0 ? c.x - e.x : c.y - e.y), hi = (i == 0 ? c.x + e.x : c.y + e.y);
                if (Mathf.Abs(d) < 1e-6f)
                {
                    if (o < lo || o > hi) return -1;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 Extent
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Mathf.Abs(size.x * s.x) / 2, Mathf.Abs(size.y * s.y) / 2);
            }
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool Circle => true;

        internal override Vector2 Extent
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
                return new Vector2(r, r);
            }
        }
    }

    public partial class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
    }

    public static partial class Physics2D
    {
        internal static readonly HashSet<(Collider2D a, Collider2D b)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders(int mask) =>
            Engine.objects.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.isEnabled).ToList();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~0)
        {
            var hit = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            float best = distance;
            foreach (Collider2D c in Colliders(layerMask))
            {
                float t = c.Enter(origin, dir);
                if (t < 0 || t > best || hit.collider != null && t == best) continue;
                best = t;
                hit = new RaycastHit2D { collider = c, point = origin + dir * t };
            }
            return hit;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~0) =>
            Colliders(layerMask).Where(c => (c.Closest(point) - point).magnitude <= radius).ToArray();

        static Vector2 Velocity(Collider2D c) => c.attachedRigidbody?.velocity ?? Vector2.zero;

        /// <summary>
        /// Bodies only drift by their velocities and pass through each other, unlike Unity, which
        /// resolves contacts. No Stay messages are sent for pairs that keep touching.
        /// </summary>
        internal static void Step()
        {
            float dt = Time.deltaTime;
            foreach (Rigidbody2D rb in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
            {
                rb.transform.position += (Vector3)(rb.velocity * dt);
                if (rb.angularVelocity != 0) rb.transform.rotation *= Quaternion.Euler(0, 0, rb.angularVelocity * dt);
            }

            Leave();
            List<Collider2D> all = Colliders(~0);
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (a.go == b.go || ra == null && rb == null || ra != null && ra == rb || !a.Live || !b.Live) continue;
                    bool now = a.Overlaps(b), was = touching.Contains((a, b));
                    if (now && !was)
                    {
                        touching.Add((a, b));
                        if (a.isTrigger || b.isTrigger)
                        {
                            Send(a, "OnTriggerEnter2D", b);
                            Send(b, "OnTriggerEnter2D", a);
                        }
                        else
                        {
                            Send(a, "OnCollisionEnter2D", new Collision2D { collider = b, relativeVelocity = Velocity(b) - Velocity(a) });
                            Send(b, "OnCollisionEnter2D", new Collision2D { collider = a, relativeVelocity = Velocity(a) - Velocity(b) });
                        }
                    }
                    else if (!now && was)
                    {
                        touching.Remove((a, b));
                        // Only trigger pairs get an exit message here, while Unity also sends
                        // OnCollisionExit2D when solid colliders part.
                        if (a.isTrigger || b.isTrigger) Exit((a, b));
                    }
                }
        }

        // Ends the pairs of which a collider has gone (destroyed, disabled or its object deactivated).
        internal static void Leave()
        {
            foreach (var pair in touching.ToList())
                if (!pair.a.Live || !pair.b.Live)
                {
                    touching.Remove(pair);
                    if (pair.a.isTrigger || pair.b.isTrigger) Exit(pair);
                }
        }

        static void Exit((Collider2D a, Collider2D b) pair)
        {
            Send(pair.a, "OnTriggerExit2D", pair.b);
            Send(pair.b, "OnTriggerExit2D", pair.a);
        }

        // Messages go to every behaviour of the receiving object, never to a destroyed or inactive one (one that goes).
        static void Send(Collider2D to, string message, object arg)
        {
            if (to.destroyed || !to.go.activeInHierarchy) return;
            foreach (MonoBehaviour m in to.go.components.OfType<MonoBehaviour>().ToList()) Engine.Send(m, message, arg);
        }
    }
}
