using System;
using System.Collections;
using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// A thrown ball. On its first collision after the throw a colour ball bursts a figure of its own
    /// colour and a bomb bursts every active figure within its radius; then the ball is gone.
    /// </summary>
    public class Ball : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private Rigidbody _rigidbody;
        [SerializeField] private float _durationAnimationBirth;
        [Header("Bomb")]
        [SerializeField] private bool _isBomb;
        [SerializeField] private float _radiusBomb;
        [SerializeField] private BoomBombEffect _boomBombEffectPrefab;

        private bool _isHit;
        private Action _onDestroy;

        public void SetColor(Color color)
        {
            _meshRenderer.material.color = color;
        }

        public void SetStatic()
        {
            _rigidbody.isKinematic = true;
        }

        public void SetDynamic()
        {
            _rigidbody.isKinematic = false;
        }

        public void RunAnimationBirth()
        {
            StartCoroutine(AnimationBirthIe(transform.localScale));
        }

        /// <summary>
        /// Grows from nothing to its size, so it does not appear at once at the spawn.
        /// </summary>
        private IEnumerator AnimationBirthIe(Vector3 scale)
        {
            float timeLapse = 0;
            while (timeLapse < _durationAnimationBirth)
            {
                transform.localScale = scale * (timeLapse / _durationAnimationBirth);
                timeLapse += Time.deltaTime;
                yield return null;
            }
            transform.localScale = scale;
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (_rigidbody.isKinematic || _isHit)
            {
                return;
            }
            _isHit = true;

            if (_isBomb)
            {
                Explode();
            }
            else
            {
                Figure figure = collision.gameObject.GetComponent<Figure>();
                if (figure != null && figure.State && figure.MeshRenderer.material.color == _meshRenderer.material.color)
                {
                    figure.Burst();
                }
            }
            Destroy();
        }

        private void Explode()
        {
            foreach (Collider collider in Physics.OverlapSphere(transform.position, _radiusBomb))
            {
                Figure figure = collider.GetComponent<Figure>();
                if (figure != null && figure.State)
                {
                    figure.Burst();
                }
            }

            BoomBombEffect effect = Instantiate(_boomBombEffectPrefab);
            effect.SetPosition(transform.position);
            effect.SetScale(Vector3.one * _radiusBomb * 2);
        }

        public void Destroy()
        {
            Destroy(gameObject);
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
