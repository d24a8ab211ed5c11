/*
 * Holds isReadyInterior, koff and koff2 for a car, with no logic.
 */
using UnityEngine;

public class MultiPlayerPosControl : MonoBehaviour
{
    public bool isReadyInterior;
    public float koff;
    public float koff2;
}
