using System.Collections.Generic;
using UnityEngine;

namespace Weltelio
{
    /// <summary>
    /// A level's settings: the colours that figures and balls can take, and the number of steps the
    /// tower is played in.
    /// </summary>
    public class GameLevelType : ScriptableObject
    {
        [SerializeField] private List<Material> _colors;
        [SerializeField] private int _steps;

        public List<Material> Colors => _colors;
        public int Steps => _steps;
    }
}
