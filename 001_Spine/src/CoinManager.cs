using UnityEngine;

/// <summary>
/// Per-scene singleton that drops coin pickups, at once or as a timed shower, at depth zPosition.
/// Coins are built in code: a body with a Rigidbody2D and a child trigger with a CoinTrigger.
/// </summary>
public class CoinManager {

	// Coin values a drop is split into, largest first.
	private static readonly int[] CoinValues = { 10, 5, 1 };
	private const float CoinRadius = 0.1f;
	private const float TriggerRadius = 0.25f;
	private const float MaxSpeedX = 2.0f;
	private const float MinSpeedY = 3.0f;
	private const float MaxSpeedY = 6.0f;

	// Depth of new coins (ShipLanding moves them in front of or behind its ship).
	public float zPosition = -0.1f;

	private static CoinManager mInstance = null;

	public static CoinManager getInstance() {
		if(mInstance == null) {
			mInstance = new CoinManager();
		}

		return mInstance;
	}

	public static void release() {
		mInstance = null;
	}

	private CoinManager() {
	}

	/// <summary>
	/// Splits the value into the largest coins, e.g. 17 gives 10, 5, 1 and 1.
	/// </summary>
	public void spawnCoins(int value, Vector3 pos) {
		for(int i = 0; i < CoinValues.Length; i++) {
			while(value >= CoinValues[i]) {
				spawnCoin(CoinValues[i], pos);
				value -= CoinValues[i];
			}
		}
	}

	/// <summary>
	/// Drops the total as coins of minValue to maxValue each, coinsPerSecond of them, from pos.
	/// </summary>
	public void spawnCoinShower(int total, Vector3 pos, float coinsPerSecond, int minValue, int maxValue) {
		if(total <= 0) {
			return;
		}

		GameObject obj = new GameObject("CoinShower");
		obj.transform.position = pos;
		obj.AddComponent<CoinShower>().initialize(total, coinsPerSecond, minValue, maxValue);
	}

	public Coin spawnCoin(int value, Vector3 pos) {
		pos.z = zPosition;

		GameObject obj = new GameObject("Coin");
		obj.layer = LayerMask.NameToLayer("Dead Body");
		obj.transform.position = pos;
		obj.AddComponent<CircleCollider2D>().radius = CoinRadius;
		Rigidbody2D body = obj.AddComponent<Rigidbody2D>();
		// Coins jump out upwards, spread sideways.
		body.velocity = new Vector2(Random.Range(-MaxSpeedX, MaxSpeedX), Random.Range(MinSpeedY, MaxSpeedY));
		Coin coin = obj.AddComponent<Coin>();
		coin.setValue(value);

		GameObject triggerObj = new GameObject("CoinTrigger");
		triggerObj.layer = LayerMask.NameToLayer("All Objects");
		triggerObj.transform.parent = obj.transform;
		triggerObj.transform.localPosition = Vector3.zero;
		CircleCollider2D trigger = triggerObj.AddComponent<CircleCollider2D>();
		trigger.isTrigger = true;
		trigger.radius = TriggerRadius;
		triggerObj.AddComponent<CoinTrigger>()._parent = coin;

		return coin;
	}
}
