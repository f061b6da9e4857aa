// Stand-in for the Unity engine's physics: colliders, rigid bodies, raycasts and a plain physics
// step (motion, friction, gravity, contacts). Boxes keep to the world axes; rotation and scale
// are not applied to shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size / 2f;
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public abstract class Collider : Component
    {
        private PhysicMaterial mobj_material;

        public bool enabled = true;

        public PhysicMaterial material
        {
            get { return mobj_material ?? (mobj_material = new PhysicMaterial()); }
            set { mobj_material = value; }
        }

        internal abstract Vector3 Centre();
        internal abstract Vector3 Extents();

        /// <summary>
        /// The distance along the ray to where it enters the shape; a shape that holds the ray's
        /// start is not hit.
        /// </summary>
        internal virtual bool Raycast(Ray ray, out float distance)
        {
            Vector3 c = Centre();
            Vector3 e = Extents();
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i];
                float d = ray.direction[i];
                if (Math.Abs(d) < 1E-08f)
                {
                    if (o < c[i] - e[i] || o > c[i] + e[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (c[i] - e[i] - o) / d;
                float t2 = (c[i] + e[i] - o) / d;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter <= exit && enter >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override Vector3 Centre() { return transform.position + center; }
        internal override Vector3 Extents() { return size / 2f; }
    }

    /// <summary>
    /// Collides as the box of its mesh's bounds.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override Vector3 Centre() { return transform.position + sharedMesh.bounds.center; }
        internal override Vector3 Extents() { return sharedMesh.bounds.extents; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 Centre() { return transform.position + center; }
        internal override Vector3 Extents() { return new Vector3(radius, radius, radius); }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 fromCentre = ray.origin - Centre();
            float along = Vector3.Dot(fromCentre, ray.direction);
            float outside = fromCentre.sqrMagnitude - radius * radius;
            float disc = along * along - outside;
            distance = disc < 0f ? 0f : -along - (float)Math.Sqrt(disc);
            return outside > 0f && disc >= 0f && distance >= 0f;
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        internal Vector3 mvec_velocity;
        internal bool sleeping;

        public Vector3 angularVelocity;
        public float angularDrag = 0.05f;
        public RigidbodyConstraints constraints;
        public float sleepThreshold = 0.005f;

        /// <summary>
        /// Setting it wakes the body.
        /// </summary>
        public Vector3 velocity
        {
            get { return mvec_velocity; }
            set { mvec_velocity = value; sleeping = false; }
        }

        public void Sleep()
        {
            mvec_velocity = Vector3.zero;
            sleeping = true;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }
    }

    public class Collision
    {
        public GameObject gameObject;
        public Vector3 relativeVelocity;
    }

    /// <summary>
    /// A bit mask of layers, one bit a layer.
    /// </summary>
    public struct LayerMask
    {
        /// <summary>
        /// The layers' names by number, which the start sets up as the project settings would.
        /// </summary>
        public static readonly string[] layerNames = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(layerNames, layerName);
        }
    }

    public static class Physics
    {
        private const float GRAVITY = 9.81f;
        private const float SKIN = 0.005f;

        internal static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // Unity's Raycast overloads without a mask use DefaultRaycastLayers, which leaves out
            // the Ignore Raycast layer; here ~0 takes every layer.
            return Raycast(ray, out hitInfo, float.PositiveInfinity, ~0);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hitInfo;
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, ~0);
        }

        /// <summary>
        /// The nearest enabled collider of an active object on the mask's layers within
        /// maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float distance;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out distance) && distance <= maxDistance)
                {
                    maxDistance = distance;
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) };
                }
            }
            return hitInfo.collider != null;
        }

        private static List<Collider> Colliders()
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled).ToList();
        }

        /// <summary>
        /// Moves each awake body by its velocity: the material of what it rests on slows it, with
        /// nothing under it it falls; a first touch sends OnCollisionEnter to both sides, two bodies
        /// exchange their velocity along the line between them, and a static collider stops the
        /// motion into it. A body that comes to rest sleeps.
        /// </summary>
        internal static void Step(float dt)
        {
            // Unlike Unity's solver, this step reads no mass, bounciness, staticFriction,
            // angularVelocity, angularDrag, sleepThreshold or rotation constraints. Bodies never
            // spin, and a body sleeps only when it is grounded with a squared speed below 1E-06.
            HashSet<(int, int)> touching = new HashSet<(int, int)>();
            List<Collider> colliders = Colliders();
            foreach (Rigidbody body in Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody>()).Where(b => b != null && !b.sleeping).ToList())
            {
                Collider[] own = colliders.Where(c => c.gameObject == body.gameObject).ToArray();
                bool frozenY = (body.constraints & RigidbodyConstraints.FreezePositionY) != 0;
                RaycastHit ground;
                bool grounded = Raycast(new Ray(body.transform.position, Vector3.down), out ground, (own.Length > 0 ? own[0].Extents().y : 0f) + SKIN, ~0);
                Vector3 v = body.mvec_velocity;
                if (grounded || frozenY)
                {
                    v.y = Math.Max(0f, v.y);
                }
                else
                {
                    v.y -= GRAVITY * dt;
                }
                if (grounded)
                {
                    Vector3 flat = new Vector3(v.x, 0f, v.z);
                    float speed = flat.magnitude;
                    // Only the ground's dynamicFriction slows the body. Unity combines both
                    // colliders' materials, averaging them by default, so the moving body's own
                    // material has no effect here.
                    float slowed = Math.Max(0f, speed - ground.collider.material.dynamicFriction * GRAVITY * dt);
                    v = (speed > 0f ? flat * (slowed / speed) : flat) + new Vector3(0f, v.y, 0f);
                }
                body.transform.position += v * dt;
                body.mvec_velocity = v;

                foreach (Collider mine in own)
                {
                    foreach (Collider other in colliders.Where(c => c.gameObject != body.gameObject))
                    {
                        Vector3 normal;
                        float depth;
                        if (!Touch(mine, other, out normal, out depth))
                        {
                            continue;
                        }
                        Rigidbody otherBody = other.GetComponent<Rigidbody>();
                        Vector3 relative = body.mvec_velocity - (otherBody != null ? otherBody.mvec_velocity : Vector3.zero);
                        (int, int) key = (Math.Min(mine.gameObject.id, other.gameObject.id), Math.Max(mine.gameObject.id, other.gameObject.id));
                        // Only OnCollisionEnter is sent, once per pair of objects until they stop
                        // touching for a step. Unity also sends OnCollisionStay and
                        // OnCollisionExit, which never arrive here.
                        if (touching.Add(key) && !contacts.Contains(key))
                        {
                            Engine.SendToObject(body.gameObject, "OnCollisionEnter", new Collision { gameObject = other.gameObject, relativeVelocity = relative });
                            Engine.SendToObject(other.gameObject, "OnCollisionEnter", new Collision { gameObject = body.gameObject, relativeVelocity = -relative });
                        }
                        if (otherBody != null)
                        {
                            Vector3 line = other.Centre() - mine.Centre();
                            line = new Vector3(line.x, 0f, line.z).normalized;
                            float closing = Vector3.Dot(body.mvec_velocity - otherBody.mvec_velocity, line);
                            if (closing > 0f)
                            {
                                body.mvec_velocity -= line * closing;
                                otherBody.velocity = otherBody.mvec_velocity + line * closing;
                            }
                        }
                        else
                        {
                            float into = Vector3.Dot(body.mvec_velocity, normal);
                            if (into < 0f)
                            {
                                body.mvec_velocity -= normal * into;
                            }
                            Vector3 push = normal * Math.Max(0f, depth);
                            body.transform.position += frozenY ? new Vector3(push.x, 0f, push.z) : push;
                        }
                    }
                }
                if (grounded && body.mvec_velocity.sqrMagnitude < 1E-06f)
                {
                    body.Sleep();
                }
            }
            contacts = touching;
        }

        /// <summary>
        /// Whether two shapes touch, with the normal pointing from other to mine and how deep they
        /// overlap. Spheres meet boxes at the box's nearest point; otherwise shapes meet as boxes.
        /// </summary>
        private static bool Touch(Collider mine, Collider other, out Vector3 normal, out float depth)
        {
            SphereCollider sphere = (mine as SphereCollider) ?? (other as SphereCollider);
            Collider box = ReferenceEquals(sphere, mine) ? other : mine;
            if (sphere != null && !(box is SphereCollider))
            {
                Vector3 c = sphere.Centre();
                Vector3 nearest = new Vector3();
                for (int i = 0; i < 3; i++)
                {
                    nearest[i] = Mathf.Clamp(c[i], box.Centre()[i] - box.Extents()[i], box.Centre()[i] + box.Extents()[i]);
                }
                float distance = Vector3.Distance(c, nearest);
                if (distance > 1E-06f)
                {
                    depth = sphere.radius - distance;
                    normal = (c - nearest) / distance * (ReferenceEquals(sphere, mine) ? 1f : -1f);
                    return depth > -SKIN;
                }
            }
            Vector3 apart = mine.Centre() - other.Centre();
            normal = Vector3.zero;
            depth = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float overlap = mine.Extents()[i] + other.Extents()[i] - Math.Abs(apart[i]);
                if (overlap < -SKIN)
                {
                    return false;
                }
                if (overlap < depth)
                {
                    depth = overlap;
                    axis = i;
                }
            }
            normal[axis] = apart[axis] >= 0f ? 1f : -1f;
            return true;
        }
    }
}
