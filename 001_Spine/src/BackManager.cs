/*
 * Keeps a stack of back-button handlers in one persistent instance and, when Escape is released,
 * calls only the most recently added one. Handlers register and unregister through static calls,
 * which do nothing until the first instance has run Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BackManager : MonoBehaviour
{
    private static BackManager mInstance = null;
    public static BackManager getInstance()
    {
        return mInstance;
    }

    void Start()
    {
        if (mInstance == null)
        {
            mInstance = this;
            StandardUtils.dontDestroyOnLoad(gameObject);
            mTargets = new List<Action>();
        }
        else
        {
            // Any later copy destroys itself, so one stack serves every scene.
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && mTargets.Count > 0)
        {
            mTargets[0].Invoke();
        }
    }

    public static void AddTarget(Action target)
    {
        BackManager manager = getInstance();
        if (manager != null)
        {
            // Inserting at index 0 makes the newest handler the one Update invokes.
            manager.mTargets.Insert(0, target);
        }
    }

    public static void RemoveTarget(Action target)
    {
        BackManager manager = getInstance();
        if (manager != null)
        {
            // Removes the first equal delegate; a method group from the same object compares
            // equal, so passing the same method again removes it.
            manager.mTargets.Remove(target);
        }
    }

    private List<Action> mTargets;
}
