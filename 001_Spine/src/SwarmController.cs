/*
 * Spawns a chain of swarms and keeps the head of the chain on the swarm nearest a player. Awake
 * builds the list, and each swarm follows the one before it as master. fixedUpdate drops finished
 * swarms, then may regroup: when a swarm was dropped, when the head asks for reordering, or when a
 * timed check finds another swarm nearer a player. To regroup it sorts the list by distance to a
 * focal point, rebuilds the master chain and notifies every swarm. Once the list is empty the
 * controller reports it can be destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwarmController : UpdatableObject {
	public GameObject _swarmPrefab;
	public int SwarmCount;
	public float _regroupCheckMinTime;
	public float _regroupCheckMaxTime;

	private List<Swarm> mSwarms;
	private float mRegroupCheckTimeLeft;

	/// <summary>
	/// Orders swarms by squared distance to a fixed point, adding RetreatCost squared for
	/// retreating ones. With the default 100, a retreating swarm 10 units away scores 100 + 10000 =
	/// 10100 and sorts after a non-retreating swarm 90 units away, which scores 8100.
	/// </summary>
	private class SwarmComparer : IComparer<Swarm> {
		private Vector3 mCenter;
		public float RetreatCost = 100;

		public SwarmComparer( Vector3 pos ) {
			mCenter = pos;
		}

		public int Compare( Swarm s1, Swarm s2 ) {
			float temp1 = (s1.getCenter() - mCenter).sqrMagnitude;
			if ( s1.isRetreating() ) {
				temp1 += RetreatCost*RetreatCost;
			}
			float temp2 = (s2.getCenter() - mCenter).sqrMagnitude;
			if ( s2.isRetreating() ) {
				temp2 += RetreatCost*RetreatCost;
			}
			float dist = temp1 - temp2;

			if ( dist < 0 ) {
				return -1;
			}

			if ( dist > 0 ) {
				return 1;
			}
			return 0;
		}
	}

	private void OnDrawGizmos() {
		Gizmos.DrawIcon( transform.position, "editor_ui_swarm.png", true );
	}

	protected override void Awake() {
		base.Awake();

		mSwarms = new List<Swarm>();
		for ( int i=0; i<SwarmCount; ++i ) {
			GameObject temp = (GameObject)Instantiate( _swarmPrefab );
			temp.transform.parent = transform;
			temp.transform.localPosition = Vector3.zero;
			temp.SetActive( true );

			Swarm swarm = temp.GetComponent<Swarm>();
			// The first swarm has no master; each later one follows the swarm created just before
			// it.
			if ( i > 0 ) {
				swarm.setMaster( mSwarms[i-1] );
			}
			mSwarms.Add( swarm );
		}

		mRegroupCheckTimeLeft = Random.Range( _regroupCheckMinTime, _regroupCheckMaxTime );
	}

	public override void fixedUpdate() {
		bool checkForRegroup = false;
		int i;
		// Walks backwards so RemoveAt does not shift swarms that are still to be checked.
		for ( i=mSwarms.Count-1; i >= 0; --i ) {
			if ( mSwarms[i].hasFinished() ) {
				mSwarms[i].canBeDestroyed = true;
				mSwarms.RemoveAt( i );
				checkForRegroup = true;
			}
		}

		if ( mSwarms.Count <= 0 ) {
			return;
		}

		mRegroupCheckTimeLeft -= Time.deltaTime;
		// Runs only when no regroup is already due, and regroups only if a player is found and the
		// nearest swarm is not already at index 0. The timer restarts either way.
		if ( mRegroupCheckTimeLeft <= 0 && !checkForRegroup && !mSwarms[0].needsReordering() ) {
			PlayerController closestPlayer = getClosestPlayer( out i );
			if ( closestPlayer != null && i != 0 ) {
				checkForRegroup = true;
			}

			mRegroupCheckTimeLeft = Random.Range( _regroupCheckMinTime, _regroupCheckMaxTime );
		}

		if ( checkForRegroup || mSwarms[0].needsReordering() ) {
			mRegroupCheckTimeLeft = Random.Range( _regroupCheckMinTime, _regroupCheckMaxTime );

			Vector3 origin = Vector3.zero;
			PlayerController closestPlayer = getClosestPlayer( out i );
			if ( closestPlayer != null ) {
				origin = closestPlayer.getCenterPos();
			}
			else {
				// With no player detected, the sort centres on the head swarm's origin instead.
				origin = mSwarms[0].getOrigin();
			}

			// Since we are sorting, we will create a masterswarm path that radiates nicely from
			// a player instead of a swarm controlled path that goes in a random direction
			mSwarms.Sort( new SwarmComparer(origin) );

			for ( i=1; i<mSwarms.Count; ++i ) {
				mSwarms[i].setMaster( mSwarms[i-1] );
			}
			// Cleared after the loop so the new head follows no one, wherever it sat before
			// sorting.
			mSwarms[0].setMaster( null );

			foreach ( Swarm swarm in mSwarms ) {
				swarm.onMasterUpdate( closestPlayer );
			}
		}
	}

	/// <summary>
	/// Keeps the smallest squared distance between any swarm and the player its detector returns;
	/// index is that swarm's list position. When nothing is found it returns null with index 0.
	/// </summary>
	private PlayerController getClosestPlayer( out int index ) {
		PlayerController closest = null;
		float bestDist = float.MaxValue;

		index = 0;
		for ( int i=mSwarms.Count-1; i >= 0; --i ) {
			Swarm swarm = mSwarms[i];
			Vector3 center = swarm.getCenter();
			PlayerController player = swarm._playerDetect.getClosestPlayer( center );

			if ( player == null ) {
				continue;
			}

			float dist = (player.getCenterPos() - center).sqrMagnitude;
			if ( dist < bestDist ) {
				closest = player;
				bestDist = dist;
				index = i;
			}
		}

		return closest;
	}

	public override bool shouldDestroy() {
		return mSwarms.Count <= 0;
	}
}
