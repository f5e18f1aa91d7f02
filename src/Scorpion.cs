/*
 * An Actor whose Die removes its game object through Destroy.
 */
using UnityEngine;

public class Scorpion : Actor
{
    public void Die()
    {
        Destroy(gameObject);
    }
}
