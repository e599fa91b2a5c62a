/*
 * Exposes an array of basket slot transforms set in the inspector.
 */
using UnityEngine;

public class BasketHolder : MonoBehaviour
{
	public Transform[] basketSlots;
}
