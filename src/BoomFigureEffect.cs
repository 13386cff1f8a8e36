/*
 * Runs a two-layer particle effect, a main system and a bottom system, that share one material
 * while only the main system takes a mesh, and destroys its GameObject when the particle system
 * stops.
 */
using UnityEngine;

namespace Weltelio
{
    public class BoomFigureEffect : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _particleSystem = default;

        [SerializeField]
        private ParticleSystem _particleSystemBottom = default;

        private ParticleSystemRenderer _psr = default;

        private ParticleSystemRenderer _psrBottom = default;

        private ParticleSystemRenderer PSR
        {
            get
            {
                if (_psr == null)
                    _psr = _particleSystem.GetComponent<ParticleSystemRenderer>();
                return _psr;
            }
        }

        /// <summary>
        /// Caches the bottom system's renderer with the same lazy lookup as PSR.
        /// </summary>
        private ParticleSystemRenderer PSRBottom
        {
            get
            {
                if (_psrBottom == null)
                    _psrBottom = _particleSystemBottom.GetComponent<ParticleSystemRenderer>();
                return _psrBottom;
            }
        }

        public void OnParticleSystemStopped()
        {
            Destroy(gameObject);
        }

        public void SetMesh(Mesh mesh)
        {
            // Only the main renderer receives the mesh, and the bottom renderer keeps whatever
            // mesh it already had.
            PSR.mesh = mesh;
        }

        public void SetMaterial(Material material)
        {
            PSR.material = material;
            // Both layers get the same material.
            PSRBottom.material = material;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}
