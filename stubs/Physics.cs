// Stand-in for the Unity engine, not the engine itself: plain physics with no contact response.
// Every collider is the axis-aligned box of its object's position and scale; a non-kinematic body
// whose velocity was set flies its ballistic arc, and the start of a touch sends OnCollisionEnter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal Vector3 Min => transform.position - Half;
        internal Vector3 Max => transform.position + Half;

        private Vector3 Half
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)) / 2;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    public class BoxCollider : Collider
    {
    }

    public class SphereCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1;
        public Vector3 angularVelocity;
        internal HashSet<Collider> touching;
        private Vector3 _velocity;

        /// <summary>Setting it starts the flight; what the body touches at that moment sends no message.</summary>
        public Vector3 velocity
        {
            get => _velocity;
            set
            {
                _velocity = value;
                touching ??= Physics.Touching(this);
            }
        }
    }

    public class Collision
    {
        /// <summary>
        /// Carries only the other object, whereas Unity's Collision also gives the contact points,
        /// the relative velocity and the collider.
        /// </summary>
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        private const float StepLength = 0.05f;

        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>The nearest box that the ray enters; the default mask leaves out layer 2 (Ignore Raycast).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~4)
        {
            hitInfo = default;
            float nearest = maxDistance;
            bool found = false;
            foreach (Collider collider in Engine.Live<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                Vector3 min = collider.Min, max = collider.Max;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    float origin = ray.origin[i], direction = ray.direction[i];
                    if (Mathf.Abs(direction) < 1e-9f)
                    {
                        exit = origin < min[i] || origin > max[i] ? float.NegativeInfinity : exit;
                        continue;
                    }
                    float near = ((direction > 0 ? min[i] : max[i]) - origin) / direction;
                    float far = ((direction > 0 ? max[i] : min[i]) - origin) / direction;
                    if (near > enter)
                    {
                        enter = near;
                        axis = i;
                    }
                    exit = Math.Min(exit, far);
                }
                if (enter <= exit && enter >= 0 && enter <= nearest)
                {
                    nearest = enter;
                    found = true;
                    float sign = -Math.Sign(ray.direction[axis]);
                    hitInfo = new RaycastHit
                    {
                        point = ray.origin + ray.direction * enter,
                        normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0),
                        transform = collider.transform
                    };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Engine.Live<Collider>().Where(collider =>
            {
                Vector3 min = collider.Min, max = collider.Max;
                Vector3 closest = new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y),
                    Math.Clamp(position.z, min.z, max.z));
                return Vector3.Distance(closest, position) <= radius;
            }).ToArray();

        internal static HashSet<Collider> Touching(Rigidbody body)
        {
            Collider own = body.GetComponent<Collider>();
            if (own == null)
            {
                return new HashSet<Collider>();
            }
            Vector3 min = own.Min, max = own.Max;
            return Engine.Live<Collider>().Where(other => other.gameObject != body.gameObject &&
                other.Min.x <= max.x && other.Max.x >= min.x && other.Min.y <= max.y && other.Max.y >= min.y &&
                other.Min.z <= max.z && other.Max.z >= min.z).ToHashSet();
        }

        /// <summary>Moves each flying body along its exact arc in short steps, turning it by its angular velocity.</summary>
        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody body in Engine.Live<Rigidbody>())
            {
                // A body whose velocity was never set stays where it is here. In Unity, every
                // non-kinematic body with gravity on falls from its first physics step.
                if (body.isKinematic || body.touching == null || body.destroyed)
                {
                    continue;
                }
                int steps = Math.Max(1, (int)Math.Ceiling(body.velocity.magnitude * deltaTime / StepLength));
                float h = deltaTime / steps;
                for (int i = 0; i < steps; i++)
                {
                    Transform transform = body.transform;
                    transform.position += body.velocity * h + gravity * (h * h / 2);
                    body.velocity += gravity * h;
                    // The spin keeps its rate for the whole flight here, whereas a Unity Rigidbody
                    // has a default angular drag of 0.05 that slows it.
                    if (body.angularVelocity.magnitude > 0)
                    {
                        transform.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * h * Mathf.Rad2Deg,
                            body.angularVelocity) * transform.rotation;
                    }
                    HashSet<Collider> now = Touching(body);
                    foreach (Collider other in now.Where(other => !body.touching.Contains(other)))
                    {
                        Engine.Send(body.gameObject, "OnCollisionEnter", new Collision { gameObject = other.gameObject });
                        Engine.Send(other.gameObject, "OnCollisionEnter", new Collision { gameObject = body.gameObject });
                    }
                    body.touching = now;
                }
            }
        }
    }
}
