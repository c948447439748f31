using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Marks the root object whose height the background manager adjusts.
    /// </summary>
    public class AdjustHeight : MonoBehaviour
    {
    }
}
