/*
 * Sets every assigned object active or inactive once trigger() has been called _neededTriggerCount
 * times.
 */
using UnityEngine;

public class ScriptTriggerActivateObjects : ScriptTrigger {

	public GameObject[] _objects;
	public bool _activate;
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
		// With _neededTriggerCount 3 and _triggerOnlyOnce on, calls 1 and 2 wait, call 3 acts and
		// calls 4 onward do nothing; with it off, call 3 and every later call act.
		if(_triggerOnlyOnce && mTriggeredCount != _neededTriggerCount)
		{
			return;
		}

		foreach(GameObject go in _objects)
		{
			if(go != null)
			{
				go.SetActive(_activate);
			}
		}
	}
}
