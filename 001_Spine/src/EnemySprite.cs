/*
 * Enemy drawn by a tk2d sprite; each fixed update tints the sprite with the modifier receiver
 * colour, when a sprite exists.
 */
using UnityEngine;

public class EnemySprite : Enemy
{
	protected tk2dSprite mSprite;

	protected override void Start()
	{
		base.Start();
		mSprite = _renderObject.GetComponent<tk2dSprite>();
	}

	public override void fixedUpdate()
	{
		base.fixedUpdate();

		if (mSprite != null)
		{
			mSprite.color = mModifiersAttributes.receiverColor;
		}
	}
}
