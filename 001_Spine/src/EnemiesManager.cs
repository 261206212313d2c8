/*
 * Lazily created singleton that loads per-enemy life, coin value and melee damage from the
 * configured spreadsheet, keyed by lowercased name. It also keeps lists of live enemies grouped by
 * exact runtime type, which the repulsion code uses to find nearby enemies of the same kind.
 * Calling release drops the instance, so the next getInstance reads the config again.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemiesManager
{
	public struct EnemyInfo
	{
		public int life;
		
		public int coinValue;
		
		public int meleeDamage;
	}
	
	private Dictionary<string, EnemyInfo> mEnemies;
	private Dictionary<System.Type, List<Enemy>> mEnemiesList;
	
	private EnemiesManager ()
	{
		mEnemies = new Dictionary<string, EnemyInfo>();
		mEnemiesList = new Dictionary<System.Type, List<Enemy>>();
		
		// Creating spreadsheet access object
		SpreadsheetEnemies props = ConfigManager.getInstance().EnemiesSpreadSheet;
		
		// Fill dictionary
		foreach (SpreadsheetEnemiesData data in props.dataArray) 
		{
			addEnemy(data.Name, data.Life, data.Coinvalue, data.Meleedamage);
		}
	}
	
	private static EnemiesManager mInstance = null;
	
	private void addEnemy(string name, int life, int coinValue, int meleeDamage)
	{
		EnemyInfo info = new EnemyInfo();
		
		info.life = life;
		info.coinValue = coinValue;
		info.meleeDamage = meleeDamage;
		
		// Names are lowercased, so lookups ignore case. A name that appears twice, even with
		// different case, makes Dictionary.Add throw.
		mEnemies.Add(name.ToLower(), info);
	}
	
	public static EnemiesManager getInstance()
	{
		if(mInstance == null)
		{
			mInstance = new EnemiesManager();
		}
		
		return mInstance;
	}
	
	public static void release()
	{
		mInstance = null;
	}
	
	public bool hasInfoFor(string name)
	{
		// The name must be non-null, because ToLower is called on it directly.
		return mEnemies.ContainsKey(name.ToLower());
	}
	
	public EnemyInfo getInfoFor(string name)
	{
		EnemyInfo info;
		
		// A null or unknown name yields all-zero info rather than an error.
		if(name == null || !mEnemies.TryGetValue(name.ToLower(), out info))
		{
			info.life = 0;
			info.coinValue = 0;
			info.meleeDamage = 0;
		}
		
		return info;
	}
	
	public void addToEnemiesList(Enemy enemy)
	{
		// Lists are keyed by the exact subclass, so different enemy subclasses never share a list.
		System.Type type = enemy.GetType();
		
		List<Enemy> enemiesList;
		if(!mEnemiesList.TryGetValue(type, out enemiesList))
		{
			enemiesList = new List<Enemy>();
		}
		
		enemiesList.Add(enemy);
		mEnemiesList[type] = enemiesList;
	}
	
	public void removeFromEnemiesList(Enemy enemy)
	{
		System.Type type = enemy.GetType();
		
		List<Enemy> enemiesList;
		if(mEnemiesList.TryGetValue(type, out enemiesList))
		{
			enemiesList.Remove(enemy);
			mEnemiesList[type] = enemiesList;
		}
	}
	
	public List<Enemy> getEnemiesList(Enemy enemy)
	{
		List<Enemy> enemiesList;
		if(mEnemiesList.TryGetValue(enemy.GetType(), out enemiesList))
		{
			return enemiesList;
		}
		
		return null;
	}
}
