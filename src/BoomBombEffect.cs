/*
 * Runs a one-shot particle effect: callers set its material, scale and position and may register
 * stop callbacks, and when the particle system stops, those callbacks run and the GameObject is
 * destroyed.
 */
using System;
using UnityEngine;

namespace Weltelio
{
    public class BoomBombEffect : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _particleSystem;
        private ParticleSystemRenderer _psr = default;
        private Action _onParticleSystemStopped;

        /// <summary>
        /// Fetches the renderer from the serialized particle system on first use and caches it, so
        /// _particleSystem must be assigned before SetMaterial is called.
        /// </summary>
        private ParticleSystemRenderer PSR
        {
            get
            {
                if (_psr == null)
                    _psr = _particleSystem.GetComponent<ParticleSystemRenderer>();
                return _psr;
            }
        }

        public void OnParticleSystemStopped()
        {
            // Callbacks run before Destroy is requested, while the object still exists.
            RunOnParticleSystemStoppedCallback();
            Destroy(gameObject);
        }

        public void SetMaterial(Material material)
        {
            PSR.material = material;
        }

        public void SetScale(Vector3 scale)
        {
            transform.localScale = scale;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void AddOnParticleSystemStopped(Action callback)
        {
            _onParticleSystemStopped += callback;
        }

        public void RemoveOnParticleSystemStopped(Action callback)
        {
            if (_onParticleSystemStopped != null)
                _onParticleSystemStopped -= callback;
        }

        /// <summary>
        /// Invokes all registered callbacks in the order they were added, and does nothing when
        /// none are registered.
        /// </summary>
        public void RunOnParticleSystemStoppedCallback()
        {
            if (_onParticleSystemStopped != null)
                _onParticleSystemStopped();
        }
    }
}
