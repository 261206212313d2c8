/*
 * Kills any damage receiver touching its trigger collider, or destroys an orb key when there is no
 * damage receiver; objects on layers in _ignoreLayers are skipped.
 */
using UnityEngine;

public class Spikes : UpdatableObject
{
	public LayerMask _ignoreLayers;

	public override void fixedUpdate()
	{
	}

	public override bool shouldDestroy()
	{
		return false;
	}

    void OnTriggerEnter2D(Collider2D collider) 
    {
		onColliderHit(collider);
	}

	void OnTriggerStay2D(Collider2D collider) 
	{
		onColliderHit(collider);
	}

	void onColliderHit(Collider2D collider)
	{
		// Tests the collider's layer bit in the mask, e.g. layer 8 is 1 << 8 = 256.
		if((_ignoreLayers.value & (1 << collider.gameObject.layer)) != 0)
		{
			return;
		}

		DamageReceiver dr = collider.GetComponent<DamageReceiver>();
		if(dr != null)
		{
			dr.kill(DamageReceiver.KillReason.Spikes);
		}
        else
        {
            OrbKey key = collider.GetComponent<OrbKey>();
            if (key != null)
            {
                key.destroyKey();
            }
        }
	}
}
