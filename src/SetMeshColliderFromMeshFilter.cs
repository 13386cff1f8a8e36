/*
 * On Awake, gives the collider the mesh filter's shared mesh, so collision follows the rendered
 * shape.
 */
using UnityEngine;

namespace Weltelio
{
    public class SetMeshColliderFromMeshFilter : MonoBehaviour
    {
        [SerializeField] private MeshCollider _meshCollider;
        [SerializeField] private MeshFilter _meshFilter;

        private void Awake()
        {
            _meshCollider.sharedMesh = _meshFilter.sharedMesh;
        }
    }
}
