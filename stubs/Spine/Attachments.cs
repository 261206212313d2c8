// Replaces the Spine runtime: attachments, atlas page, and SkeletonBounds (tests on bounding boxes).
using System;
using System.Collections.Generic;

namespace Spine {
	/// <summary>
	/// Empty here, while Spine's AtlasPage carries the page name, texture and size.
	/// </summary>
	public class AtlasPage {
	}

	public abstract class Attachment {
		internal string name;

		public string Name { get { return name; } }
	}

	public class RegionAttachment : Attachment {
		internal float x, y, rotation, scaleX = 1, scaleY = 1, width, height;

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		public float Rotation { get { return rotation; } set { rotation = value; } }
		public float ScaleX { get { return scaleX; } set { scaleX = value; } }
		public float ScaleY { get { return scaleY; } set { scaleY = value; } }
		public float Height { get { return height; } set { height = value; } }

		// The four corners (x,y pairs) of the image placed on the bone, in skeleton space.
		public void ComputeWorldVertices (Bone bone, float[] worldVertices) {
			double radians = rotation * Math.PI / 180;
			float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
			float hw = width / 2 * scaleX, hh = height / 2 * scaleY;
			float[] local = { -hw, -hh, -hw, hh, hw, hh, hw, -hh };
			for (int i = 0; i < 8; i += 2) {
				float lx = local[i] * cos - local[i + 1] * sin + x, ly = local[i] * sin + local[i + 1] * cos + y;
				worldVertices[i] = lx * bone.m00 + ly * bone.m01 + bone.worldX;
				worldVertices[i + 1] = lx * bone.m10 + ly * bone.m11 + bone.worldY;
			}
		}
	}

	public class BoundingBoxAttachment : Attachment {
		// Polygon in the bone's space, as x,y pairs.
		public float[] Vertices { get; set; }

		public void ComputeWorldVertices (Bone bone, float[] worldVertices) {
			float[] vertices = Vertices;
			for (int i = 0; i < vertices.Length; i += 2) {
				float px = vertices[i], py = vertices[i + 1];
				worldVertices[i] = px * bone.m00 + py * bone.m01 + bone.worldX;
				worldVertices[i + 1] = px * bone.m10 + py * bone.m11 + bone.worldY;
			}
		}
	}

	/// <summary>
	/// Empty here, while Spine's mesh attachments carry vertices, UVs and triangles.
	/// </summary>
	public class MeshAttachment : Attachment {
	}

	public class SkinnedMeshAttachment : Attachment {
	}

	/// <summary>
	/// Keeps the boxes and their world polygons in two parallel lists and exposes no bounds
	/// properties or point tests, unlike Spine's SkeletonBounds with MinX, Width and ContainsPoint.
	/// </summary>
	public class SkeletonBounds {
		private List<BoundingBoxAttachment> boundingBoxes = new List<BoundingBoxAttachment>();
		private List<float[]> polygons = new List<float[]>();
		private float minX, minY, maxX, maxY;

		public void Update (Skeleton skeleton, bool updateAabb) {
			boundingBoxes.Clear();
			polygons.Clear();
			foreach (Slot slot in skeleton.slots) {
				BoundingBoxAttachment boundingBox = slot.attachment as BoundingBoxAttachment;
				if (boundingBox == null) continue;
				float[] polygon = new float[boundingBox.Vertices.Length];
				boundingBox.ComputeWorldVertices(slot.bone, polygon);
				boundingBoxes.Add(boundingBox);
				polygons.Add(polygon);
			}
			if (!updateAabb) return;
			minX = minY = float.MaxValue;
			maxX = maxY = float.MinValue;
			foreach (float[] polygon in polygons) {
				for (int i = 0; i < polygon.Length; i += 2) {
					minX = Math.Min(minX, polygon[i]);
					minY = Math.Min(minY, polygon[i + 1]);
					maxX = Math.Max(maxX, polygon[i]);
					maxY = Math.Max(maxY, polygon[i + 1]);
				}
			}
		}

		// True when the segment may cross the bounding boxes' axis-aligned box.
		public bool AabbIntersectsSegment (float x1, float y1, float x2, float y2) {
			if ((x1 <= minX && x2 <= minX) || (y1 <= minY && y2 <= minY) || (x1 >= maxX && x2 >= maxX) || (y1 >= maxY && y2 >= maxY))
				return false;
			float m = (y2 - y1) / (x2 - x1);
			float y = m * (minX - x1) + y1;
			if (y > minY && y < maxY) return true;
			y = m * (maxX - x1) + y1;
			if (y > minY && y < maxY) return true;
			float x = (minY - y1) / m + x1;
			if (x > minX && x < maxX) return true;
			x = (maxY - y1) / m + x1;
			return x > minX && x < maxX;
		}

		// The first bounding box whose polygon the segment crosses, or null.
		public BoundingBoxAttachment IntersectsSegment (float x1, float y1, float x2, float y2) {
			for (int i = 0; i < polygons.Count; i++)
				if (IntersectsSegment(polygons[i], x1, y1, x2, y2)) return boundingBoxes[i];
			return null;
		}

		private static bool IntersectsSegment (float[] vertices, float x1, float y1, float x2, float y2) {
			int nn = vertices.Length;
			float width12 = x1 - x2, height12 = y1 - y2, det1 = x1 * y2 - y1 * x2;
			float x3 = vertices[nn - 2], y3 = vertices[nn - 1];
			for (int ii = 0; ii < nn; ii += 2) {
				float x4 = vertices[ii], y4 = vertices[ii + 1];
				float det2 = x3 * y4 - y3 * x4, width34 = x3 - x4, height34 = y3 - y4;
				float det3 = width12 * height34 - height12 * width34;
				float x = (det1 * width34 - width12 * det2) / det3;
				if (((x >= x3 && x <= x4) || (x >= x4 && x <= x3)) && ((x >= x1 && x <= x2) || (x >= x2 && x <= x1))) {
					float y = (det1 * height34 - height12 * det2) / det3;
					if (((y >= y3 && y <= y4) || (y >= y4 && y <= y3)) && ((y >= y1 && y <= y2) || (y >= y2 && y <= y1))) return true;
				}
				x3 = x4;
				y3 = y4;
			}
			return false;
		}
	}
}
