/*
 * Lists the four attachment kinds, named in lower case.
 */
namespace Spine {
	public enum AttachmentType {
	    region, boundingbox, mesh, skinnedmesh
	}
}
