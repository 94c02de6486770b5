/*
 * Adds a BoxCollider to every object under a root, the root included, that has a MeshRenderer but
 * no Collider. Each of these objects also gets an ObjectInfo that points back to the root, so code
 * that holds one collider can find the whole object. An explicit stack does the walk instead of
 * recursion.
 */
using System.Collections.Generic;
using UnityEngine;

public class Colliderator
{
    public static void Colliderify(GameObject root)
    {
        Stack<GameObject> todo = new Stack<GameObject>();
        todo.Push(root);
        while (todo.Count != 0) {
            GameObject item = todo.Pop();
            if (item.GetComponent<MeshRenderer>() != null && item.GetComponent<Collider>() == null) {
                item.AddComponent<BoxCollider>();
                ObjectInfo meta = item.AddComponent<ObjectInfo>();
                meta.objectRoot = root;
            }
            for (int i = 0; i != item.transform.childCount; i++) {
                todo.Push(item.transform.GetChild(i).gameObject);
            }
        }
    }
}

public class ObjectInfo : MonoBehaviour
{
    public GameObject objectRoot;
}
