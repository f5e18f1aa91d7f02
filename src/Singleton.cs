using UnityEngine;

/// <summary>
/// Inst is the live instance: the one in the scene, or a new one on its own GameObject.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T inst;

	public static T Inst
	{
		get
		{
			if (inst == null)
			{
				inst = FindObjectOfType<T>();
				if (inst == null)
					inst = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return inst;
		}
	}
}
