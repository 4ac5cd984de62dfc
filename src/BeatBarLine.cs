/*
 * Empty marker component whose GameObject BeatBar switches on and off.
 */
using UnityEngine;

public class BeatBarLine : MonoBehaviour
{
}
