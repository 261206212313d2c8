// Stand-in for the Unity engine (UnityEngine.Assertions): the files import the namespace but call no assertion, so Assert stays empty.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
