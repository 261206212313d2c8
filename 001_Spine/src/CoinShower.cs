using UnityEngine;

/// <summary>
/// Timed coin drop made by CoinManager.spawnCoinShower: spawns coins from its position at a fixed
/// rate, each of a random value, until the total is paid out, then goes away.
/// </summary>
public class CoinShower : UpdatableObject {

	private int mCoinsLeft;
	private float mCoinsPerSecond;
	private int mMinValue;
	private int mMaxValue;
	private float mPendingCoins;

	public void initialize(int total, float coinsPerSecond, int minValue, int maxValue) {
		mCoinsLeft = total;
		mCoinsPerSecond = coinsPerSecond;
		mMinValue = Mathf.Max(1, minValue);
		mMaxValue = Mathf.Max(mMinValue, maxValue);
	}

	public override void fixedUpdate() {
		mPendingCoins += mCoinsPerSecond * Time.fixedDeltaTime;

		CoinManager coinManager = CoinManager.getInstance();
		while(mPendingCoins >= 1.0f && mCoinsLeft > 0) {
			mPendingCoins -= 1.0f;
			// The last coin gets only what is left.
			int value = Mathf.Min(Random.Range(mMinValue, mMaxValue + 1), mCoinsLeft);
			coinManager.spawnCoin(value, transform.position);
			mCoinsLeft -= value;
		}
	}

	public override bool shouldDestroy() {
		return mCoinsLeft <= 0;
	}
}
