/*
 * Switches particle effects on contact: any collider not on the Ground layer keeps a countdown
 * topped up to TimeOut. Dynamic particles are played when contact resumes after the countdown has
 * run out. fixedUpdate drains the countdown and toggles emission of the static-on and static-off
 * sets.
 */
using UnityEngine;

public class ParticlesTrigger : UpdatableObject {

	public ParticleSystem[] _staticOnParticles;
	public ParticleSystem[] _staticOffParticles;
	public ParticleSystem[] _dynamicParticles;
	public float TimeOut = 0.5f;
	 
	private float mTimeLeft;
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
		
		foreach(ParticleSystem particles in _dynamicParticles)
		{
			particles.Stop(true);
		}
	}
	
	void OnTriggerStay2D(Collider2D collider) {
		if(collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
		{
			if(mTimeLeft <= 0.0f)
			{
				foreach(ParticleSystem particles in _dynamicParticles)
				{
					particles.Play(true);
				}
			}
			
			// With TimeOut 0.5, static-on particles keep emitting for half a second after the last
			// contact, then the static-off set takes over.
			mTimeLeft = TimeOut;
		}
	}
	
	public override void fixedUpdate() {
		mTimeLeft = Mathf.Max(0.0f, mTimeLeft - Time.deltaTime);

		foreach(ParticleSystem particles in _staticOnParticles)
		{
			particles.enableEmission = mTimeLeft > 0.0f;
		}
		foreach(ParticleSystem particles in _staticOffParticles)
		{
			particles.enableEmission = mTimeLeft <= 0.0f;
		}
	}

	public override bool shouldDestroy() {
		return false;
	}
}
