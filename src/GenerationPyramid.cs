/*
 * Removes one figure per row and recomputes the ring radius before each row is built, including
 * the first.
 */
using UnityEngine;

namespace Weltelio
{
    public class GenerationPyramid : GenerationTower
    {
        private void Awake()
        {
            AddOnStepLevelHeightAction(() =>
            {
                _currentFigureCountInRow--;
                UpdateRadius(_currentFigureCountInRow);
            });
        }
    }
}
