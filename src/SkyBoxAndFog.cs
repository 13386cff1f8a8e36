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
