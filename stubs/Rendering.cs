// Stand-in for the Unity engine, not the engine itself: the camera, materials, meshes, renderers
// and particle systems that the game's code calls. Nothing is drawn; the example prints the view.
using System.Linq;

namespace UnityEngine
{
    /// <summary>A perspective camera on a 1080 x 1920 screen, origin at the bottom left.</summary>
    public class Camera : Component
    {
        private const float Width = 1080, Height = 1920;

        public float fieldOfView = 60;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault();

        private float HalfHeight => Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 local = new Vector3((position.x / Width * 2 - 1) * HalfHeight * Width / Height,
                (position.y / Height * 2 - 1) * HalfHeight, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (local.z * HalfHeight * Width / Height) + 1) / 2 * Width,
                (local.y / (local.z * HalfHeight) + 1) / 2 * Height, local.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public class Material : Object
    {
        public Color color;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private Material _material;
        private bool _ownMaterial;

        /// <summary>The first read after an assignment copies the material for this renderer.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial && _material != null)
                {
                    _material = new Material(_material);
                    _ownMaterial = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _ownMaterial = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh;
    }

    /// <summary>Plays from the moment it is active; once its duration has passed it sends OnParticleSystemStopped to its object.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1;
        private float _time;
        private bool _stopped;

        internal void Tick(float deltaTime)
        {
            _time += deltaTime;
            if (!_stopped && _time >= duration)
            {
                _stopped = true;
                Engine.Send(gameObject, "OnParticleSystemStopped");
            }
        }
    }
}
