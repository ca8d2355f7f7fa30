// Stand-in for the Unity engine (not Unity itself): plain physics and navigation. Boxes stay
// axis-aligned around their turned centre; bodies fall and rest on solid boxes below; agents walk
// straight to their destination.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Every body moves before any overlap is checked, and overlaps are compared with the pairs
    /// kept from the previous step, so the enter message goes out once per new overlap. Ray hits,
    /// trigger pairs and ground contact all read the box from the collider's centre and half size.
    /// </summary>
    public class Collider : Behaviour {
        public bool isTrigger;
        internal Vector3 offset, half = new Vector3(0.5f, 0.5f, 0.5f);
        internal Vector3 Center => transform.TransformPoint(offset);
        internal override string Describe() => base.Describe() + (isTrigger ? " trigger" : "") + " centre " + Center;
    }

    public class BoxCollider : Collider {
        public Vector3 center {
            get => offset;
            set => offset = value;
        }

        public Vector3 size {
            get => half * 2;
            set => half = value / 2;
        }
    }

    public static class Physics {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static bool Overlap(Collider a, Collider b) {
            var gap = a.Center - b.Center;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(gap[i]) >= a.half[i] + b.half[i]) return false;
            }
            return true;
        }

        /// <summary>The nearest box that the ray enters; a box around the origin is not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit) {
            hit = default;
            foreach (var c in Engine.Components<Collider>()) {
                float near = 0, far = hit.collider ? hit.distance : float.MaxValue;
                var normal = Vector3.zero;
                for (int i = 0; i < 3 && near <= far; i++) {
                    float o = ray.origin[i] - c.Center[i], d = ray.direction[i];
                    if (Math.Abs(d) < 1e-7f) {
                        if (Math.Abs(o) > c.half[i]) near = float.PositiveInfinity;
                        continue;
                    }
                    float t1 = (-c.half[i] - o) / d, t2 = (c.half[i] - o) / d;
                    if (Math.Min(t1, t2) > near) {
                        near = Math.Min(t1, t2);
                        normal = Vector3.zero;
                        normal[i] = d > 0 ? -1 : 1;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > 0 && near <= far) {
                    hit = new RaycastHit { point = ray.origin + ray.direction * near, normal = normal, distance = near, collider = c };
                }
            }
            return hit.collider;
        }

        /// <summary>Moves the bodies, then sends OnTriggerEnter to both sides of each new overlap with a trigger.</summary>
        internal static void Step() {
            foreach (var body in Engine.Components<Rigidbody>().ToList()) body.Step();
            var colliders = Engine.Components<Collider>().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++) {
                for (int j = i + 1; j < colliders.Count; j++) {
                    var (a, b) = (colliders[i], colliders[j]);
                    // Unity also needs a Rigidbody on one side, and it also sends OnTriggerStay
                    // and OnTriggerExit; this stub sends only OnTriggerEnter, for any overlapping
                    // pair that has a trigger and belongs to two objects.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    if (a) Engine.SendToObject(a.gameObject, "OnTriggerEnter", b);
                    if (b) Engine.SendToObject(b.gameObject, "OnTriggerEnter", a);
                }
            }
            touching = now;
        }

        /// <summary>A click goes to what the ray through the screen centre hits.</summary>
        internal static void Click() {
            var camera = Camera.main;
            if (camera && Raycast(camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out var hit)) {
                Engine.SendToObject(hit.collider.gameObject, "OnMouseDown");
            }
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true;
        Vector3 force, torque;

        public Quaternion rotation {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddTorque(Vector3 amount) => torque += amount;
        public void AddRelativeForce(float x, float y, float z) => force += rotation * new Vector3(x, y, z);

        internal void Step() {
            var dt = Time.fixedDeltaTime;
            velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            // Unity divides torque by the body's inertia tensor, not by its mass as here.
            angularVelocity += torque / mass * dt;
            force = torque = Vector3.zero;
            velocity *= Math.Max(0, 1 - drag * dt);
            angularVelocity *= Math.Max(0, 1 - angularDrag * dt);
            // A body turning this slowly falls asleep.
            if (angularVelocity.magnitude < 0.01f) angularVelocity = Vector3.zero;
            transform.position += velocity * dt;
            if (angularVelocity != Vector3.zero) {
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            }
            var own = GetComponent<Collider>();
            if (!own || own.isTrigger || velocity.y > 0) return;
            foreach (var ground in Engine.Components<Collider>()) {
                if (ground.isTrigger || ground.gameObject == gameObject || ground.Center.y >= own.Center.y || !Physics.Overlap(own, ground)) continue;
                transform.position += new Vector3(0, ground.Center.y + ground.half.y - (own.Center.y - own.half.y), 0);
                velocity.y = 0;
            }
        }

        internal override string Describe() => $"velocity {velocity} angularVelocity {angularVelocity}";
    }
}

namespace UnityEngine.AI {
    public class NavMeshAgent : Behaviour {
        public float speed = 3.5f;
        Vector3 destination;
        bool walking;

        /// <summary>A disabled agent has no path, as in Unity.</summary>
        public bool hasPath => enabled && walking;
        /// <summary>The straight path is found at once, so it is never pending.</summary>
        public bool pathPending => false;

        public bool SetDestination(Vector3 target) {
            if (!enabled) {
                Engine.Print(this, "SetDestination needs an active agent");
                return false;
            }
            destination = target;
            walking = true;
            return true;
        }

        internal override void EngineUpdate() {
            if (!walking) return;
            var way = destination - transform.position;
            way.y = 0;
            if (way.magnitude <= speed * Time.deltaTime) {
                transform.position += way;
                walking = false;
                return;
            }
            // Unity's agent speeds up by its acceleration and turns at its angular speed; this one
            // moves at full speed and faces its way at once.
            transform.position += way.normalized * (speed * Time.deltaTime);
            transform.rotation = Quaternion.LookRotation(way);
        }

        internal override string Describe() => base.Describe() + (hasPath ? " walking to " + destination : " no path");
    }
}
