/*
 * Unity GameObject helpers that mark objects to survive scene loads, check that mark, and use
 * reflection to list or call public parameterless void methods on attached MonoBehaviours.
 * extractBehaviourMethods and sendMessage both accept only methods declared on a MonoBehaviour
 * subclass, but only extractBehaviourMethods also skips ExcludedMethods.
 */
using System.Reflection;
using System;
using UnityEngine;
using System.Collections.Generic;

public static class StandardUtils {
    /// <summary>
    /// Array.IndexOf matches these case-sensitively, so "FixedUpdate" is not excluded.
    /// </summary>
    public static string[] ExcludedMethods = { "fixedUpdate", "updateInput", "frameUpdate" };

    /// <summary>
    /// Adds DontDestroyOnLoad(gameObject) and DontDestroyOnLoad component to GameObject
    /// </summary>
    public static void dontDestroyOnLoad(GameObject obj) {
        GameObject.DontDestroyOnLoad(obj);
        // The check stops repeated calls from adding a second marker component.
        if (obj.GetComponent<DontDestroyOnLoad>() == null) {
            obj.AddComponent<DontDestroyOnLoad>();
        }
    }

    /// <summary>
    /// Returns true if GameObject can be destroyed by Application.LoadLevel
    /// </summary>
    public static bool willDestroyOnLoad(GameObject obj) {
        // Only the marker component is checked, so an object passed straight to
        // GameObject.DontDestroyOnLoad still reports true.
        return (obj.GetComponent<DontDestroyOnLoad>() == null);
    }

    private static bool isMethodValid(MethodInfo method) {
        // IsSubclassOf is strict, so methods inherited from MonoBehaviour or its bases, such as
        // CancelInvoke, are rejected.
        if (!method.DeclaringType.IsSubclassOf(typeof(MonoBehaviour))
            || method.GetParameters().Length > 0
            || method.ReturnType != typeof(void)) {
            return false;
        }
        return Array.IndexOf(ExcludedMethods, method.Name) < 0;
    }

    /// <summary>
    /// Gets method names from MonoBehaviours on GameObject, filters by isMethodValid() above
    /// </summary>
    public static HashSet<string> extractBehaviourMethods(GameObject obj) {
        // A HashSet merges a name declared by several scripts into one entry.
        HashSet<string> methods = new HashSet<string>();
        if (obj == null) {
            return methods;
        }
        MonoBehaviour[] scripts = obj.GetComponents<MonoBehaviour>();
        foreach (var script in scripts) {
            Type type = (script as MonoBehaviour).GetType();
            if (type == typeof(Transform)) {
                continue;
            }
            // GetMethods without flags returns public methods only, so private callbacks are never
            // listed.
            MethodInfo[] mis = type.GetMethods();
            foreach (var mi in mis) {
                if (isMethodValid(mi)) {
                    methods.Add(mi.Name);
                }
            }
        }
        return methods;
    }

    /// <summary>
    /// Sends message to GameObject array
    /// </summary>
    public static void sendMessage(GameObject[] objects, string message) {
        foreach (var obj in objects) {
            sendMessage(obj, message);
        }
    }

    /// <summary>
    /// Sends message to GameObject, filters by same methods as extractBehaviourMethods
    /// </summary>
    public static void sendMessage(GameObject obj, string message) {
        MonoBehaviour[] scripts = obj.GetComponents<MonoBehaviour>();
        foreach (var script in scripts) {
            Type type = (script as MonoBehaviour).GetType();
            if (type == typeof(Transform)) {
                continue;
            }
            // If the script has overloads of this name, GetMethod throws AmbiguousMatchException.
            MethodInfo method = type.GetMethod(message);
            if (method == null
                || !method.DeclaringType.IsSubclassOf(typeof(MonoBehaviour))
                || method.GetParameters().Length > 0
                || method.ReturnType != typeof(void)) {
                continue;
            }
            // An exception from the invoked method comes back wrapped in TargetInvocationException
            // and stops the remaining scripts.
            method.Invoke(script, null);
        }
    }
}
