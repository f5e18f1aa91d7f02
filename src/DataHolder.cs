/*
 * Holds a single public float as a component for other scripts to read or set.
 */
using UnityEngine;

public class DataHolder : MonoBehaviour
{
public
	float data;
}
