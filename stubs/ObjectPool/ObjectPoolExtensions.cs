// Stand-in for the object-pool script's ObjectPoolExtensions (third-party object pool), written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    // Inactive copies waiting per prefab, and the prefab of every copy now spawned.
    static readonly Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
    static readonly Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

    static List<GameObject> Pool(GameObject prefab)
    {
        List<GameObject> list;
        if (!pooled.TryGetValue(prefab, out list)) pooled[prefab] = list = new List<GameObject>();
        return list;
    }

    public static void CreatePool(this GameObject prefab, int initialPoolSize = 0)
    {
        List<GameObject> list = Pool(prefab);
        while (list.Count < initialPoolSize)
        {
            GameObject copy = Object.Instantiate(prefab);
            copy.SetActive(false);
            list.Add(copy);
        }
    }

    public static void CreatePool<T>(this T prefab) where T : Component { CreatePool(prefab.gameObject); }
    public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component { CreatePool(prefab.gameObject, initialPoolSize); }

    public static GameObject Spawn(this GameObject prefab) { return Spawn(prefab, prefab.transform.position); }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        List<GameObject> list = Pool(prefab);
        GameObject obj = null;
        while (obj == null && list.Count > 0) { obj = list[list.Count - 1]; list.RemoveAt(list.Count - 1); }
        if (obj == null) obj = Object.Instantiate(prefab, position, Quaternion.Euler(prefab.transform.eulerAngles));
        obj.transform.position = position;
        obj.transform.eulerAngles = prefab.transform.eulerAngles;
        spawned[obj] = prefab;
        obj.SetActive(true);
        return obj;
    }

    public static T Spawn<T>(this T prefab) where T : Component { return Spawn(prefab.gameObject).GetComponent<T>(); }
    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component { return Spawn(prefab.gameObject, position).GetComponent<T>(); }

    // Back to its pool, inactive; an object that no pool made is destroyed.
    public static void Recycle(this GameObject obj)
    {
        GameObject prefab;
        if (spawned.TryGetValue(obj, out prefab))
        {
            spawned.Remove(obj);
            obj.SetActive(false);
            obj.transform.parent = null;
            Pool(prefab).Add(obj);
        }
        else if (!IsPooled(obj)) Object.Destroy(obj);
    }

    public static void Recycle<T>(this T obj) where T : Object
    {
        GameObject go = obj as GameObject;
        Recycle(go != null ? go : ((Component)(Object)obj).gameObject);
    }

    static bool IsPooled(GameObject obj)
    {
        foreach (List<GameObject> list in pooled.Values) if (list.Contains(obj)) return true;
        return false;
    }

    public static void RecycleAll(this GameObject prefab) { foreach (GameObject obj in GetSpawned(prefab)) Recycle(obj); }
    public static void RecycleAll<T>(this T prefab) where T : Component { RecycleAll(prefab.gameObject); }

    public static int CountSpawned(this GameObject prefab) { return GetSpawned(prefab).Count; }
    public static int CountSpawned<T>(this T prefab) where T : Component { return CountSpawned(prefab.gameObject); }

    public static List<GameObject> GetSpawned(this GameObject prefab)
    {
        List<GameObject> list = new List<GameObject>();
        List<GameObject> gone = new List<GameObject>();
        foreach (KeyValuePair<GameObject, GameObject> kv in spawned)
        {
            if (kv.Key == null) gone.Add(kv.Key);
            else if (ReferenceEquals(kv.Value, prefab)) list.Add(kv.Key);
        }
        foreach (GameObject g in gone) spawned.Remove(g);
        return list;
    }

    public static List<T> GetSpawned<T>(this T prefab) where T : Component
    {
        List<T> list = new List<T>();
        foreach (GameObject obj in GetSpawned(prefab.gameObject)) list.Add(obj.GetComponent<T>());
        return list;
    }
}
