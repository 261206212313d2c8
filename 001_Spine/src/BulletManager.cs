using UnityEngine;
using System.Collections.Generic;

public class BulletManager {

	////////////////////
	// PUBLIC
	////////////////////
	public static BulletManager getInstance()
	{
		if(mInstance == null)
		{
			mInstance = new BulletManager();
		}
		return mInstance;
	}
	
	// Release Bullet Manager from memory
	public static void release()
	{
		mInstance = null;
	}


	public void addBullet( Bullet bullet)
	{
		mBullets.Add(bullet);
	}
	
	// Remove Bullet From List
	public void removeBullet( Bullet bullet)
	{
		mBullets.Remove(bullet);
	}
	
	// Update Bullets
	public void frameUpdate()
	{
		// Iterates backwards so RemoveAt does not skip the following bullet.
		for(int i = mBullets.Count - 1; i >= 0; i--)
		{
			mBullets[i].update();
			if(mBullets[i].isDestroyed())
			{
				// Destroyed bullets lose their GameObject and leave the list in the same step.
				GameObject.Destroy(mBullets[i].gameObject);
				mBullets.RemoveAt(i);
			}
		}
	}

	public void fixedUpdate()
	{
		for (int i = mBullets.Count - 1; i >= 0; i--)
		{
			mBullets[i].fixedUpdate();
			if (mBullets[i].isDestroyed())
			{
				GameObject.Destroy(mBullets[i].gameObject);
				mBullets.RemoveAt(i);
			}
		}
	}
	
	// Get A List of Bullets
	public List<Bullet> getBulletList()
	{
		return mBullets;
	}

	////////////////////
	// PRIVATE
	////////////////////
	// Constructor
	private BulletManager()
	{
		mBullets = new List<Bullet>();
	}	
	
	// The singleton instance
	private static BulletManager mInstance = null;	
	
	// A list of Bullets
	private List<Bullet> mBullets = null;
}
