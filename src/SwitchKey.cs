/*
 * Holds the key and transition length that lerper components read once, in Start.
 */
using UnityEngine;

public class SwitchKey : MonoBehaviour
{
    public KeyCode triggerCode = KeyCode.Alpha1;
    /// <summary>
    /// Measured in seconds against Time.time.
    /// </summary>
    public float transitionTime = .3f;
}
