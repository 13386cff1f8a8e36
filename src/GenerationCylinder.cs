/*
 * Uses the base tower generation unchanged, so every row has the same figure count.
 */
using UnityEngine;

namespace Weltelio
{
    public class GenerationCylinder : GenerationTower
    {
        
    }
}
