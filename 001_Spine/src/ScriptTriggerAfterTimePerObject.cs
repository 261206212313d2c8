/*
 * Delayed variant of ScriptTriggerPerObject. It counts calls with the inherited counter and starts
 * a _delay countdown once the count is reached. When the countdown expires, each target receives
 * its own message.
 */
using UnityEngine;

public class ScriptTriggerAfterTimePerObject : ScriptTriggerPerObject {
	
	public float _delay;
	public bool _destroyOnTrigger = true;
	
	private float mTimeleft;
	private bool mTriggered;
	
	public override void trigger()
	{
		// Once the countdown has started, further calls are not counted.
		if(mTriggered)
		{
			return;
		}
		
		mTriggeredCount += 1;
		if(mTriggeredCount < _neededTriggerCount)
		{
			return;
		}
		if(_triggerOnlyOnce && mTriggeredCount != _neededTriggerCount)
		{
			return;
		}
		
		mTimeleft = _delay;
		mTriggered = true;
	}

	protected void Update () {
		if(mTriggered && mTimeleft > 0)
		{
			mTimeleft -= Time.deltaTime;
			if(mTimeleft <= 0)
			{
				foreach(TargetObject targetObject in _targetObjects)
				{
					// Each entry gets its own function name, delivered to its target by
					// SendMessage.
					targetObject.target.SendMessage(targetObject.function);
				}
				if(_destroyOnTrigger)
				{
					Destroy(gameObject);
				}
			}
		}
	}
}
