/*
 * Base for the Mother Roll boss, adding an overridable empty onDNACaught hook.
 */
using UnityEngine;

public class BossMotherRollBase : EnemySkeleton
{
    public virtual void onDNACaught()
    {
    }
}
