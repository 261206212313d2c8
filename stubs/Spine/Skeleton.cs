// Replaces the Spine runtime: skeleton data, Skeleton, Bone (world transform composed from parents), Slot, Skin.
using System;
using System.Collections.Generic;

namespace Spine {
	// The art is missing, so the data is a blank placeholder: it answers any bone, slot, skin or
	// animation name with a new one at rest (bones and slots hang off "root", animations have
	// duration 0 and no keys), kept so that a name always gives the same object.
	public class SkeletonData {
		internal List<BoneData> bones = new List<BoneData> { new BoneData("root", null) };
		internal List<SlotData> slots = new List<SlotData>();
		internal List<Skin> skins = new List<Skin>();
		internal List<Animation> animations = new List<Animation>();

		public BoneData FindBone (string boneName) {
			BoneData found = bones.Find(b => b.name == boneName);
			if (found == null) bones.Add(found = new BoneData(boneName, bones[0]));
			return found;
		}

		public SlotData FindSlot (string slotName) {
			SlotData found = slots.Find(s => s.name == slotName);
			if (found == null) slots.Add(found = new SlotData(slotName, bones[0]));
			return found;
		}

		public Skin FindSkin (string skinName) {
			Skin found = skins.Find(s => s.name == skinName);
			if (found == null) skins.Add(found = new Skin(skinName));
			return found;
		}

		public Animation FindAnimation (string animationName) {
			Animation found = animations.Find(a => a.name == animationName);
			if (found == null) animations.Add(found = new Animation(animationName, new List<Timeline>(), 0));
			return found;
		}
	}

	public class BoneData {
		internal string name;
		internal BoneData parent;

		public BoneData (string name, BoneData parent) {
			this.name = name;
			this.parent = parent;
		}
	}

	public class SlotData {
		internal string name;
		internal BoneData boneData;

		public SlotData (string name, BoneData boneData) {
			this.name = name;
			this.boneData = boneData;
		}
	}

	public class Skin {
		internal string name;

		public Skin (string name) { this.name = name; }
	}

	public class Skeleton {
		internal SkeletonData data;
		internal List<Bone> bones = new List<Bone>();
		internal List<Slot> slots = new List<Slot>();
		internal Skin skin;
		internal float r = 1, g = 1, b = 1, a = 1;

		public Skeleton (SkeletonData data) {
			this.data = data;
			foreach (BoneData boneData in data.bones) AddBone(boneData);
			foreach (SlotData slotData in data.slots) AddSlot(slotData);
		}

		public List<Bone> Bones { get { return bones; } }
		public List<Slot> Slots { get { return slots; } }
		public float R { get { return r; } set { r = value; } }
		public float G { get { return g; } set { g = value; } }
		public float B { get { return b; } set { b = value; } }
		public float A { get { return a; } set { a = value; } }

		private Bone AddBone (BoneData boneData) {
			Bone bone = new Bone(boneData, this, boneData.parent == null ? null : FindBone(boneData.parent.name));
			bones.Add(bone);
			return bone;
		}

		private Slot AddSlot (SlotData slotData) {
			Slot slot = new Slot(slotData, FindBone(slotData.boneData.name));
			slots.Add(slot);
			return slot;
		}

		// Bones come parents first, so each world transform is composed from an updated parent.
		public void UpdateWorldTransform () {
			foreach (Bone bone in bones) bone.UpdateWorldTransform();
		}

		public void SetToSetupPose () {
			foreach (Bone bone in bones) bone.SetToSetupPose();
			foreach (Slot slot in slots) slot.SetToSetupPose();
		}

		public Bone FindBone (string boneName) {
			if (boneName == null) throw new ArgumentNullException("boneName");
			return bones.Find(b => b.data.name == boneName) ?? AddBone(data.FindBone(boneName));
		}

		public Slot FindSlot (string slotName) {
			if (slotName == null) throw new ArgumentNullException("slotName");
			return slots.Find(s => s.data.name == slotName) ?? AddSlot(data.FindSlot(slotName));
		}

		public void SetSkin (string skinName) {
			skin = data.FindSkin(skinName);
		}
	}

	public class Bone {
		internal BoneData data;
		internal Bone parent;
		internal float x, y, rotation, scaleX, scaleY;
		internal float m00, m01, m10, m11, worldX, worldY, worldRotation, worldScaleX, worldScaleY;

		public Bone (BoneData data, Skeleton skeleton, Bone parent) {
			this.data = data;
			this.parent = parent;
			SetToSetupPose();
			UpdateWorldTransform();
		}

		public Bone Parent { get { return parent; } }
		public float Rotation { get { return rotation; } set { rotation = value; } }
		public float ScaleX { get { return scaleX; } set { scaleX = value; } }
		public float ScaleY { get { return scaleY; } set { scaleY = value; } }
		public float WorldX { get { return worldX; } }
		public float WorldY { get { return worldY; } }
		public float WorldRotation { get { return worldRotation; } }
		public float WorldScaleX { get { return worldScaleX; } }
		public float WorldScaleY { get { return worldScaleY; } }

		public void UpdateWorldTransform () {
			if (parent != null) {
				worldX = x * parent.m00 + y * parent.m01 + parent.worldX;
				worldY = x * parent.m10 + y * parent.m11 + parent.worldY;
				worldScaleX = parent.worldScaleX * scaleX;
				worldScaleY = parent.worldScaleY * scaleY;
				worldRotation = parent.worldRotation + rotation;
			} else {
				worldX = x;
				worldY = y;
				worldScaleX = scaleX;
				worldScaleY = scaleY;
				worldRotation = rotation;
			}
			double radians = worldRotation * Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			m00 = cos * worldScaleX;
			m01 = -sin * worldScaleY;
			m10 = sin * worldScaleX;
			m11 = cos * worldScaleY;
		}

		// The placeholder data's setup pose is the rest pose.
		public void SetToSetupPose () {
			x = y = rotation = 0;
			scaleX = scaleY = 1;
		}
	}

	public class Slot {
		internal SlotData data;
		internal Bone bone;
		internal float a;
		internal Attachment attachment;

		public Slot (SlotData data, Bone bone) {
			this.data = data;
			this.bone = bone;
			SetToSetupPose();
		}

		public Bone Bone { get { return bone; } }
		public float A { get { return a; } set { a = value; } }
		public Attachment Attachment { get { return attachment; } set { attachment = value; } }

		// The placeholder data's setup alpha is 1 and it names no setup attachment: whatever
		// was put on the slot (nothing, or what a test attached) stands for it and is kept.
		public void SetToSetupPose () {
			a = 1;
		}
	}
}
