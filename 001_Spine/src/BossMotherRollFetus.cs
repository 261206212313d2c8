/*
 * A fetus enemy whose centre is its main collider's offset.
 */
using UnityEngine;

public class BossMotherRollFetus : EnemySprite
{
	public override Vector3 getCenter() {return transform.TransformPoint(mMainCollider.offset);}
}
