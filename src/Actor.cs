/*
 * Base component that records which ActorType a scene object is.
 */
using UnityEngine;

public class Actor : MonoBehaviour
{
    [HideInInspector]
    public ActorType actorType;
}
