using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// Keeps the camera at its offset from the target, turned round it by the drag, and looking at it.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 _offset;

        [Header("Debug fields")]
        [SerializeField] private float _angle;

        public Transform Target => _target;

        public void Rotate(float angle)
        {
            _angle += angle;
        }

        private void LateUpdate()
        {
            transform.position = _target.position + Quaternion.Euler(new Vector3(0, _angle, 0)) * _offset;
            transform.LookAt(_target.position);
        }
    }
}
