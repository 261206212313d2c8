// Replaces the Spine runtime: its Unity components (spine-unity), SkeletonRenderer and SkeletonAnimation.
using System;
using UnityEngine;
using Spine;

// The project's additions (setOverrideRatio/setOverrideAlpha) set its shader values on the material.
[RequireComponent(typeof(MeshRenderer))]
public class SkeletonRenderer : MonoBehaviour {
	[NonSerialized] public Skeleton skeleton;

	public virtual void Awake () {
		Reset();
	}

	// The skeleton data asset is missing art: every renderer gets a blank placeholder data.
	public virtual void Reset () {
		skeleton = new Skeleton(new SkeletonData());
	}

	public void setOverrideRatio (float value) {
		GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
	}

	public void setOverrideAlpha (float value) {
		GetComponent<Renderer>().material.SetFloat("alpha", value);
	}
}

public class SkeletonAnimation : SkeletonRenderer {
	public float timeScale = 1;
	public bool loop;
	[NonSerialized] public Spine.AnimationState state;
	[SerializeField] private string _animationName; // the animation it starts with (prefab)

	public event UpdateBonesDelegate UpdateLocal, UpdateWorld, UpdateComplete;

	public override void Reset () {
		base.Reset();
		state = new Spine.AnimationState(new AnimationStateData(skeleton.data));
		if (!string.IsNullOrEmpty(_animationName)) {
			state.SetAnimation(0, _animationName, loop);
			Update(0);
		}
	}

	public virtual void Update () {
		Update(Time.deltaTime);
	}

	public virtual void Update (float deltaTime) {
		deltaTime *= timeScale;
		state.Update(deltaTime);
		state.Apply(skeleton);
		if (UpdateLocal != null) UpdateLocal(this);
		skeleton.UpdateWorldTransform();
		if (UpdateWorld != null) {
			UpdateWorld(this);
			skeleton.UpdateWorldTransform();
		}
		if (UpdateComplete != null) UpdateComplete(this);
	}
}

// PlatformStretch.cs imports spine-unity's later namespace; the components here stay global, as the other files use them.
namespace Spine.Unity { }
