/*
 * Toggles scene objects by a flag stored in the save data under the given id. Once the flag is
 * set, every later Start hides the before objects and shows the after objects.
 */
using UnityEngine;
using Selbevio.Core;

public class PersistentController : MonoBehaviour
{
    public string _persistentId;

    public GameObject[] _beforeObjects;
    public GameObject[] _afterObjects;

    private bool mActivated;

    private void Start()
    {
        mActivated = SaveManager.getInstance().getInt("persistent_" + _persistentId, 0) != 0;

        foreach (GameObject target in _beforeObjects)
        {
            if (mActivated)
            {
                target.SetActive(false);
            }
        }
        foreach (GameObject target in _afterObjects)
        {
            if (mActivated)
            {
                target.SetActive(true);
            }
        }
    }

    public void activate()
    {
        if (mActivated)
        {
            return;
        }

        // Only the saved flag changes here; the objects are swapped the next time Start runs.
        mActivated = true;

        SaveManager saveManager = SaveManager.getInstance();
        saveManager.setInt("persistent_" + _persistentId, 1);
        saveManager.save();
    }
}
