using UnityEngine;
using System;

/// <summary>
/// Status effect carried as a component. Receivers add a copy of a source modifier and combine all
/// of theirs through ModifiersAttributes; a copy marked for removal goes on its next update.
/// </summary>
public class Modifier : MonoBehaviour
{
	public float _speedMultiplier = 1f;
	public float _damageDoneMultiplier = 1f;
	public float _damageTakenMultiplier = 1f;
	public bool _canJump = true;
	public bool _canFire = true;
	public bool _usePowerFire;
	public Color _modifierReceiverColor = Color.white;
	public Color _modifierObjectColor = Color.white;
	public GameObject _particlesEnemyPrefabUp;
	public GameObject _particlesEnemyPrefabDown;
	public GameObject _particlesPlayerPrefab;

	/// <summary>
	/// The source this copy was made from; null on a source.
	/// </summary>
	[NonSerialized]
	public Modifier originalInstance;

	public event Action<Modifier> OnModifierRemoved;

	private bool mMarkedForRemoval;
	private bool mRemoved;

	public void copyFrom(Modifier other)
	{
		_speedMultiplier = other._speedMultiplier;
		_damageDoneMultiplier = other._damageDoneMultiplier;
		_damageTakenMultiplier = other._damageTakenMultiplier;
		_canJump = other._canJump;
		_canFire = other._canFire;
		_usePowerFire = other._usePowerFire;
		_modifierReceiverColor = other._modifierReceiverColor;
		_modifierObjectColor = other._modifierObjectColor;
		_particlesEnemyPrefabUp = other._particlesEnemyPrefabUp;
		_particlesEnemyPrefabDown = other._particlesEnemyPrefabDown;
		_particlesPlayerPrefab = other._particlesPlayerPrefab;
	}

	public void markForRemoval()
	{
		mMarkedForRemoval = true;
	}

	/// <summary>
	/// Called by the receiver each update. Once marked, listeners are told and the component is
	/// destroyed (Destroy takes effect at the end of the frame), only once.
	/// </summary>
	public void update()
	{
		if (!mMarkedForRemoval || mRemoved)
		{
			return;
		}

		mRemoved = true;
		if (OnModifierRemoved != null)
		{
			OnModifierRemoved(this);
		}
		Destroy(this);
	}
}
