/*
 * A spawn marker that holds its id, the entry animations and the entry side, and draws an icon in
 * the editor; it never updates and never asks to be destroyed.
 */
using UnityEngine;

public class PlayerSpawn : UpdatableObject 
{
	public string _spawnId;		// unique spawn id
	public PlayerController.AnimationType _playerEnterAnim;
	public PlayerController.AnimationType _playerEnterKeyAnim;
	public float _enterSide = 1;	// 1 right, -1 left

	private void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "editor_ui_spawn.png", true);
	}

	public override void fixedUpdate()
	{

	}

	public override bool shouldDestroy()
	{
		return false;
	}
}
