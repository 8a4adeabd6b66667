using System;
using System.Collections;
using UnityEngine;

public static class Util
{
    public static void ExecuteAfterTime(this MonoBehaviour monoBehaviour, float delay, Action action)
    {
        monoBehaviour.StartCoroutine(ExecuteAfterTimeCoroutine(delay, action));
    }

    private static IEnumerator ExecuteAfterTimeCoroutine(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Finds the active GameObject with this name. T is GameObject for the object itself, else one of its components.
    /// </summary>
    public static T FindByName<T>(string name) where T : UnityEngine.Object
    {
        GameObject gameObject = GameObject.Find(name);

        if (typeof(T) == typeof(GameObject))
            return gameObject as T;

        return gameObject.GetComponent<T>();
    }
}

namespace Scripts.Utils
{
}
