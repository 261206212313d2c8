// Stand-in for the Unity engine (UnityEngine): Animator with its controller and clips (state only; animation events come from the host or a test).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        public float length { get { return m_Length; } }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return m_AnimationClips ?? new AnimationClip[0]; } }
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }

        [System.NonSerialized] System.Collections.Generic.Dictionary<string, bool> mBools;

        // The parameters set are kept (stand-in: nothing is animated).
        public void Play(string stateName) { }
        public void SetBool(string name, bool value) { (mBools ?? (mBools = new System.Collections.Generic.Dictionary<string, bool>()))[name] = value; }
        public bool GetBool(string name) { bool v; return mBools != null && mBools.TryGetValue(name, out v) && v; }
    }
}
