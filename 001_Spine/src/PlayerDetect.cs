/*
 * Finds the players that overlap this object's 2D collider and runs line-of-sight tests toward
 * them with physics casts. getPlayerList is the base of every query: it takes PlayerManager's list
 * and keeps the living players that are not getting an ability and intersect the collider. The
 * closest-player helpers rank those candidates by squared distance. The visibility helpers cast a
 * box, circle, line or sampled ballistic arc against a layer mask, and some of them let one-way
 * platforms pass. Setting _blockView makes every query report no player, and Start switches the
 * object off once the collider is cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDetect : MonoBehaviour 
{
	public bool _blockView;

	private Collider2D mCollider;

	/// <summary>
	/// Caches the collider lazily from whichever of Awake, Start or a getter runs first, so queries
	/// still work on an object whose Awake has not run yet.
	/// </summary>
	private void init()
	{
		if(mCollider == null)
		{
			mCollider = GetComponent<Collider2D>();
		}
	}

	// Use this for initialization
	void Awake () 
	{
		init();
	}

	// Use this for initialization
	void Start () 
	{
		init();
		// The object deactivates itself right after start; the cached collider is still reachable
		// through getCollider and getPlayerList.
		gameObject.SetActive(false);
	}

	public Collider2D getCollider()
	{
		init();
		return mCollider;
	}

	public List<PlayerController> getPlayerList()
	{
		init();

		// Returns a fresh list, so callers may remove entries without touching PlayerManager's own
		// list.
		List<PlayerController> list = new List<PlayerController>();
		if(_blockView)
			return list;

		List<PlayerController> players = PlayerManager.getInstance().getPlayerList();
		foreach(PlayerController player in players)
		{
			if(!player.isDead() && !player.isGettingAbility() && Utils.intersects(mCollider, player._mainCollider))
				list.Add(player);
		}

		return list;
	}

	public PlayerController getClosestPlayer(Vector3 pos)
	{
		if(_blockView)
			return null;

		List<PlayerController> players = getPlayerList();
		if(players.Count <= 0)
			return null;

		PlayerController result = null;
		float minDist = float.MaxValue;

		foreach (PlayerController player in players)
		{
			if(player.isDead())
				continue;

			// Compares squared 2D distances, which keeps the same ordering as real distances
			// without a square root; z is dropped by the Vector2 cast.
			float sqrDist = ((Vector2)(player.getCenterPos() - pos)).sqrMagnitude;

			if(sqrDist < minDist)
			{
				minDist = sqrDist;
				result = player;
			}
		}
		
		return result;
	}

	/// <summary>
	/// Sweeps the box from its world-space center toward the player for the full distance. The
	/// player counts as hidden only when the first hit on checkLayer has no PlayerController, so no
	/// hit at all means visible.
	/// </summary>
	public bool isPlayerVisible(BoxCollider2D collider, PlayerController player, int checkLayer)
	{
		if(_blockView)
			return false;

		Vector2 playerPos = player.getCenterPos();
		Vector2 pos = collider.transform.position;

		Vector2 dir = playerPos - pos;
		float dist = dir.magnitude;
		dir /= dist;

		// TransformVector applies the transform's scale to the size, and the sweep angle stays
		// fixed at 0.
		RaycastHit2D hit = Physics2D.BoxCast(collider.transform.TransformPoint(collider.offset), collider.transform.TransformVector(collider.size), 0, dir, dist, checkLayer);
		if(hit && hit.collider.GetComponent<PlayerController>() == null)	// first hit is not directly the player
			return false;

		return true;
	}

	public bool isPlayerVisible(CircleCollider2D collider, PlayerController player, int checkLayer)
	{
		if(_blockView)
			return false;

		Vector2 playerPos = player.getCenterPos();
		Vector2 pos = collider.transform.position;
		
		Vector2 dir = playerPos - pos;
		float dist = dir.magnitude;
		dir /= dist;

		// Scales the radius by transforming (radius, 0) and taking its length. For example, radius
		// 0.5 under an x scale of 2 gives a cast radius of 1.
		Vector3 size = collider.transform.TransformVector(new Vector2(collider.radius, 0));

		RaycastHit2D hit = Physics2D.CircleCast(collider.transform.TransformPoint(collider.offset), size.magnitude, dir, dist, checkLayer);
		if(hit && hit.collider.GetComponent<PlayerController>() == null)	// first hit is not directly the player
			return false;

		return true;
	}

	/// <summary>
	/// Any kind of collider: boxes and circles sweep their shape, others cast a line from their
	/// position.
	/// </summary>
	public bool isPlayerVisible(Collider2D collider, PlayerController player, int checkLayer)
	{
		if(collider is BoxCollider2D)
			return isPlayerVisible((BoxCollider2D)collider, player, checkLayer);
		if(collider is CircleCollider2D)
			return isPlayerVisible((CircleCollider2D)collider, player, checkLayer);
		if(_blockView)
			return false;

		// Other collider shapes cast a thin line from the transform position, with the same rule:
		// only a first hit without a PlayerController hides the player.
		RaycastHit2D hit = Physics2D.Linecast(collider.transform.position, player.getCenterPos(), checkLayer);
		return !(hit && hit.collider.GetComponent<PlayerController>() == null);
	}

	public PlayerController getClosestVisiblePlayer(Vector3 pos, int checkLayer)
	{
		if(_blockView)
			return null;

		List<PlayerController> players = getPlayerList();

		PlayerController result = null;
		float minDist = float.MaxValue;

		foreach(PlayerController player in players)
		{
			// Walks the hits in order along each line. The first living PlayerController it meets
			// ends the walk and competes on distance, and that player may not be the one the line
			// was aimed at.
			RaycastHit2D[] hits = Physics2D.LinecastAll(pos, player.getCenterPos(), checkLayer); 
			for(int i = 0, length = hits.Length; i < length; ++i)
			{
				RaycastHit2D hit = hits[i];
				PlayerController otherPlayer = hit.collider.gameObject.GetComponent<PlayerController>();
				if(otherPlayer != null && !otherPlayer.isDead())	// first hit is the player and the player is alive, get on with it
				{
					float sqrDist = ((Vector2)(otherPlayer.getCenterPos() - pos)).sqrMagnitude;

					if(sqrDist < minDist)
					{
						minDist = sqrDist;
						result = otherPlayer;
					}

					break;
				}

				// Hits on one-way PlatformEffector2D objects are stepped over, and any other
				// non-player hit blocks the line.
				PlatformEffector2D effector = hit.collider.gameObject.GetComponent<PlatformEffector2D>();
				if(effector == null || !effector.useOneWay)	// not a platform, break
					break;
			}
		}
		
		return result;
	}

	public PlayerController getClosestVisiblePlayerBasedOnProjectile(Vector3 pos, int checkLayer, float velocity, float gravity, float step = 0.01f)
	{
		if(_blockView)
			return null;

		List<PlayerController> players = getPlayerList();

		PlayerController result = null;
		
		float minDist = float.MaxValue;
		int playerCount = players.Count;
		int invalidPlayers = 0;
		foreach(PlayerController player in players)
		{
			Vector3 playerPos = player.getCenterPos();
			Vector3 dir = playerPos - pos;

			float a1 = 0, a2 = 0;
			// When the angle helper returns false, this player counts as out of reach and is left
			// out of the arc test.
			if(!ProjectileUtils.getAngleForProjectile(dir, velocity, gravity, out a1, out a2))
			{
				// cannot get that far
				invalidPlayers++;
				continue;
			}

			// Uses a1 when it is positive and a2 otherwise. The horizontal part is mirrored by the
			// sign of dir.x, and Mathf.Sign(0) gives 1, so a player straight above aims to the
			// right.
			float a = (a1 > 0) ? a1 : a2;
			Vector2 force = new Vector2(Mathf.Cos(a) * Mathf.Sign(dir.x), Mathf.Sin(a));
			force *= velocity;

			Vector3 p0 = pos;

			float stepMax = 10.0f;
			// Samples the arc from time step up to 10 and linecasts each segment from the previous
			// sample. With the default step of 0.01 that is about 1000 segments per player.
			for(float stepValue = step; stepValue < stepMax; stepValue += step)
			{
				Vector2 p1 = ProjectileUtils.getProjectilePositionAtTime(pos, force, gravity, stepValue);
				RaycastHit2D hit = Physics2D.Linecast(p0, p1, checkLayer);
				if(hit)
				{
					PlayerController otherPlayer = hit.collider.gameObject.GetComponent<PlayerController>();
					if(otherPlayer != null && !otherPlayer.isDead())	// first hit is the player and the player is alive, get on with it
					{
						float sqrDist = ((Vector2)(otherPlayer.getCenterPos() - pos)).sqrMagnitude;
						
						if(sqrDist < minDist)
						{
							minDist = sqrDist;
							result = otherPlayer;
						}
						
						break;
					}
					
					PlatformEffector2D effector = hit.collider.gameObject.GetComponent<PlatformEffector2D>();
					if(effector == null || !effector.useOneWay)	// not a platform, break
						break;
				}

				p0 = p1;
			}
		}

		// The fallback to the straight-line search also runs for an empty list, because 0 >= 0,
		// and in that case it returns null.
		if(invalidPlayers >= playerCount)
			result = getClosestVisiblePlayer(pos, checkLayer);

		return result;
	}

	public List<PlayerController> getVisiblePlayers(Vector3 pos, int checkLayer)
	{
		List<PlayerController> list = getPlayerList();

		int length = list.Count;
		// Walks backward so that RemoveAt does not shift the entries still to be checked.
		// _blockView is honored because getPlayerList returns an empty list then.
		for(int i=length-1; i >= 0; --i)
		{
			PlayerController player = list[i];
			if(player.isDead())
			{
				list.RemoveAt(i);
				continue;
			}

			RaycastHit2D hit = Physics2D.Linecast(pos, player.getCenterPos(), checkLayer); 
			// Unlike isPlayerVisible, a line that hits nothing also removes the player here: the
			// first hit must carry a PlayerController.
			if(!hit || hit.collider.gameObject.GetComponent<PlayerController>() == null)
				list.RemoveAt(i);
		}

		return list;
	}

	public void disableVisibility()
	{
		_blockView = true;
	}

	public void enableVisibility()
	{
		_blockView = false;
	}
}
