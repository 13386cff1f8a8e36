using UnityEngine;
using UnityEngine.EventSystems;

namespace Weltelio
{
    /// <summary>
    /// Drags on the play area turn the camera round the tower. The event system sends the click of
    /// the release before the end of the drag, so IsDraging still holds when that click arrives.
    /// </summary>
    public class MoveCameraControllerUI : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private CameraController _cameraController;
        [SerializeField] private float _degreesPerPixel;

        private bool _isDraging;

        public bool IsDraging => _isDraging;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDraging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _cameraController.Rotate(eventData.delta.x * _degreesPerPixel);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDraging = false;
        }
    }
}
