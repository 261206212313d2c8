/*
 * Forwards collisions on the spear's body object to the owning EnemySpear.
 */
using UnityEngine;

public class EnemySpearBody : MonoBehaviour
{
	public EnemySpear _parent;

	void OnCollisionEnter2D(Collision2D collision)
	{
		_parent.onBodyCollisionEnter(collision);
	}
}
