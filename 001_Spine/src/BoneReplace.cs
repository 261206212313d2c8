/*
 * Makes a tk2d sprite follow a Spine bone. This object's transform copies the bone's world
 * position, scale and rotation. The sprite, parented under it by init, takes the region
 * attachment's local offset, scale and rotation. updateTransform has to be called again whenever
 * the skeleton moves.
 */
using UnityEngine;
using Spine;

public class BoneReplace : MonoBehaviour
{
	Skeleton mSkeleton;
	Bone mBone;
	tk2dSprite mSprite;
	public bool _changeSpriteName = true;
	public float _extraSpriteScale = 0.0f;

	public static BoneReplace createBoneReplacement(Skeleton skeleton, Bone bone, tk2dSprite sprite)
	{
		GameObject go = new GameObject();
		BoneReplace replace = go.AddComponent<BoneReplace>();
		replace.init(skeleton, bone, sprite);
		return replace;
	}

	public void init(Skeleton skeleton, Bone bone, tk2dSprite sprite)
	{
		mSkeleton = skeleton;
		mBone = bone;
		mSprite = sprite;
		mSprite.transform.parent = transform;
	}

	public void updateTransform()
	{	
		bool containsBone = false;
		// Only the first slot on this bone that holds a region attachment is used; other
		// attachment types are skipped.
		foreach (Slot slot in mSkeleton.Slots)
		{
			if (slot.Bone != mBone)
				continue;
			
			RegionAttachment ra = slot.Attachment as RegionAttachment;
			if (ra == null)
				continue;

			if (_changeSpriteName)
			{
				mSprite.SetSprite(ra.Name);
			}

			transform.localPosition = new Vector3(mBone.WorldX, mBone.WorldY, transform.localPosition.z);
			mSprite.transform.localPosition = new Vector3(ra.X, ra.Y, 0);

			transform.localScale = new Vector3(mBone.WorldScaleX, mBone.WorldScaleY, 1);
			mSprite.transform.localScale = new Vector3(ra.ScaleX + _extraSpriteScale, ra.ScaleY + _extraSpriteScale, 1);

			transform.localEulerAngles = new Vector3(0, 0, mBone.WorldRotation);
			mSprite.transform.localEulerAngles = new Vector3(0, 0, ra.Rotation);

			containsBone = true;
			break;
		}
		// The object is hidden when no such slot is found and shown again once one is.
		gameObject.SetActive(containsBone);
	}

	public void updateOverrideRatio(float value)
	{
		mSprite.GetComponent<Renderer>().material.SetFloat("_OverrideRatio", value);
	}
}
