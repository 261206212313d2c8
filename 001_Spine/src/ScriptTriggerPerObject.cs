using UnityEngine;

/// <summary>
/// Calls a separately named function on each target once trigger() has been called
/// _neededTriggerCount times, with _triggerOnlyOnce limiting it to exactly that call.
/// </summary>
public class ScriptTriggerPerObject : ScriptTrigger {
	
	[System.Serializable]
	public class TargetObject
	{
		public GameObject target;
		public string function;
	}
	
	public TargetObject[] _targetObjects;
	public int _neededTriggerCount = 1;
	public bool _triggerOnlyOnce = true;
		
	/// <summary>
	/// Protected so subclasses can run the same counting in their own trigger().
	/// </summary>
	protected int mTriggeredCount;
	
	public override void trigger()
	{
		mTriggeredCount += 1;
		if(mTriggeredCount < _neededTriggerCount)
		{
			return;
		}
		if(_triggerOnlyOnce && mTriggeredCount != _neededTriggerCount)
		{
			return;
		}
		
		foreach(TargetObject targetObject in _targetObjects)
		{
			// Null entries are skipped; each target receives its function name through
			// SendMessage.
			if(targetObject != null)
			{
				targetObject.target.SendMessage(targetObject.function);
			}
		}
	}
}
