/*
 * Base for doors that an OrbKey can unlock.
 */
using UnityEngine;

public abstract class Door : UpdatableObject {
    public abstract void unlock(OrbKey key);
}
