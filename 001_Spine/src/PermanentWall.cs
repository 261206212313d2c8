/*
 * Keeps a permanently destroyable wall destroyed across sessions, using a saved flag keyed by wall
 * id and current level.
 */
using UnityEngine;

public class PermanentWall : Wall
{
    public string _wallId;

    protected string getSaveKey()
    {
        return "walldestroyed_" + _wallId + "_" + LevelManager.getInstance().getCurrentLevelName();
    }

    protected override bool shouldInstantiate()
    {
        if (!_permanentDestruction)
        {
            return true;
        }
        // The wall spawns only while the saved flag is still 0. The flag is saved as soon as the
        // wall is destroyed.
        return SaveManager.getInstance().getInt(getSaveKey(), 0) == 0;
    }

    protected override void onWallDestroyed()
    {
        base.onWallDestroyed();
        if (_permanentDestruction)
        {
            var saveManager = SaveManager.getInstance();
            saveManager.setInt(getSaveKey(), 1);
            saveManager.save();
        }
    }
}
