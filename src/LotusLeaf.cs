/*
 * Keeps a reference to the map it is given by Init.
 */
using UnityEngine;

public class LotusLeaf : MonoBehaviour
{
    private Map map;

    public void Init(Map map)
    {
        this.map = map;
    }
}
