/*
 * Shows a weapon tutorial only when some player has weapons in both of the first two slots. init
 * is retried from Start and each Update until the player list has entries, then sets the
 * tutorial's first visibility once. trigger fades the tutorial in when those weapons are present,
 * it is not already fading in and it is not fully shown.
 */
using UnityEngine;

public class WeaponTutorialCheck : ScriptTrigger
{
    public FadeNode _tutorial;

    private bool mInitialized;

    // Use this for initialization
    private void Start()
    {
        init();
    }

    private void init()
    {
        if (mInitialized)
        {
            return;
        }
        var players = PlayerManager.getInstance().getPlayerList();
        // With no players yet, nothing is marked initialized, so the next Update tries again.
        if (players == null || players.Count <= 0)
        {
            return;
        }
        bool active = checkForWeapons();
        _tutorial._startShowing = active;
        _tutorial.setEnabled(active);

        mInitialized = true;
    }

    // Update is called once per frame
    private void Update()
    {
        init();
    }

    public override void trigger()
    {
        // A ratio below 1 means the tutorial is not fully shown yet.
        if (_tutorial.getFadeState() != FadeNode.FadeState.FadingIn && _tutorial.getRatio() < 1 && checkForWeapons())
        {
            _tutorial.fadeIn();
        }
    }

    private bool checkForWeapons()
    {
        PlayerManager players = PlayerManager.getInstance();
        foreach (PlayerController player in players.getPlayerList())
        {
            if (player.getWeapon(0) != null && player.getWeapon(1) != null)
            {
                return true;
            }
        }
        return false;
    }
}
