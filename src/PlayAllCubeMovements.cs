/*
 * Shows every CubeSpec entry in turn after a 5 second delay. Each cube prefab is spawned at the
 * origin facing back, has its Cube component swapped for TestRoll, is shown for 5 seconds, then
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayAllCubeMovements : MonoBehaviour
{
    void Start()
    {
        Invoke("DelayStart", 5f);
    }
    void DelayStart()
    {
        StartCoroutine(MakeSeq());
    }

    IEnumerator MakeSeq()
    {
        foreach (KeyValuePair<string, CubeSpec> entry in CubeSpec.table)
        {
            var lastCube = MakeCubeMove(entry.Value.resId);
            yield return new WaitForSeconds(5f);
            Destroy(lastCube);
        }
        yield return null;
    }

    GameObject MakeCubeMove(string resId)
    {
        var prefab = Utils.MakeResObj<GameObject>("Cubes/" + resId);
        prefab.transform.position = Vector3.zero;
        prefab.transform.forward = Vector3.back;
        // DestroyImmediate removes Cube at once rather than at frame end.
        DestroyImmediate(prefab.GetComponent<Cube>());
        prefab.AddComponent<TestRoll>();
        return prefab;
    }
}
