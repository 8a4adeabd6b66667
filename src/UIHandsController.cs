/*
 * Holds a public reference to a PlayerController and has no behaviour of its own.
 */
using UnityEngine;

public class UIHandsController : MonoBehaviour
{
    public PlayerController player;
}
