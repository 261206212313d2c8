/*
 * Pins a damage-receiving object to one bone of the boss skeleton and hands every hit, scream,
 * call, heal, damage and kill notification straight to the boss, so the eye has no health of its
 * own. Its position is refreshed each time the boss's SkeletonAnimation finishes an update. After
 * burst() it also copies bone scale and rotation, plus the bone's region attachment offset, onto
 * itself and its burst child.
 */
using UnityEngine;
using Spine;

public class BossEye : DamageReceiver 
{
    public Boss001 _boss;
    public string _attachedBone;
    public GameObject _burstObject;

	/// <summary>
	/// Subscribes to the boss skeleton here, so _boss and its render object must be set before
	/// Start. The burst object starts hidden.
	/// </summary>
	protected override void Start () 
    {
        base.Start();
        SkeletonAnimation animation = _boss._renderObject.GetComponent<SkeletonAnimation>();
        animation.UpdateComplete += onUpdatedSkeleton;
        _burstObject.SetActive(false);
	}

    public override bool shouldDestroy()
    {
        return false;
    }

    public override void fixedUpdate()
    {
    }

    public override void attachModifier(Modifier modifier)
    {
    }

    public override void onModifierAttached(Modifier modifier)
    {
    }

    public override bool canAttachModifier()
    {
        return false;
    }


    void onUpdatedSkeleton (SkeletonRenderer skeletonRenderer)
    {
        // Spine world coordinates are relative to the skeleton, so they go into localPosition, and
        // the current z is kept.
        Bone b = skeletonRenderer.skeleton.FindBone(_attachedBone);
        transform.localPosition = new Vector3(b.WorldX, b.WorldY, transform.localPosition.z);

        if (_burstObject.activeSelf)
        {
            // Only the first slot on this bone that holds a RegionAttachment is used. The
            // attachment's offset, scale and rotation are relative to the bone, so they go on the
            // burst child, while the bone's own scale and rotation go on the eye.
            foreach (Slot slot in skeletonRenderer.skeleton.Slots)
            {
                if (slot.Bone != b) continue;
                RegionAttachment region = slot.Attachment as RegionAttachment;
                if (region == null) continue;
                _burstObject.transform.localPosition = new Vector3(region.X, region.Y, 0);
                transform.localScale = new Vector3(b.WorldScaleX, b.WorldScaleY, 1);
                _burstObject.transform.localScale = new Vector3(region.ScaleX, region.ScaleY, 1);
                transform.localEulerAngles = new Vector3(0, 0, b.WorldRotation);
                _burstObject.transform.localEulerAngles = new Vector3(0, 0, region.Rotation);
                break;
            }
        }
    }
   
    public override void onBulletHit(GameObject bulletOwner, Vector3 bulletPosition, int damage, Collider2D collider)
    {
        _boss.onBulletHit(bulletOwner, bulletPosition, damage, collider);
    }

    public override void onBulletHit(Bullet bullet, Collider2D collider)
    {
        _boss.onBulletHit(bullet, collider);
    }

    public override void onScreamReached(PlayerController sender)
    {
        _boss.onScreamReached(sender);
    }

    public override void onHealthGiven(int amount)
    {
        _boss.onHealthGiven(amount);
    }

    public override void onPlayerCallReached(PlayerController sender, bool shake)
    {
        _boss.onPlayerCallReached(sender, shake);
    }

    public override void onHealthTaken(int amount)
    {
        _boss.onHealthTaken(amount);
    }

    public override void kill(KillReason reason)
    {
        _boss.kill(reason);
    }

    public void burst()
    {
        _burstObject.SetActive(true);
        // Syncs right away instead of waiting for the next skeleton update, so the burst object
        // shows in place on its first frame.
        onUpdatedSkeleton(_boss._renderObject.GetComponent<SkeletonAnimation>());
        UpdateManager.getInstance().changeLayer(this, LayerMask.NameToLayer("Dead Body"));
    }
}
