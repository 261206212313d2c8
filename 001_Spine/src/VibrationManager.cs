/*
 * A lazily created, persistent component that merges vibration requests per player and per type
 * and sends the strongest one to the input manager each frame. addVibration raises a slot's amount
 * and remaining time to at least the requested values, for all players or for one. Update counts
 * the slots down, zeroes the expired ones and sets each player's vibration to the largest amount
 * left. A player's vibration is stopped when nothing is left, when the game is paused or when
 * there is no game controller.
 */
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
    public enum VibrationType
    {
        PlayerHurt = 0,
        CameraShake,
    }

    struct VibrationInfo
    {
        public float timeLeft;
        public float amount;
    }

    /// <summary>
    /// Indexed as [player, type], sized in init from the max player count and the number of
    /// VibrationType names.
    /// </summary>
    private VibrationInfo[,] mVibrations;

    static private VibrationManager mInstance = null;
    static public VibrationManager getInstance()
    {
        if (mInstance == null)
        {
            GameObject manager = new GameObject("VibrationManager");
            // Keeps the manager alive across scene loads.
            StandardUtils.dontDestroyOnLoad(manager);
            mInstance = manager.AddComponent<VibrationManager>();
            mInstance.init();
        }
        return mInstance;
    }

    private void init()
    {
        int playerCount = PlayerManager.getMaxPlayerCount();
        mVibrations = new VibrationInfo[playerCount, System.Enum.GetNames(typeof(VibrationType)).Length];
        reset();
    }
	public void reset()
	{
		int playerCount = mVibrations.GetLength(0);
		int typesCount = mVibrations.GetLength(1);
		for (int playerId = 0; playerId < playerCount; playerId++)
		{
			for (int typeId = 0; typeId < typesCount; typeId++)
			{
				mVibrations[playerId, typeId].timeLeft = 0;
				mVibrations[playerId, typeId].amount = 0;
			}
		}
	}

    static public void release()
    {
        mInstance = null;
    }

    public void addVibration(VibrationType type, float amount, float time)
    {
        for (int i = mVibrations.GetLength(0) - 1; i >= 0; i--)
        {
            float amountBefore = mVibrations[i, (int)type].amount;
            float timeBefore = mVibrations[i, (int)type].timeLeft;
            
            // Each field takes its maximum on its own. An active 0.4 for 0.3 s plus a request of
            // 0.8 for 0.1 s gives 0.8 for 0.3 s.
            mVibrations[i, (int)type].amount = Mathf.Max(amountBefore, amount);
            mVibrations[i, (int)type].timeLeft = Mathf.Max(timeBefore, time);
        }
    }
    public void addVibration(int playerIndex, VibrationType type, float amount, float time)
    {
        float amountBefore = mVibrations[playerIndex, (int)type].amount;
        float timeBefore = mVibrations[playerIndex, (int)type].timeLeft;
        
        mVibrations[playerIndex, (int)type].amount = Mathf.Max(amountBefore, amount);
        mVibrations[playerIndex, (int)type].timeLeft = Mathf.Max(timeBefore, time);
    }

    private void Update()
    {
		GameController controller = GameController.getInstance();
		bool paused = controller == null || controller.isPaused();
        InputManager inputManager = InputManager.getInstance();
        int playerCount = mVibrations.GetLength(0);
        int typesCount = mVibrations.GetLength(1);
        for (int i = 0; i < playerCount; i++)
        {
			// While paused, the timers are not counted down, so vibrations carry on from where
			// they were after unpausing.
			if (paused)
			{
				inputManager.stopVibration(i);
				continue;
			}
            float amount = 0;
            for (int j = 0; j < typesCount; j++)
            {
                mVibrations[i, j].timeLeft -= Time.deltaTime;
                if (mVibrations[i, j].timeLeft <= 0)
                {
                    // Expired slots drop to zero so they no longer raise the player's maximum.
                    mVibrations[i, j].amount = 0;
                }
                amount = Mathf.Max(amount, mVibrations[i, j].amount);
            }
            if (amount <= 0)
            {
                inputManager.stopVibration(i);
                continue;
            }
            // Both motors get the same amount.
            inputManager.setVibration(i, amount, amount);
        }
    }
}
