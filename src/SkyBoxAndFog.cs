/*
 * Holds a skybox material and fog color as read-only values for other code to apply.
 */
using UnityEngine;

namespace Weltelio
{
    public class SkyBoxAndFog : MonoBehaviour
    {
        [SerializeField] private Material _skyBox;
        [SerializeField] private Color _fogColor;

        public Material SkyBox => _skyBox;
        public Color FogColor => _fogColor;
    }
}
