using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// Holds the skybox material and fog colour as one settable pair; it only exposes them and
    /// applies nothing itself.
    /// </summary>
    public class SetMeshColliderFromMeshFilter : MonoBehaviour
    {
        [SerializeField] private MeshCollider _meshCollider;
        [SerializeField] private MeshFilter _meshFilter;

        /// <summary>
        /// Copies the filter's mesh into the collider on Awake, so the collider matches whatever
        /// mesh the prefab was given.
        /// </summary>
        private void Awake()
        {
            _meshCollider.sharedMesh = _meshFilter.sharedMesh;
        }
    }
}
