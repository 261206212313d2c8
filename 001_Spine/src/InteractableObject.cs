/*
 * Shows a pulsing interaction prompt while players are inside _playerInteractDetect and fires
 * _onInteractTrigger when one of them interacts. fixedUpdate polls the detector, reacts to the
 * first interacting player and then ignores further checks for _interactCheckTimeout seconds of
 * real time. updateMessage moves the prompt's alpha, and setMessageAlpha writes it to every tk2d
 * sprite and text mesh under _interactMessage.
 */
using UnityEngine;
using System.Collections.Generic;

public class InteractableObject : UpdatableObject {
	
	public PlayerDetect _playerDetect;
	public PlayerDetect _playerInteractDetect;
	public GameObject _interactMessage;
	public float _interactCheckTimeout;
	public ScriptTrigger _onInteractTrigger;
	
	private bool mShowMessage;
	private float mMessageAlpha;
	private int mMessageAlphaDirection;
	private PlayerController mInteractingPlayer;
	
	private float mLastInteractCheckTime;
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		mShowMessage = false;
		mMessageAlphaDirection = 1;
		mMessageAlpha = 1.0f;
		// Starting at 1 before asking for 0 gets past the equality early-out in setMessageAlpha,
		// so the children really are made invisible at start.
		setMessageAlpha(0.0f);
	}
	
	public float MessageAlphaSpeed = 2.0f;
	
	public override void fixedUpdate () {
		// Skips all work while time is scaled below one half, for example when the game is paused.
		if(Time.timeScale < 0.5f)
		{
			return;
		}
		// Uses real time, so the cooldown runs regardless of timeScale; this early return also
		// skips updateMessage, so the prompt's alpha holds still during the cooldown.
		if(Time.realtimeSinceStartup - mLastInteractCheckTime <= _interactCheckTimeout)
		{
			return;
		}
		
		List<PlayerController> playerList = _playerInteractDetect.getPlayerList();
		mShowMessage = playerList.Count > 0;

		foreach(PlayerController player in playerList)
		{
			if(player.isInteracting())
			{
				if(_onInteractTrigger != null)
				{
					_onInteractTrigger.trigger();
				}
				mLastInteractCheckTime = Time.realtimeSinceStartup;
				// Only the first interacting player fires the trigger in a given check.
				break;
			}
		}
		
		
		updateMessage();
	}
	
	private void updateMessage()
	{
		float newAlpha = mMessageAlpha;
		// While shown, the alpha bounces between 0 and 1: with MessageAlphaSpeed 2 and deltaTime
		// 0.02 it moves 0.04 per call, taking 25 calls each way.
		if(mShowMessage)
		{
			// Fade in
			if(mMessageAlphaDirection > 0)
			{
				newAlpha = Mathf.Min(1.0f, mMessageAlpha + Time.deltaTime * MessageAlphaSpeed);
				if(newAlpha >= 1.0f)
				{
					mMessageAlphaDirection = -mMessageAlphaDirection;
				}
			}
			else
			{
				newAlpha = Mathf.Max(0.0f, mMessageAlpha - Time.deltaTime * MessageAlphaSpeed);
				if(newAlpha <= 0.0f)
				{
					mMessageAlphaDirection = -mMessageAlphaDirection;
				}
			}
		}
		else
		{
			// Fade out
			newAlpha = Mathf.Max(0.0f, mMessageAlpha - Time.deltaTime * MessageAlphaSpeed);
		}
		
		setMessageAlpha(newAlpha);
	}
	
	private void setMessageAlpha(float alpha)
	{
		// Skipping an unchanged alpha avoids walking all children on every call once the prompt is
		// fully faded out.
		if(mMessageAlpha == alpha)
		{
			return;
		}
		mMessageAlpha = alpha;
		List<Transform> children = new List<Transform>();
		Utils.getAllChildren(_interactMessage.transform, ref children);
		foreach(Transform child in children)
		{
			tk2dSprite sprite = child.gameObject.GetComponent<tk2dSprite>();
			if(sprite != null)
			{
				Color color = sprite.color;
				color.a = alpha;
				sprite.color = color;
			}

			tk2dTextMesh textMesh = child.gameObject.GetComponent<tk2dTextMesh>();
			if(textMesh != null)
			{
				Color color = textMesh.color;
				color.a = alpha;
				textMesh.color = color;
			}
		}
	}
	
	public override bool shouldDestroy() {
		return false;
	}
}
