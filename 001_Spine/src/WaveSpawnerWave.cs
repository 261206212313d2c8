/*
 * Base class for one wave of a WaveSpawner: it holds the shared spawn rectangles and an optional
 * hook that moves spawn positions before instantiation. Its default init, update and hasFinished
 * do nothing or report unfinished, so subclasses supply the behaviour. It also turns template
 * enemy ids into level-specific ones.
 */
using UnityEngine;

public class WaveSpawnerWave : MonoBehaviour
{
	[HideInInspector]
	public Rect[] _spawnAreas;

	public delegate Vector3 TransformEnemyPosition(Vector3 pos);
	public TransformEnemyPosition transformEnemyPositionDelegate;

	public bool _useLevelPrefixOnEnemyIds = true;
	public string _prefixForEnemyIds = string.Empty;

	public virtual void init()
	{
	}

	public virtual void update()
	{
	}

	protected virtual GameObject instantiateEnemy(GameObject enemyPrefab, Vector3 position, Quaternion rotation)
	{
		if (transformEnemyPositionDelegate != null)
		{
			position = transformEnemyPositionDelegate(position);
		}
		return (GameObject)Instantiate(enemyPrefab, position, rotation);
	}

	public virtual bool hasFinished()
	{
		return false;
	}

	/// Enemy ids

	protected virtual void updateEnemyId(Enemy enemy)
	{
		// Only ids starting with "_" get a prefix, e.g. "_bat" in a level named "swamp_2" becomes
		// "swamp_bat".
		if (!enemy.EnemyId.StartsWith("_"))
		{
			/// custom id
			return;
		}
		string prefix = _useLevelPrefixOnEnemyIds ? getCurrentLevelPrefix() : _prefixForEnemyIds;
		enemy.EnemyId = prefix + enemy.EnemyId;
		enemy.updateEnemyInfo();
	}

	string getCurrentLevelPrefix()
	{
		string levelName = LevelManager.getInstance().getCurrentLevelName();
		// The prefix is the level name up to its first underscore, kept only if it is one of the
		// names listed below; anything else, or a name with no underscore, maps to "forest".
		int barIndex = levelName.IndexOf('_');
		if (barIndex < 0)
		{
			return "forest";
		}
		
		string result = levelName.Substring(0, barIndex);
		switch (result)
		{
		case "swamp":
		case "temple":
		case "windy":
		case "caves":
			return result;
		}
		return "forest";
	}
}
