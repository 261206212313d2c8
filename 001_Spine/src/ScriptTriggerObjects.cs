/*
 * Passes _targetObjects and _targetFunction to StandardUtils.sendMessage after the required number
 * of trigger() calls.
 */
using UnityEngine;

public class ScriptTriggerObjects : ScriptTrigger {
	
	public GameObject[] _targetObjects;
	public string _targetFunction;
	public int _neededTriggerCount = 1;
	public bool _triggerOnlyOnce = true;
		
	private int mTriggeredCount;
	
	public override void trigger()
	{
		mTriggeredCount += 1;
		if(mTriggeredCount < _neededTriggerCount)
		{
			return;
		}
		// With _neededTriggerCount 2 and _triggerOnlyOnce on, only the second call sends; with it
		// off, every call from the second onward sends.
		if(_triggerOnlyOnce && mTriggeredCount != _neededTriggerCount)
		{
			return;
		}

		StandardUtils.sendMessage(_targetObjects, _targetFunction);
	}
}
