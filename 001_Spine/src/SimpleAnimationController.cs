/*
 * Scene-side front end for a pool of animation effects: on Start it makes itself the static
 * instance and registers every prefab in _animationPrefabs with the factory, then callers choose
 * an effect by enum value, animation name and position.
 */
using UnityEngine;

public class SimpleAnimationController : MonoBehaviour 
{
	public enum AnimationType
	{
		ScreamFX,
        PlayerJump,
        EnemyMuzzle,
	};

    public GameObject[] _animationPrefabs;

    private static SimpleAnimationController mInstance = null;

    public static SimpleAnimationController getInstance()
    {
        return mInstance;
    }

    void Start()
    {
        mInstance = this;

        SimpleAnimationFactory factory = SimpleAnimationFactory.getInstance();
        foreach (GameObject prefab in _animationPrefabs)
        {
            factory.add(prefab);
        }
    }

    public void playAnimationAt(AnimationType type, string animationName, Vector3 position)
    {
        playAnimationAt(type, animationName, position, 0.0f, 1.0f);
    }

    public void playAnimationAt(AnimationType type, string animationName, Vector3 position, float angle, float scale = 1.0f)
    {
        SimpleAnimationFactory factory = SimpleAnimationFactory.getInstance();
        // The enum value is used directly as the factory index, so _animationPrefabs must follow
        // the enum's order and be the first prefabs added to the factory.
        factory.playAnimationAt((int)type, animationName, position, angle, scale);
    }
}
