/*
 * Pools copies of animation prefabs so short effects can be replayed without a new instantiate
 * each time. Each add call creates a group of inactive clones and returns the group's index;
 * playAnimationAt borrows a free clone from that group through get, places it and starts the named
 * Spine animation on track 0. Borrowed clones return to the pool only in update, which must be
 * called regularly: it resets and deactivates each clone whose track 0 has no current entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SimpleAnimationFactory 
{
    /// <summary>
    /// Held by value in mObjects; objects and inUse stay parallel arrays of the same length.
    /// </summary>
    private struct ObjectInfo
    {
        public GameObject[] objects;
        public bool[] inUse;
    };

    //Have a min number of items allocated per index
    private const int MinObjectAmount = 3;

	private List<ObjectInfo> mObjects;

	private SimpleAnimationFactory()
	{
        mObjects = new List<ObjectInfo>();
	}

	private static SimpleAnimationFactory mInstance = null;
	public static SimpleAnimationFactory getInstance()
	{
		if(mInstance == null)
		{
			mInstance = new SimpleAnimationFactory();
		}

	    return mInstance;
	}

	public static void release()
	{
	    mInstance = null;
	}
	
	public void update()
	{
        foreach (ObjectInfo objInfo in mObjects)
        {
            for (int i = objInfo.objects.Length - 1; i >= 0; --i)
            {
                if (objInfo.inUse[i])
                {
                    SkeletonAnimation sa = objInfo.objects[i].GetComponent<SkeletonAnimation>();
                    if (sa.state.GetCurrent(0) == null)
                    {
                        //Animation has ended
                        //Put Object to sleep
                        sa.Reset();
                        objInfo.objects[i].SetActive(false);
                        // Writing through the foreach copy works because inUse is an array shared
                        // with the stored entry.
                        objInfo.inUse[i] = false;
                    }
                }
            }
        }
	}

    public int add(GameObject prefab)
    {
        ObjectInfo objInfo;
        objInfo.objects = new GameObject[MinObjectAmount];
        objInfo.inUse = new bool[MinObjectAmount];

        for (int i = 0; i < MinObjectAmount; ++i)
        {
            objInfo.objects[i] = (GameObject)Component.Instantiate(prefab);
            objInfo.objects[i].SetActive(false);
            objInfo.inUse[i] = false;
        }

        mObjects.Add(objInfo);

        // Indices are handed out in add order starting at 0.
        return mObjects.Count - 1;
    }

    public GameObject get(int index)
    {
        if (mObjects.Count <= index)
        {
            //Invalid index
            return null;
        }

        ObjectInfo objInfo = mObjects[index];
        GameObject go = null;

        for (int i = objInfo.objects.Length - 1; i >= 0; --i)
        {
            if (!objInfo.inUse[i])
            {
                go = objInfo.objects[i];
                objInfo.inUse[i] = true;
                break;
            }
        }

        // When every clone is busy the group grows by one, e.g. a fourth request on a group of
        // three gives arrays of length four with the new clone marked in use.
        if (go == null) 
        {
            //Not enough pre-allocated objects
            //Create new one
            go = (GameObject)Component.Instantiate(objInfo.objects[0]);

            int prevSize = objInfo.objects.Length;
            Array.Resize(ref objInfo.objects, prevSize + 1);

            objInfo.objects[prevSize] = go;
            Array.Resize(ref objInfo.inUse, objInfo.objects.Length);

            objInfo.inUse[prevSize] = true;

            // Array.Resize puts new arrays in the local copy, so it must be written back or the
            // list keeps the old, shorter arrays.
            mObjects[index] = objInfo;
        }

        return go;
    }

    public void playAnimationAt(int index, string animationName, Vector3 position, float angle, float scale = 1.0f)
    {
        GameObject go = get(index);
        if (go == null)
        {
            return;
        }

        go.SetActive(true);
        go.transform.position = position;
        // Only rotation about z and the x/y scale are set; z scale stays 1.
        go.transform.eulerAngles = new Vector3(0, 0, angle);
        go.transform.localScale = new Vector3(scale, scale, 1.0f);

        SkeletonAnimation sa = go.GetComponent<SkeletonAnimation>();
        Spine.Animation walkAnimation = sa.state.Data.skeletonData.FindAnimation(animationName);
        SpineUtils.setAnimation(sa, 0, walkAnimation, false);
    }
}
