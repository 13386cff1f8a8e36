using System;
using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// One coloured piece of the tower. It counts as active until the step controller says otherwise,
    /// and bursting takes it out of the tower.
    /// </summary>
    public class Figure : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private MeshFilter _meshFilter;
        [SerializeField] private Rigidbody _rigidbody;
        [SerializeField] private BoomFigureEffect _boomFigureEffectPrefab;

        private Material _material;
        private float _mass;
        private bool _state = true;
        private bool _isLeft;
        private Action _onLeft;
        private Action _onDestroy;

        public MeshRenderer MeshRenderer => _meshRenderer;
        public bool State => _state;
        public bool IsLeft => _isLeft;

        private void Awake()
        {
            _mass = _rigidbody.mass;
        }

        public void SetMaterial(Material material)
        {
            _material = material;
            _meshRenderer.material = material;
        }

        /// <summary>
        /// A null material and a mass of 0 give back the figure's own colour and the prefab's mass.
        /// </summary>
        public void SetActiveState(bool state, Material material, float mass)
        {
            _state = state;
            _meshRenderer.material = material != null ? material : _material;
            _rigidbody.mass = mass > 0 ? mass : _mass;
        }

        /// <summary>
        /// Leaves the tower: it stops counting before the left callbacks run, shows the burst effect
        /// with its own mesh and material, and is destroyed.
        /// </summary>
        public void Burst()
        {
            _isLeft = true;
            _state = false;
            if (_onLeft != null)
            {
                _onLeft();
            }

            BoomFigureEffect effect = Instantiate(_boomFigureEffectPrefab);
            effect.SetMesh(_meshFilter.sharedMesh);
            effect.SetMaterial(_material);
            effect.SetPosition(transform.position);
            Destroy(gameObject);
        }

        public void AddOnLeft(Action callback)
        {
            _onLeft += callback;
        }

        public void RemoveOnLeft(Action callback)
        {
            if (_onLeft != null)
            {
                _onLeft -= callback;
            }
        }

        public void ClearOnLeftActions()
        {
            _onLeft = null;
        }

        public void AddOnDestroy(Action callback)
        {
            _onDestroy += callback;
        }

        private void OnDestroy()
        {
            if (_onDestroy != null)
            {
                _onDestroy();
            }
        }
    }
}
