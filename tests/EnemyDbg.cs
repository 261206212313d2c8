using UnityEngine; using Xunit;
public class EnemyDbg : GameTest {
  class A : MonoBehaviour { public bool flag; public bool atAwake; public int n; void Awake() { atAwake = flag; n++; } }
  [Fact] public void dbg() {
    var go = new GameObject("x"); go.SetActive(false);
    var a = go.AddComponent<A>();
    var c = new GameObject("c"); c.transform.parent = go.transform; c.AddComponent<BoxCollider2D>();
    a.flag = true; go.SetActive(true);
    Assert.True(a.atAwake, "n=" + a.n);
  }
}
