/*
 * Each frame, turns this object to face the camera around its vertical axis only and sets its
 * depth from the cylinder tower's z scale.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Weltelio {
    public class TapToStartButtonController : MonoBehaviour {
        [SerializeField]
        CameraController _cameraController;

        [SerializeField]
        Transform _cylinderTower;

        void Update() {
            UpdateQuaternion();
            UpdateScale();
        }

        void UpdateQuaternion() {
            var cameraPosition = _cameraController.transform.position;
            cameraPosition.y = transform.position.y;
            transform.LookAt(cameraPosition);
        }

        void UpdateScale() {
            // Depth is half the tower's z plus 0.5, so a tower z of 4 gives 2.5.
            var scale = new Vector3(1, 1, _cylinderTower.localScale.z / 2f);
            scale.z += .5f;
            transform.localScale = scale;
        }
    }
}
