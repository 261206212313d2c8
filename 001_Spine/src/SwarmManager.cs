/*
 * Singleton list of swarms; frameUpdate calls fixedUpdate on each registered swarm in the order
 * they were added, and release drops the instance so the next getInstance starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwarmManager 
{
	private List<SwarmController> mSwarms;

	private SwarmManager()
	{
        mSwarms = new List<SwarmController>();
	}

	private static SwarmManager mInstance = null;
	public static SwarmManager getInstance()
	{
		if(mInstance == null)
		{
			mInstance = new SwarmManager();
		}

	    return mInstance;
	}

	public static void release()
	{
	    mInstance = null;
	}

	public void addSwarm(SwarmController swarm)
	{
		mSwarms.Add(swarm);
	}

	public void removeSwarm(SwarmController swarm)
	{
		mSwarms.Remove(swarm);
	}

	public void frameUpdate()
	{
		// Adding or removing a swarm from inside a swarm's fixedUpdate during this loop makes the
		// List enumerator throw.
		foreach(SwarmController swarm in mSwarms)
		{
			swarm.fixedUpdate();
		}
	}
}
