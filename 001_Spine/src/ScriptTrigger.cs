using UnityEngine;

/// <summary>
/// Base of the script triggers: other objects call trigger() and each kind does its own action.
/// </summary>
public class ScriptTrigger : MonoBehaviour {

	public virtual void trigger()
	{
	}
}
