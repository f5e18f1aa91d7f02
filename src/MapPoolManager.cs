/*
 * MapPoolManager keeps one object pool per string key; every pool loads a "Floors/" resource
 * except "hole", which makes an empty GameObject. Start prewarms each pool by taking a fixed
 * number of objects and handing them straight back. Get stamps each object with its key on a
 * PrefabRoot and activates it. PoolDestroy walks an object's hierarchy and returns each stamped
 * object to its pool, destroying anything it cannot return. The prefabRootsReuse scratch list is
 * shared by every PoolDestroy call and cleared at its start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Stores;
using DG.Tweening;
using MapExt;

public class MapPoolManager : Singleton<MapPoolManager>
{
    private Dictionary<string, ObjectPool<GameObject>> prefabs;
    private List<PrefabRoot> prefabRootsReuse; //gobj Destroy에서 사용

    /// <summary>
    /// Every key passed to Get must be registered here, because the dictionary indexer throws
    /// KeyNotFoundException for an unknown key.
    /// </summary>
    public MapPoolManager()
    {
        prefabs = new Dictionary<string, ObjectPool<GameObject>>
        {
            {"tree_01", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/tree_01")) },
            {"tree_02", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/tree_02")) },
            {"tree_03", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/tree_03")) },
            {"tree_04", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/tree_04")) },

            {"grass_01", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/grass_01")) },
            {"grass_02", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/grass_02")) },
            {"grass_03", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/grass_03")) },
            {"grass_04", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/grass_04")) },

            {"hole", new ObjectPool<GameObject>(() => new GameObject())},
            {"flower_01_full", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/flower_01_full")) },
            {"shooter_flower_animated", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/shooter_flower_animated")) },

            {"bee", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/bee")) },
            {"frog", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/frog")) },
            {"snake", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/snake")) },

            {"nail_board", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/nail_board")) },
            {"trunk_01", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/trunk_01")) },
            {"log", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/log")) },

            {"lotus_leaf", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/lotus_leaf")) },

            {"chest", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/chest")) },
            {"key", new ObjectPool<GameObject>(() => Utils.MakeResObj<GameObject>("Floors/key")) },
        };

        prefabRootsReuse = new List<PrefabRoot>(10);
    }

    void Start()
    {
        // The counts per key are 400 for these 13, 100 for the next 5 and 20 for the last 2. That
        // is 5,200 + 500 + 40 = 5,740 Get calls at startup.
        string[] bundleNames =
        {
            "tree_01",
            "tree_02",
            "tree_03",
            "tree_04",
            "grass_01",
            "grass_02",
            "grass_03",
            "grass_04",
            "hole",
            "log",
            "nail_board",
            "trunk_01",
            "flower_01_full"
        };

        foreach (var bn in bundleNames)
            Prewarm(bn, 400);

        bundleNames = new string[] {
            "shooter_flower_animated",
            "bee",
            "frog",
            "snake",
            "lotus_leaf"
        };
        foreach (var bn in bundleNames)
            Prewarm(bn, 100);

        bundleNames = new string[] {
            "chest",
            "key"
        };
        foreach (var bn in bundleNames)
            Prewarm(bn, 20);
    }

    void Prewarm(string key, int count)
    {
        // All objects are held on the stack before any is returned, so the pool is asked for count
        // objects at once instead of handing the same recycled one back each time.
        Stack stack = new Stack();
        for (int i = 0; i < count; i++)
            stack.Push(Get(key));

        while (stack.Count > 0)
            PoolDestroy(stack.Pop() as GameObject);
    }

    public GameObject Get(string key)
    {
        var go = prefabs[key].Get();
        // The key stamped on PrefabRoot is what PoolDestroySinglePrefab reads to pick the pool.
        // Activation undoes the SetActive(false) applied on return.
        var comp = go.EnsureComp<PrefabRoot>();
        comp.poolKey = key;
        go.SetActive(true);

        return go;
    }

    public void PoolDestroy(GameObject o)
    {
        prefabRootsReuse.Clear();

        // Passing true includes inactive children. Unity's GetComponentsInChildren also includes o
        // itself if it carries a PrefabRoot.
        o.GetComponentsInChildren(true, prefabRootsReuse);
        //children의 parent는 반드시 recursive 값보다 먼저 처리
        //order of child 문제 - prefab instantiate의 적절한 값을 봐야 하기 때문에 reuse list로 수정
        for (int i = 0; i < prefabRootsReuse.Count; i++)
            prefabRootsReuse[i].transform.SetParent(transform, false);

        // This flag is set when o was one of the collected roots, meaning the loop has already
        // recycled or destroyed it.
        bool isParentInList = false;

        for (int i = 0; i < prefabRootsReuse.Count; i++)
        {
            PoolDestroySinglePrefab(prefabRootsReuse[i]);
            if (prefabRootsReuse[i].gameObject == o)
                isParentInList = true;
        }

        // When o has no PrefabRoot it is destroyed here, but its stamped children were reparented
        // to the manager first, so they survive. For example, a plain container holding two trees
        // loses only the container.
        if (!isParentInList)
            Destroy(o);
    }

    void PoolDestroySinglePrefab(PrefabRoot prefabRoot)
    {
        // A null poolKey, or one missing from the dictionary, means there is no pool to return to,
        // so the object is destroyed instead.
        if (prefabRoot.poolKey != null && prefabs.ContainsKey(prefabRoot.poolKey))
        {
            var gobj = prefabRoot.gameObject;
            // DOKill(false) stops this transform's DOTween tweens without completing them, so a
            // pooled object does not keep animating.
            gobj.transform.DOKill(false);
            gobj.transform.SetParent(transform, false); //shouldn't send to worldRoot
            // Returned objects are kept inactive while pooled, and Get reactivates them.
            gobj.SetActive(false);
            prefabs[prefabRoot.poolKey].Recycle(gobj);
        }
        else
            GameObject.Destroy(prefabRoot.gameObject);
    }
}
