/*
 * Keeps a saved completion flag per object and level, and shows _onNode or _offNode to match it
 * when the object wakes.
 */
using UnityEngine;

public class PermanentNode : MonoBehaviour {
	
	public string _objectId;
	
	public GameObject _onNode;
	public GameObject _offNode;
	
	protected string getSaveKey()
	{
		// Including the level name keeps equal object ids in different levels apart.
		return "permanentnode_disabled_" + _objectId + "_" + LevelManager.getInstance().getCurrentLevelName();
	}
	
	void Awake()
	{
		SaveManager saveManager = SaveManager.getInstance();
		bool isCompleted = saveManager.getInt(getSaveKey(), 0) != 0;
		_onNode.SetActive(!isCompleted);
		_offNode.SetActive(isCompleted);
	}
	
	/// <summary>
	/// Only saves the flag; the visible nodes are swapped the next time Awake runs.
	/// </summary>
	public void setCompleted()
	{
		SaveManager saveManager = SaveManager.getInstance();
		
		saveManager.setInt(getSaveKey(), 1);
		saveManager.save();
	}
}
