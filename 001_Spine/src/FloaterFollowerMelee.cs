/*
 * Runs a floater with an empty attacking step, so its behaviour is the shared chase movement.
 */
using UnityEngine;
using Rewired;

public class FloaterFollowerMelee: FloaterFollower{
	protected override void updateAttacking(){

	}
}
