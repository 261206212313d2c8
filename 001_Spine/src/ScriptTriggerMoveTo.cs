/*
 * Tweens every listed object to _targetPosition with iTween and fires _onFinishedTrigger after all
 * of them have arrived.
 */
using UnityEngine;

public class ScriptTriggerMoveTo : ScriptTrigger {

	public iTween.EaseType _easeType;
	public Transform _targetPosition;
	public float _time;
	public GameObject[] _objects;
	public ScriptTrigger _onFinishedTrigger;
		
	private int mCompleteCount;
	
	public override void trigger()
	{
		// The arrival count is reset on each trigger; each tween calls onObjectReached on this
		// GameObject when it completes.
		mCompleteCount = 0;
		foreach(GameObject go in _objects)
		{
			iTween.MoveTo(go,iTween.Hash("position", _targetPosition.position, "time", _time, "easetype", _easeType, "oncompletetarget", gameObject, "oncomplete", "onObjectReached"));
		}
	}
	
	private void onObjectReached()
	{
		mCompleteCount += 1;
		// Fires only when the count equals the number of objects, for example on the third arrival
		// when three objects are moving.
		if(mCompleteCount == _objects.Length && _onFinishedTrigger != null)
		{
			_onFinishedTrigger.trigger();
		}
	}
}
