/*
 * Holds the player's current objective as a lazily created singleton. It restores the objective
 * from the save data on first access, writes each change back at once, and turns the objective id
 * into display text through the language manager.
 */
using UnityEngine;
using Selbevio.Core;

public class ObjectivesManager
{
    private static ObjectivesManager mInstance = null;
    public static ObjectivesManager getInstance()
    {
        if (mInstance == null)
        {
            mInstance = new ObjectivesManager();
        }

        return mInstance;
    }

    private string mCurrObjectiveId;

    private ObjectivesManager()
    {
        mCurrObjectiveId = SaveManager.getInstance().getString("saved_current_objective", string.Empty);
    }

    public void setCurrentObjectiveId(string objectiveId)
    {
        mCurrObjectiveId = objectiveId;

        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setString("saved_current_objective", mCurrObjectiveId);
        // Saving immediately keeps the objective across sessions without a separate save step.
        saveManager.save();
    }

    public string getCurrentObjectiveText()
    {
        // An empty id, the default when nothing was saved, means no objective and gives empty text
        // without a lookup; otherwise id "find_key" looks up "find_key_description".
        if (mCurrObjectiveId.Length <= 0)
        {
            return string.Empty;
        }

        return LanguageManager.getInstance().getText(mCurrObjectiveId + "_description");
    }
}
