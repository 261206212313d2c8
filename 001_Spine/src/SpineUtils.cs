/*
 * Helpers over a Spine skeleton: look up animations by name, measure the world-space box of the
 * region image on one or several bones, and start an animation with an optional immediate pose
 * update. For bounds, getRegionForBone finds a bone's region and getBoundsForRegion boxes that
 * region's four corners.
 */
using UnityEngine;
using Spine;

public static class SpineUtils
{
    /// <summary>
    /// Always replaces the array with a new one of matching length; a name that is not found is
    /// logged and its entry left null.
    /// </summary>
    public static void fillAnimations(string[] animationNames, ref global::Spine.Animation[] animations, SkeletonData skeletonData)
    {
        animations = new global::Spine.Animation[animationNames.Length];
        for (int i = animationNames.Length - 1; i >= 0; --i)
        {
            global::Spine.Animation animation = skeletonData.FindAnimation(animationNames[i]);
            if (animation == null)
            {
                Debug.LogError("animation \"" + animationNames[i] + "\" not found");
            }
            animations[i] = animation;
        }
    }

    public static RegionAttachment getRegionForBone(Skeleton skeleton, Bone bone)
    {
        // Returns the first region in the skeleton's slot order among slots on this bone, skipping
        // other attachment types.
        foreach (Slot slot in skeleton.Slots)
        {
            if (slot.Bone != bone) continue;

            RegionAttachment region = slot.Attachment as RegionAttachment;
            if (region != null)
            {
                return region;
            }
        }

        return null;
    }

    public static Bounds getBoundsForRegion(Bone bone, RegionAttachment region)
    {
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        float[] vertices = new float[8];
        // The eight floats are four corner x,y pairs, so the loop steps by two; the result has
        // zero z.
        region.ComputeWorldVertices(bone, vertices);

        for (int j = 0; j < 8; j += 2)
        {
            min.x = Mathf.Min(min.x, vertices[j]);
            min.y = Mathf.Min(min.y, vertices[j + 1]);
            max.x = Mathf.Max(max.x, vertices[j]);
            max.y = Mathf.Max(max.y, vertices[j + 1]);
        }

        Bounds bounds = new Bounds();
        bounds.SetMinMax(min, max);

        return bounds;
    }

    public static Bounds getBounds(Skeleton skeleton, Bone bone)
    {
        RegionAttachment region = SpineUtils.getRegionForBone(skeleton, bone);
        if(region == null)
        {
            // An empty Bounds, centred at the origin with zero size, when the bone has no region.
            return new Bounds();
        }

        return SpineUtils.getBoundsForRegion(bone, region);
    }

    public static Bounds getBounds(Skeleton skeleton, Bone[] bones)
    {
        RegionAttachment region;
        Bounds b = new Bounds();
        bool found = false;

        int length = bones.Length;
        for (int i = 0; i < length; i++)
        {
            region = SpineUtils.getRegionForBone(skeleton, bones[i]);
            if (region == null)
            {
                continue;
            }

            // The first region seeds the box instead of being encapsulated into the default one,
            // which would pull in the origin; with no regions the result stays empty.
            if (!found)
            {
                b = SpineUtils.getBoundsForRegion(bones[i], region);
                found = true;
            }
            else
            {
                b.Encapsulate(SpineUtils.getBoundsForRegion(bones[i], region));
            }
        }

        return b;
    }

    public static void setAnimation(SkeletonAnimation skeletonAnimation, int trackIndex, global::Spine.Animation anim, bool loop, float time = 0f, bool setupPose = true, bool localUpdate = false)
    {
        skeletonAnimation.state.SetAnimation(trackIndex, anim, loop);
        if (setupPose)
        {
            skeletonAnimation.skeleton.SetToSetupPose();
        }

        // A local update advances the state, applies it to the skeleton, then recomputes world
        // transforms from the new local pose; otherwise the component's own Update does this work.
        if (localUpdate)
        {
            skeletonAnimation.state.Update(time);
            skeletonAnimation.state.Apply(skeletonAnimation.skeleton);
            skeletonAnimation.skeleton.UpdateWorldTransform();
        }
        else
        {
            skeletonAnimation.Update(time);
        }
    }
}
