using System;

/// <summary>
/// The player's coins, kept in the save under "bank_coins"; listeners hear every change.
/// </summary>
public class BankManager {

	private const string CoinsSaveKey = "bank_coins";

	public Action onCoinAmountChanged;

	private static BankManager mInstance = null;

	public static BankManager getInstance() {
		if(mInstance == null) {
			mInstance = new BankManager();
		}

		return mInstance;
	}

	private BankManager() {
	}

	public int getAvailableCoins() {
		return SaveManager.getInstance().getInt(CoinsSaveKey, 0);
	}

	public void addCoins(int amount) {
		if(amount == 0) {
			return;
		}

		setCoins(getAvailableCoins() + amount);
	}

	/// <summary>
	/// Nothing is spent when the coins are short.
	/// </summary>
	public bool spendCoins(int amount) {
		int available = getAvailableCoins();
		if(amount > available) {
			return false;
		}

		setCoins(available - amount);
		return true;
	}

	private void setCoins(int coins) {
		SaveManager.getInstance().setInt(CoinsSaveKey, coins);

		if(onCoinAmountChanged != null) {
			onCoinAmountChanged();
		}
	}
}
