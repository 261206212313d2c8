/*
 * HUD widget for one weapon slot of a PlayerController, showing energy and overheat bars, a
 * cooldown threshold mark, the weapon icon and an overheat label. setWeapon binds the slot and
 * hides the whole object when there is no weapon. The owner then calls update each frame, which
 * copies weapon energy into the bars and moves mRatio toward 1 or 0 following show and hide. It
 * also eases scale and position between the hidden and visible poses, and shakes and blinks the
 * display while an overheat-capable weapon cannot fire. showOverheat and hideOverheat scale the
 * label with named iTween tweens; those names also keep a tween from restarting.
 */
using UnityEngine;

public class WeaponDisplay : MonoBehaviour
{
	public ProgressBar _energyBar;
	public ProgressBar _overheatBar;
	public tk2dSprite _barBack;
	public tk2dSprite _barEmpty;
	public tk2dClippedSprite _barCooldown;
	public tk2dSprite _weaponIcon;

	public float AnimationSpeed = 1f;

	[HideInInspector]
	public float VisibleScale;
	[HideInInspector]
	public Vector3 VisiblePosition;
	[HideInInspector]
	public float HiddenScale;
	[HideInInspector]
	public Vector3 HiddenPosition;

	public tk2dSprite _overheatText;
	public GameObject _overheatMessagePrefab;

	public float OverheatBlinkSpeed = 1f;
	public float OverheatMaxAlpha = 1f;
	public float OverheatMinAlpha = 0.75f;
	public float OverheatShakeAmount = 0.05f;
	
	private PlayerController mPlayer;
	private int mWeaponSlot;
	private bool mVisible;
	private float mRatio;
	private bool mUseInBack;

	private float mOverheatRatio;
	private bool mOverheatUp = true;
	
	private float mHudScaleMultiplier = 1f;

	private void OnDestroy()
	{
		iTween.Stop(_overheatText.gameObject);
	}

	public void setRatio(float ratio)
	{
		// Chooses easeInBack or easeOutBack for the y axis in the Vector3 lerp.
		mUseInBack = ratio > 0.5f;
		mRatio = ratio;
	}

	public void setWeapon(PlayerController player, int weaponSlot)
	{
		mPlayer = player;
		mWeaponSlot = weaponSlot;
		Weapon weapon = player == null || weaponSlot < 0 ? null: player.getWeapon(weaponSlot);
		if(weapon == null)
			gameObject.SetActive(false);
		else
		{
			gameObject.SetActive(true);
			if(weapon._canOverheat)
			{
				// The label starts at zero scale so showOverheat can grow it in.
				_overheatText.transform.localScale = new Vector3(0f, 0f, 1f);
				_overheatText.gameObject.SetActive(true);
			}
			else
			{
				_overheatText.gameObject.SetActive(false);
				iTween.Stop(_overheatText.gameObject);
			}
			// Runs one refresh at once so the bars match current energy as soon as the weapon is
			// bound.
			update();

			_weaponIcon.SetSprite(weapon.weaponSprite);
		}
	}

	public void update()
	{
		if(mPlayer == null || mWeaponSlot < 0)
			return;
		
		Weapon weapon = mPlayer.getWeapon(mWeaponSlot);
		if(weapon == null)
			return;

		// The clip width is the share of energy that ends cooldown: 3 of 10 shows 0.3 of the
		// sprite.
		_barCooldown.ClipRect = new Rect(0f, 0f, weapon._minimumCooldown / weapon._totalEnergy, 1f);

		_energyBar.setValue(weapon.getEnergy() / weapon._totalEnergy);
		_energyBar.update();

		_overheatBar.setValue(weapon.getEnergy() / weapon._totalEnergy);
		_overheatBar.update();


		if(mVisible)
			mRatio = Mathf.Min(mRatio + AnimationSpeed * Time.deltaTime, 1f);
		else
			mRatio = Mathf.Max(mRatio - AnimationSpeed * Time.deltaTime, 0f);
		
		float currentScale = lerp(HiddenScale, VisibleScale, mRatio);
		transform.localScale = new Vector3(currentScale, currentScale, 1f);

		Vector3 currentPos = lerp(HiddenPosition, VisiblePosition, mRatio);
		if(weapon._canOverheat && !weapon.canFire())
			currentPos += new Vector3(Random.Range(-OverheatShakeAmount, OverheatShakeAmount), Random.Range(-OverheatShakeAmount, OverheatShakeAmount), 0f);

		transform.localPosition = currentPos;

		if(!weapon.canFire())
		{
			if(weapon._canOverheat)
			{
				showOverheat();

				// Ping-pongs between 0 and 1, clamping and flipping direction at each end; speed 1
				// covers one half-cycle per second.
				mOverheatRatio += OverheatBlinkSpeed * Time.deltaTime * (mOverheatUp ? 1f : -1f);
				if(mOverheatRatio <= 0f || mOverheatRatio >= 1f)
				{
					mOverheatUp = !mOverheatUp;
					mOverheatRatio = Mathf.Clamp01(mOverheatRatio);
				}
				
				float ratio = EaseUtils.easeInOutSine(0, 1, mOverheatRatio);
				_overheatBar.setAlpha(OverheatMinAlpha + ratio * (OverheatMaxAlpha - OverheatMinAlpha));
			}
			else
			{
				// A weapon without overheat that is out of energy fades the bar up to full alpha
				// without blinking.
				float overheatAlpha = _overheatBar.getAlpha();
				overheatAlpha = Mathf.Min(OverheatMaxAlpha, overheatAlpha + OverheatBlinkSpeed * Time.deltaTime);
				_overheatBar.setAlpha(overheatAlpha);
			}
		}
		else
		{
			hideOverheat();

			float overheatAlpha = _overheatBar.getAlpha();
			overheatAlpha = Mathf.Max(0f, overheatAlpha - OverheatBlinkSpeed * Time.deltaTime);
			_overheatBar.setAlpha(overheatAlpha);
		}
	}

	private void showOverheat()
	{
		if(mPlayer == null || mWeaponSlot < 0 || !_overheatText.gameObject.activeSelf)
			return;

		Weapon weapon = mPlayer.getWeapon(mWeaponSlot);
		if(weapon == null || !weapon._canOverheat)
			return;

		// Returns while the scale-in runs or once the label is at full size, so the tween and
		// message start only once per overheat.
		if(iTween.IsRunningByName(_overheatText.gameObject, "overheat_scalein"))
			return;

		if(Utils.approximately(_overheatText.gameObject.transform.localScale.x, mHudScaleMultiplier))
			return;

		iTween.Stop(_overheatText.gameObject);
		iTween.ScaleTo(_overheatText.gameObject, iTween.Hash(
			"name", "overheat_scalein",
			"scale", new Vector3(mHudScaleMultiplier, 1f, 1f), 
			"time", 0.5f,
			"easetype", iTween.EaseType.easeOutElastic));

		GameObject msg = (GameObject)GameObject.Instantiate(_overheatMessagePrefab);
		msg.transform.parent = GameController.getInstance()._UICamera.transform;
		msg.transform.localPosition = new Vector3(0f, 1f, 0f);

		Vector3 pos = msg.transform.position;
		// Puts the message one unit below the label's z.
		pos.z = _overheatText.transform.position.z - 1f;
		msg.transform.position = pos;
	}

	private void hideOverheat()
	{
		if(!_overheatText.gameObject.activeSelf || iTween.IsRunningByName(_overheatText.gameObject, "overheat_scaleout"))
			return;

		// Already hidden, so no tween is needed.
		if(Utils.approximately(_overheatText.gameObject.transform.localScale.x, 0f))
			return;

		iTween.Stop(_overheatText.gameObject);
		iTween.ScaleTo(_overheatText.gameObject, iTween.Hash(
			"name", "overheat_scaleout",
			"scale", new Vector3(0f, 0f, 1f), 
			"time", 0.25f));
	}

	private float lerp(float start, float end, float value)
	{
		// Despite the name, this eases with an exponential in-out curve, not a straight lerp.
		return EaseUtils.easeInOutExpo(start, end, value);
	}

	private Vector3 lerp(Vector3 start, Vector3 end, float value)
	{
		// x uses easeInOutBack, y uses in- or out-back depending on mUseInBack, and z uses the
		// exponential ease.
		return new Vector3(EaseUtils.easeInOutBack(start.x, end.x, value), mUseInBack ? EaseUtils.easeInBack(start.y, end.y, value) : EaseUtils.easeOutBack(start.y, end.y, value), lerp(start.z, end.z, value));
	}

	public void setAlpha(float alpha)
	{
		_energyBar.setAlpha(alpha);
	}

	public int getWeaponSlot()
	{
		return mWeaponSlot;
	}

	public void show()
	{
		mVisible = true;
	}

	public void hide()
	{
		mVisible = false;
	}

	public void setHudScaleMultiplier(float totalHudScale)
	{
		mHudScaleMultiplier = totalHudScale;
		Vector3 currentScale = _weaponIcon.transform.localScale;
		// Multiplies the icon's current x scale, so repeated calls compound: two calls with 2 give
		// four times. The value is also the label's target x scale.
		currentScale.x *= mHudScaleMultiplier;
		_weaponIcon.transform.localScale = currentScale;
	}
}
