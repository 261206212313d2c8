/*
 * Writes one saved condition through ConditionManager each time it is triggered.
 */
using UnityEngine;

public class SetConditionTrigger : ScriptTrigger {
	
	public string _condition;
	public bool _done;

	public override void trigger() {
		ConditionManager.setCondition(_condition, _done);
	}
}
