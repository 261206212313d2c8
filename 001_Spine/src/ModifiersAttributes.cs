/*
 * Folds an array of Modifier values into one set of effective attributes. The multipliers are
 * multiplied together, so speed modifiers of 0.5 and 0.5 give 0.25. Jumping and firing stay
 * allowed only if every modifier allows them, and power fire turns on if any modifier asks for it.
 * Both colors are multiplied component-wise, starting from white.
 */
using UnityEngine;

public class ModifiersAttributes
{
    public float speedMultiplier { get; private set; }
    public float damageDoneMultiplier { get; private set; }
    public float damageTakenMultiplier { get; private set; }
    public bool canJump { get; private set; }
    public bool canFire { get; private set; }
    public bool usePowerFire { get; private set; }
    public Color receiverColor { get; private set; }
    public Color objectColor { get; private set; }

    public ModifiersAttributes() {
        reset();
    }

    public void reset() {
        speedMultiplier = 1f;
        damageDoneMultiplier = 1f;
        damageTakenMultiplier = 1f;
        canJump = true;
        canFire = true;
        usePowerFire = false;
        receiverColor = Color.white;
        objectColor = Color.white;
    }

    public void fillWith(Modifier[] modifiers) {
        // Resetting first means repeated calls replace earlier results instead of stacking on
        // them; an empty array leaves the defaults.
        reset();
        foreach (Modifier it in modifiers) {
            speedMultiplier *= it._speedMultiplier;
            damageDoneMultiplier *= it._damageDoneMultiplier;
            damageTakenMultiplier *= it._damageTakenMultiplier;
            canJump = canJump && it._canJump;
            canFire = canFire && it._canFire;
            usePowerFire = usePowerFire || it._usePowerFire;
            receiverColor *= it._modifierReceiverColor;
            objectColor *= it._modifierObjectColor;
        }
    }
}
