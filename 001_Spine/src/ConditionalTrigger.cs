/*
 * At scene start, checks one saved condition and fires either the met or the not-met trigger, if
 * that one is assigned.
 */
using UnityEngine;

public class ConditionalTrigger : MonoBehaviour {

	public string _condition;
	public ScriptTrigger _onConditionMet;
	public ScriptTrigger _onConditionNotMet;
	
	// Use this for initialization
	void Start () {
		// Read only once in Start; a condition set later in the scene does not re-run this choice.
		bool isSet = ConditionManager.isConditionSet(_condition);
		if(isSet && _onConditionMet != null)
		{
			_onConditionMet.trigger();
		}
		else if(!isSet && _onConditionNotMet != null)
		{
			_onConditionNotMet.trigger();
		}
	}
}
