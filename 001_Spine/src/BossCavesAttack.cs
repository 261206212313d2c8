/*
 * Drives a timed, repeatable attack cycle for the caves boss. startAttack picks a random start
 * delay and a repeat count. fixedUpdate then counts through WaitingBeforeAttack, Attacking and
 * WaitingAfterAttack, and back to Idle. A subclass starts one attack in startAttacking and must
 * call onAttackFinished when it ends. That call either loops back to WaitingBeforeAttack with a
 * between-attacks delay or starts the final wait. isAttacking stays true until that final wait
 * expires.
 */
using UnityEngine;

public abstract class BossCavesAttack : UpdatableObject
{
	protected enum AttackState
	{
		Idle,
		WaitingBeforeAttack,
		Attacking,
		WaitingAfterAttack
	}
	
	public float _minTimeBeforeAttack;
	public float _maxTimeBeforeAttack;
	public float _minTimeBetweenAttacks;
	public float _maxTimeBetweenAttacks;
	public float _minTimeAfterAttack;
	public float _maxTimeAfterAttack;
	public int _minAttackCount;
	public int _maxAttackCount;
	
	public BossCaves _boss;
	
	protected AttackState mAttackState;
	
	protected float mTimeLeft;
	protected int mAttackCountLeft;
	
	protected override void Awake()
	{
		base.Awake();
		mAttackState = AttackState.Idle;
	}
	
	public virtual void startAttack()
	{
		mTimeLeft = Random.Range(_minTimeBeforeAttack, _maxTimeBeforeAttack);
		mAttackState = AttackState.WaitingBeforeAttack;
		// The integer overload of Random.Range excludes the maximum, so min 2 and max 4 give
		// either 2 or 3.
		mAttackCountLeft = Random.Range(_minAttackCount, _maxAttackCount);
	}

	public virtual void stopAttack()
	{
		mAttackState = AttackState.Idle;
	}
	
	public virtual bool isAttacking()
	{
		return (mAttackState != AttackState.Idle);
	}
	
	public override void fixedUpdate()
	{
		switch (mAttackState)
		{
			case AttackState.Idle:
				break;
			
			case AttackState.WaitingBeforeAttack:
				mTimeLeft -= Time.deltaTime;
				if (mTimeLeft <= 0f)
				{
					mAttackState = AttackState.Attacking;
					startAttacking();
				}
				break;
			
			case AttackState.Attacking:
				updateAttacking();
				break;
			
			case AttackState.WaitingAfterAttack:
				mTimeLeft -= Time.deltaTime;
				if (mTimeLeft <= 0f)
					mAttackState = AttackState.Idle;
				break;
		}
	}
	
	protected abstract void startAttacking();
	
	protected abstract void updateAttacking();
	
	protected virtual void onAttackFinished()
	{
		// The count is pre-decremented. With 3 repeats, the first two attacks lead to a
		// between-attacks wait and the third leads to the after-attack wait. A count of 0 or 1
		// still runs one attack, because startAttacking fires regardless of the count.
		if (--mAttackCountLeft > 0)
		{
			mTimeLeft = Random.Range(_minTimeBetweenAttacks, _maxTimeBetweenAttacks);
			mAttackState = AttackState.WaitingBeforeAttack;
		}
		else
		{
			mTimeLeft = Random.Range(_minTimeAfterAttack, _maxTimeAfterAttack);
			mAttackState = AttackState.WaitingAfterAttack;
		}
	}
	
	public override bool shouldDestroy()
	{
		return false;
	}
}
