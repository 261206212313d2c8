/*
 * Slides two screen-wide bars in from the top and bottom edges of the camera view and back out,
 * driven by an iTween value where 0 is off screen and 1 is in place. Awake builds both bars from
 * the fade_layer resource and parks them at their out positions. appear tweens toward 1. disappear
 * tweens from the current fraction back to 0, then raises OnBarDisappeared and destroys both bars
 * and this object.
 */
using System;
using UnityEngine;

public class CinematicBars : MonoBehaviour {
  /// <summary>
  /// Shared by all instances, and set when a tween starts rather than when it ends.
  /// </summary>
  public static bool isShowing = false;

  public Action OnBarAppeared;
  public Action OnBarDisappeared;

  private ColorMesh mTopBar;
  private ColorMesh mBottomBar;

  private Vector3 mTopBarOutPos;
  private Vector3 mTopBarInPos;
  private Vector3 mBottomBarOutPos;
  private Vector3 mBottomBarInPos;

  public float AppearTime = 0.25f;
  public float DisappearTime = 0.5f;

  public Color BarColor = new Color(0f, 0f, 0f, 1f);
  public float BarHeightExtentMultiplier = 0.2f;

  void Awake () {
    this.mTopBar = this.createBar();
    this.mBottomBar = this.createBar();

    tk2dCamera c = tk2dCamera.CameraForLayer(this.mTopBar.gameObject.layer);

    // Each out position puts a bar's center half its scale beyond the screen edge, so the bar sits
    // just off screen. With screen height 10 and bar scale 2, the top bar centers at y 6 and spans
    // 5 to 7. The in positions move it half its scale inward, to y 5, so half the bar shows.
    this.mTopBarOutPos = new Vector3(0f, (c.ScreenExtents.height + this.mTopBar.transform.localScale.y) * 0.5f, 2f);
    this.mBottomBarOutPos = new Vector3(0f, (-c.ScreenExtents.height - this.mTopBar.transform.localScale.y) * 0.5f, 2f);
    // Offsets are relative to the camera, so the camera position is added to get world positions.
    this.mTopBarOutPos += c.transform.position;
    this.mBottomBarOutPos += c.transform.position;

    this.mTopBarInPos = this.mTopBarOutPos;
    this.mTopBarInPos.y -= this.mTopBar.transform.localScale.y * 0.5f;

    this.mBottomBarInPos = this.mBottomBarOutPos;
    this.mBottomBarInPos.y += this.mBottomBar.transform.localScale.y * 0.5f;

    this.mTopBar.transform.position = this.mTopBarOutPos;
    this.mBottomBar.transform.position = this.mBottomBarOutPos;
  }

  void OnDestroy () {
    // Stops running tweens so no setValue or completion message arrives after destruction.
    iTween.Stop(this.gameObject);
  }

  private ColorMesh createBar() {
    GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("fade_layer"));
    tk2dCamera c = tk2dCamera.CameraForLayer(go.layer);
    go.transform.localScale = new Vector3(c.ScreenExtents.width, c.ScreenExtents.height * this.BarHeightExtentMultiplier, 1f);

    ColorMesh cm = go.GetComponent<ColorMesh>();
    cm._color = this.BarColor;
    cm.updateColors();

    return cm;
  }

  /// <summary>
  /// Called by iTween through the onupdate name; moves both bars linearly between out (0) and in
  /// (1).
  /// </summary>
  private void setValue(float value) {
    this.mTopBar.transform.position = this.mTopBarOutPos + (this.mTopBarInPos - this.mTopBarOutPos) * value;
    this.mBottomBar.transform.position = this.mBottomBarOutPos + (this.mBottomBarInPos - this.mBottomBarOutPos) * value;
  }

  public void appear() {
    iTween.Stop(this.gameObject);

    iTween.ValueTo(this.gameObject, iTween.Hash(
      "time", this.AppearTime,
      "from", 0f,
      "to", 1f,
      "onupdate", "setValue",
      "easetype", iTween.EaseType.easeOutSine,
      "oncomplete", "onAppeared",
      "onCompleteTarget", this.gameObject
    ));

    isShowing = true;
  }

  public void disappear() {
    iTween.Stop(this.gameObject);

    // Fraction of the way in, measured on the top bar, e.g. 0.5 if appear was halfway done. The
    // tween starts from there and its time is scaled by it, so reversing midway neither jumps nor
    // slows down.
    float f = (this.mTopBar.transform.position - this.mTopBarOutPos).magnitude / (this.mTopBarInPos - this.mTopBarOutPos).magnitude;

    iTween.ValueTo(this.gameObject, iTween.Hash(
      "time", f * this.DisappearTime,
      "from", f,
      "to", 0f,
      "onupdate", "setValue",
      "easetype", iTween.EaseType.easeInSine,
      "oncomplete", "onDisappeared",
      "onCompleteTarget", this.gameObject
    ));

    isShowing = false;
  }

  private void onAppeared() {
    if (this.OnBarAppeared != null) {
      this.OnBarAppeared();
    }
  }

  private void onDisappeared() {
    if (this.OnBarDisappeared != null) {
      this.OnBarDisappeared();
    }

    // The bars are created without a parent, so they must be destroyed separately from this
    // object.
    GameObject.Destroy(this.mTopBar.gameObject);
    GameObject.Destroy(this.mBottomBar.gameObject);
    GameObject.Destroy(this.gameObject);
  }
}
