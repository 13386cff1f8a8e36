using UnityEngine;

namespace UnityStandardAssets.SceneUtils
{
    public class PlaceTargetWithMouse : MonoBehaviour
    {
        // This script will place whatever object is attached to whatever we hit with the mouse ray
        public GameObject setTargetOn;
        public float surfaceOffset = 1.5f;

        // Update is called once per frame
        void Update()
        {
            if (!Input.GetMouseButtonDown(0))
                return;

            RaycastHit hit;
            // Clicks that hit no collider leave the object where it is.
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                return;

            // Offset along the surface normal keeps the object clear of the hit face.
            transform.position = hit.point + hit.normal * surfaceOffset;

            if (setTargetOn != null)
                setTargetOn.SendMessage("SetTarget", transform);
        }
    }
}
