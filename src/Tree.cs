using UnityEngine;

/// <summary>
/// Marker component: nothing but its type is looked up.
/// </summary>
public class Tree : MonoBehaviour
{
}
