using UnityEngine;

public class Key : MonoBehaviour
{
    /// <summary>
    /// Map.PickKey turns the collider off, so a key that comes back from the pool turns it on again.
    /// </summary>
    public void Init()
    {
        GetComponent<Collider>().enabled = true;
    }
}
