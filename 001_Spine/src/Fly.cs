/*
 * Abstract base for sprite flyers that follow a queue of waypoints. Each waypoint is dropped once
 * the flyer is within MinDistForNode, and onPathReached runs when the queue empties. With no
 * waypoints, the subclass's updateStopped runs instead. A flyer dies when its center sits on a
 * ground tile, and its sprite turns to face its velocity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public abstract class Fly: EnemySprite{
	public float MinDistForNode;
	public float MoveForce;
	public float MinMoveMaxVelocity;
	public float MaxMoveMaxVelocity;
	public float DirectionInverseForceMultiplier = 0.25f;

	protected List<Vector3> mPath = new List<Vector3>();
	protected PlayerController mTargetPlayer;
	protected float mVelocity;
	protected float mMoveForce;

	protected override void Start(){
		base.Start();
		mMoveForce = MoveForce;
		// The speed limit is rolled once per flyer, between MinMoveMaxVelocity and
		// MaxMoveMaxVelocity.
		mVelocity = UnityEngine.Random.Range(MinMoveMaxVelocity, MaxMoveMaxVelocity);
	}

	public virtual void addPointToPath(Vector3 point){
		mPath.Add(point);
	}

	public virtual void setTargetPlayer(PlayerController player){
		mTargetPlayer = player;
	}

	protected abstract void onPathReached();

	protected abstract void updateStopped();

	protected abstract void updateMovement(Vector3 target);

	protected virtual bool checkIsOutsideMap(){
		TileMapManager tileMapManager = TileMapManager.getInstance();
		int x, y;
		tk2dTileMap tileMap = tileMapManager.getTileMapAt(getCenter(), out x, out y);
		// A ground-layer tile value of 0 or more counts as a hit, and a position with no tile map
		// returns false.
		return tileMap != null && tileMap.GetTile(x, y, tileMapManager.getGroundLayerForTileMap(tileMap)) >= 0;
	}

	protected override void updateLiving(){
		if( checkIsOutsideMap() ){
			die();
			return;
		}

		if( mPath.Count <= 0 ){
			updateStopped();
		}
		else{
			updateMovement(mPath[0]);

			// The count is checked again because updateMovement is subclass code that can empty
			// the path.
			if( mPath.Count > 0 ){
				Vector2 diff = getCenter() - mPath[0];
				float dist = diff.sqrMagnitude;
				if( dist <= MinDistForNode * MinDistForNode ){
					mPath.RemoveAt(0);
					if( mPath.Count <= 0 ){
						onPathReached();
					}
				}
			}
		}

		Vector2 velocity = mRigidbody.velocity;
		// Rotation updates only while the flyer moves, so a stopped flyer keeps its last heading.
		if( !Utils.approximately(velocity.x, 0.0f, 0.00001f) || !Utils.approximately(velocity.y, 0.0f, 0.00001f) ){
			float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
			_renderObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
		}

		base.updateLiving();
	}

	public override Vector3 getCenter(){
		return transform.position;
	}

	public override bool isAirborne(){
		return true;
	}
}
