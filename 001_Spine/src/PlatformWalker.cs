/*
 * Plays animation 2 on death and runs the base dying and dead updates only when DieByExplosions is
 * set.
 */
using UnityEngine;

public class PlatformWalker : PlatformEnemy
{	
	protected override void playDeadAnimation()
	{
		base.playDeadAnimation();
		setAnimation(2);
	}
	
	protected override void updateDying()
	{
		if(DieByExplosions)
		{
			base.updateDying();
		}
	}
	
	protected override void updateDead()
	{
		if(DieByExplosions)
		{
			base.updateDead();
		}
	}
}
