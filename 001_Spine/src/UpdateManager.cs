/*
 * A lazily created singleton that keeps UpdatableObjects sorted by priority and runs their input,
 * frame and fixed updates. While a pass walks the sorted list, adds and removes go into pending
 * sets. After the loop they are applied, removals first, so the list never changes during
 * enumeration. In frame and fixed passes, objects reporting shouldDestroy have their tweens
 * stopped, are destroyed and are removed. Layer changes are queued per layer and applied in
 * lateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpdateManager
{
    private const int LayerCount = 32;
    /// <summary>
    /// Holds one pending list per Unity layer, 0 to 31. changeLayer clears the object from every
    /// list first, so it sits in at most one.
    /// </summary>
    private List<UpdatableObject>[] mObjectsToChangeLayer;
    /// <summary>
    /// Key and value are the same object; the SortedList acts as an ordered set through the
    /// comparer below.
    /// </summary>
    private SortedList<UpdatableObject, UpdatableObject> mObjects;
    private HashSet<UpdatableObject> mObjectsToAdd;
    private HashSet<UpdatableObject> mObjectsToRemove;
    private bool mBlockAdd;
    private bool mBlockRemove;

    private UpdateManager()
    {
		mObjectsToChangeLayer = new List<UpdatableObject>[LayerCount];
		for (int i = 0; i < LayerCount; i++)
		{
			mObjectsToChangeLayer[i] = new List<UpdatableObject>();
		}
		
        mObjects = new SortedList<UpdatableObject, UpdatableObject>(new UpdatableObjectComparer());
        mObjectsToAdd = new HashSet<UpdatableObject>();
        mObjectsToRemove = new HashSet<UpdatableObject>();
    }
    private static UpdateManager mInstance = null;
    public static UpdateManager getInstance()
    {
        if (mInstance == null)
        {
            mInstance = new UpdateManager();
        }
        return mInstance;
    }
    public static void release()
    {
        // The next getInstance call builds a fresh, empty manager.
        mInstance = null;
    }
    private void addObject(UpdatableObject obj)
    {
        // Duplicate adds are ignored.
        if (!mObjects.ContainsKey(obj))
        {
            mObjects.Add(obj, obj);
        }
    }
    public void add(UpdatableObject obj)
    {
        if (mBlockAdd)
        {
            mObjectsToAdd.Add(obj);
        }
        else
        {
            addObject(obj);
        }
    }
    public void add(GameObject obj)
    {
        UpdatableObject updatableObj = obj.GetComponent<UpdatableObject>();
        if (updatableObj == null)
        {
            Debug.LogError("no UpdatableObject attached!");
        }
        add(updatableObj);
    }
    public void remove(UpdatableObject obj)
    {
		// A pending layer change is dropped even when the removal itself is deferred.
		removeObjectFromLayerChange(obj);
		
        if (mBlockRemove)
        {
            mObjectsToRemove.Add(obj);
        }
        else
        {
            mObjects.Remove(obj);
        }
    }

    public void updateInput()
    {
        mBlockAdd = true;
        mBlockRemove = true;
        foreach (KeyValuePair<UpdatableObject, UpdatableObject> pair in mObjects)
        {
            // Objects removed earlier in the same pass are still in the list but are skipped.
            if (mObjectsToRemove.Contains(pair.Key))
            {
                continue;
            }
            // Inactive objects get no update but stay registered.
            if (pair.Key.gameObject.activeInHierarchy)
            {
                pair.Key.updateInput();
            }
        }
        mBlockAdd = false;
        mBlockRemove = false;
        // Removals run before adds, so an object removed and added again in one pass ends up
        // registered.
        removeObjects();
        addObjects();
    }
    public void frameUpdate()
    {
        mBlockAdd = true;
        mBlockRemove = true;
        foreach (KeyValuePair<UpdatableObject, UpdatableObject> pair in mObjects)
        {
            if (mObjectsToRemove.Contains(pair.Key))
            {
                continue;
            }
            if (pair.Key.gameObject.activeInHierarchy)
            {
                pair.Key.frameUpdate();
            }
            // The destroy check runs even for inactive objects.
            if (pair.Key.shouldDestroy())
            {
                iTween.Stop(pair.Key.gameObject);
                GameObject.Destroy(pair.Key.gameObject);
                // mBlockRemove is set during the pass, so this removal only goes into the pending
                // set.
                remove(pair.Key);
            }
        }
        mBlockAdd = false;
        mBlockRemove = false;
        removeObjects();
        addObjects();
    }
    public void fixedUpdate()
    {
        mBlockAdd = true;
        mBlockRemove = true;
        foreach (KeyValuePair<UpdatableObject, UpdatableObject> pair in mObjects)
        {
            if (mObjectsToRemove.Contains(pair.Key))
            {
                continue;
            }
            if (pair.Key.gameObject.activeInHierarchy)
            {
                pair.Key.fixedUpdate();
            }
            if (pair.Key.shouldDestroy())
            {
                iTween.Stop(pair.Key.gameObject);
                GameObject.Destroy(pair.Key.gameObject);
                remove(pair.Key);
            }
        }
        mBlockAdd = false;
        mBlockRemove = false;
        removeObjects();
        addObjects();
    }
    private void addObjects()
    {
        foreach (UpdatableObject obj in mObjectsToAdd)
        {
            addObject(obj);
        }
        mObjectsToAdd.Clear();
    }
    private void removeObjects()
    {
        foreach (UpdatableObject obj in mObjectsToRemove)
        {
            mObjects.Remove(obj);
        }
        mObjectsToRemove.Clear();
    }

    public List<T> getAllObjects<T>() where T : UpdatableObject
    {
        List<T> objects = new List<T>();
        foreach (KeyValuePair<UpdatableObject, UpdatableObject> pair in mObjects)
        {
            if (pair.Key is T)
            {
                objects.Add((T)pair.Key);
            }
        }
        // Pending adds are included, so objects registered during a pass can be found.
        foreach (UpdatableObject obj in mObjectsToAdd)
        {
            if (obj is T)
            {
                objects.Add((T)obj);
            }
        }
        return objects;		
	}
	
	private void removeObjectFromLayerChange(UpdatableObject obj)
	{
		for (int i = 0; i < LayerCount; i++)
		{
			mObjectsToChangeLayer[i].Remove(obj);
		}
	}
	
	public void changeLayer(UpdatableObject obj, int layer)
	{
		removeObjectFromLayerChange(obj);
		mObjectsToChangeLayer[layer].Add(obj);		
	}
	
	public void lateUpdate()
	{
		for (int i = 0; i < LayerCount; i++)
		{
			foreach (UpdatableObject obj in mObjectsToChangeLayer[i])
			{
				// Each object gets the last layer asked for, because changeLayer moved it out of
				// any earlier list.
				obj.gameObject.layer = i;
			}
			mObjectsToChangeLayer[i].Clear();
		}
	}

    private class UpdatableObjectComparer : Comparer<UpdatableObject>
    {
        public override int Compare(UpdatableObject obj1, UpdatableObject obj2)
        {
            if (obj1.priority == obj2.priority)
            {
                // Ties fall back to hash codes, so two objects of equal priority are not treated
                // as the same key.
                return obj1.GetHashCode() - obj2.GetHashCode();
            }
            // Lower priority comes first; for example, an object at -1 updates before one at 0.
            return obj1.priority - obj2.priority;
        }
    }
}
