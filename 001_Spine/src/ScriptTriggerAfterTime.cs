/*
 * Delays the inherited message send by _delay seconds after the first trigger() call, then
 * optionally destroys itself.
 */
using UnityEngine;

public class ScriptTriggerAfterTime : ScriptTriggerObjects {
	
	public float _delay;
	public bool _destroyOnTrigger = true;
	
	private float mTimeleft;
	private bool mTriggered;
	
	/// <summary>
	/// Overrides the base trigger entirely, so the inherited _neededTriggerCount and
	/// _triggerOnlyOnce are not consulted here.
	/// </summary>
	public override void trigger()
	{
		if(mTriggered)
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
				StandardUtils.sendMessage(_targetObjects, _targetFunction);
				if(_destroyOnTrigger)
				{
					Destroy(gameObject);
				}
			}
		}
	}
}
