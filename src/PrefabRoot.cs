using UnityEngine;

/// <summary>
/// Marks an object handed out by MapPoolManager, with the pool it goes back to.
/// </summary>
public class PrefabRoot : MonoBehaviour
{
	public string poolKey;
}
