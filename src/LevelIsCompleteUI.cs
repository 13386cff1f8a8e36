/*
 * Empty component with no behaviour beyond MonoBehaviour.
 */
using UnityEngine;

namespace Weltelio
{
    public class LevelIsCompleteUI : MonoBehaviour
    {
    }
}
