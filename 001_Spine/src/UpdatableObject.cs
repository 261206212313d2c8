/*
 * Base for behaviours driven by UpdateManager: Start registers the object and OnDestroy
 * unregisters it and then calls onDestroyNotification, so subclasses overriding these must call
 * the base.
 */
using UnityEngine;
using System;

public abstract class UpdatableObject : MonoBehaviour 
{
	protected bool mInitialized;
	protected int mPriority;

    public int priority
    {
        get { return mPriority; }
    }

    public Action<UpdatableObject> onDestroyNotification;

    protected virtual void Awake()
	{}

	protected virtual void Start()
	{
		UpdateManager.getInstance().add(this);
		mInitialized = true;
	}

    protected virtual void OnDestroy()
	{
		UpdateManager.getInstance().remove(this);

        if (onDestroyNotification != null)
        {
            onDestroyNotification(this);
        };
	}

	/// <summary>
	/// fixedUpdate and shouldDestroy must be supplied; updateInput and frameUpdate default to doing
	/// nothing.
	/// </summary>
	public virtual void updateInput()
	{}

	public abstract void fixedUpdate();

	public virtual void frameUpdate()
	{}

	public abstract bool shouldDestroy();
}
