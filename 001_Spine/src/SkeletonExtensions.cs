/// <summary>
/// Declares a SkeletonRenderer callback type and an interface exposing three such events plus
/// LateUpdate.
/// </summary>
public delegate void UpdateBonesDelegate (SkeletonRenderer skeletonRenderer);

public interface ISkeletonAnimation {
	event UpdateBonesDelegate UpdateLocal;
	event UpdateBonesDelegate UpdateWorld;
	event UpdateBonesDelegate UpdateComplete;
	void LateUpdate();
}
