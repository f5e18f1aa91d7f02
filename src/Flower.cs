/*
 * A flower whose Init does nothing; SetPicked destroys its game object.
 */
using UnityEngine;

public class Flower : MonoBehaviour
{
	public void Init()
	{
	}

	public void SetPicked()
	{
		Destroy(gameObject);
	}
}
