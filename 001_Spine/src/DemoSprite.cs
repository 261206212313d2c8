/*
 * Shows a sprite after a delay while pausing the game, and on a button press returns to the main
 * menu with a reset save. appear starts the countdown. Update then steps through Waiting, Showing
 * and WaitingForInput, and leave starts the scene change.
 */
using UnityEngine;

public class DemoSprite : MonoBehaviour {
  private enum State {
    Disabled,
    Waiting,
    Showing,
    WaitingForInput,
    Leaving
  }

  private State mState;
  private float mTimePassed;

  public float DelayBeforeShow = 4f;
  public float FadeInDuration = 0.5f;
  public float FadeOutDuration = 0.25f;
  public float MinimumShowTime = 2f;

  /// <summary>
  /// Stays hidden until appear is called; the Disabled state ignores updates.
  /// </summary>
  void Start () {
    this.setAlpha(0f);
    this.mState = State.Disabled;
  }

  /// <summary>
  /// Calling this again restarts the delay from zero.
  /// </summary>
  public void appear() {
    this.mState = State.Waiting;
    this.mTimePassed = 0f;
  }
  
  // Update is called once per frame
  void Update () {
    switch (this.mState) {
      case State.Waiting:
        // Timing uses tk2dUITime rather than the scaled game clock, because reaching the delay
        // sets Time.timeScale to 0.
        this.mTimePassed += tk2dUITime.deltaTime;

        if (this.mTimePassed >= this.DelayBeforeShow) {
          Time.timeScale = 0f;

          GameController.getInstance().pause();
          tk2dUIAudioManager.Instance.PauseAllSounds();

          // Reset so Showing counts from the start of the fade, which means MinimumShowTime
          // includes the fade-in.
          this.mTimePassed = 0f;
          this.show();
        }
        break;

      case State.Showing:
        this.mTimePassed += tk2dUITime.deltaTime;

        if (this.mTimePassed >= this.MinimumShowTime) {
          this.mState = State.WaitingForInput;
        }
        break;

      case State.WaitingForInput:
        if (this.checkAnyKey()) {
          this.leave();
        }
        break;

      case State.Leaving:
        break;
    }
  }

  private bool checkAnyKey() {
    InputManager im = InputManager.getInstance();

    return im.getButtonDown(ButtonType.Fire) ||
           im.getButtonDown(ButtonType.MenuYes) ||
           im.getButtonDown(ButtonType.StoreBack) ||
           im.getButtonDown(ButtonType.PauseBack) ||
           im.getButtonDown(ButtonType.Menu);
  }

  private void setAlpha(float alpha) {
    Color c = this.GetComponent<Renderer>().material.color;
    c.a = alpha;
    this.GetComponent<Renderer>().material.color = c;
  }

  private void show() {
    iTween.Stop(this.gameObject);
    // The fade ignores time scale because the game clock was just frozen; it starts from the
    // current alpha.
    iTween.ValueTo(this.gameObject,
      iTween.Hash(
        "time", this.FadeInDuration,
        "from", this.GetComponent<Renderer>().material.color.a,
        "easetype", iTween.EaseType.easeInOutSine,
        "ignoretimescale", true,
        "to", 1f,
        "onupdate", "setAlpha"
      )
    );
    this.mState = State.Showing;
  }

  /// <summary>
  /// Clears the save, then releases and re-obtains the spawn manager before moving it to its
  /// initial spawn point and resetting lives.
  /// </summary>
  private void resetSave() {
    SaveManager.getInstance().reset();
    SpawnManager.release();

    SpawnManager sm = SpawnManager.getInstance();
    sm.setSpawnPointId(sm.getInitialSpawnPointId());
    sm.resetPlayersLives();
  }

  private void leave() {
    iTween.Stop(this.gameObject);
    this.mState = State.Leaving;

    // Clears the sounds that were paused when the sprite appeared before the scene changes.
    tk2dUIAudioManager.Instance.ClearPausedSounds();

    LogManager.getInstance().onGameLeft();
    this.resetSave();
    SceneFadeTransition.transitionTo("mainmenu", false);
  }

  private void onFadeOutDone() {
    GameObject.Destroy(this.gameObject);
  }
}
