/*
 * Plays a boss title animation centered on the UI camera and uses slot alpha to show only the
 * artwork for the current players and the configured boss. init runs once, from Start or show; it
 * anchors the object, looks up the appear and disappear animations and subscribes to the Spine
 * callbacks. show then recomputes the player combination and resolves slot names, and leave starts
 * the disappear animation. Animation completions move mTextState forward: the end of appear
 * notifies listeners, and the end of disappear makes shouldDestroy return true.
 */
using Spine;
using System;
using UnityEngine;

public class BossText : UpdatableObject {
  /// <summary>
  /// setAnimation indexes mAnimations by this enum's value, and init passes the names to
  /// fillAnimations in this order, so reordering the values changes which animation plays.
  /// </summary>
  private enum AnimationType {
    Appear,
    Disappear
  }

  /// <summary>
  /// Values index _playerSlots, and getPlayersType needs each two-player value to follow its
  /// one-player value: Kate (0) + 1 is Kate_Bob (1), and Bob (2) + 1 is Bob_Kate (3).
  /// </summary>
  private enum PlayerType {
    Kate,
    Kate_Bob,
    Bob,
    Bob_Kate
  }

  /// <summary>
  /// The value of _bossType is the index of the only boss slot left visible.
  /// </summary>
  public enum BossType {
    MotherRoll,
    SwampKing,
    TempleBoss,
    Guardian,
    Feromonas,
    Venom
  }

  private enum TextState {
    Idle,
    Appearing,
    Waiting,
    Leaving,
    Left
  }

  public Action<BossText> OnBossTextShowing;

  // serialized fields
  public SkeletonAnimation _animation;
  public BossType _bossType;
  public string[] _playerSlots;
  public string[] _bossSlots;
  public ScriptTrigger _onBossTextShowingTrigger;

  // private fields
  private Spine.Animation[] mAnimations;
  private Slot[] mBossSlots;
  private Slot[] mPlayerSlots;

  private TextState mTextState;
  private PlayerType mPlayersType;
  private bool mCalledInit;

  // Use this for initialization
  protected override void Start () {
    this.init();
    base.Start();
  }

  private void init () {
    // Start and show both call init; without this guard a second anchor object would be created
    // and every callback would be subscribed twice.
    if (this.mCalledInit) {
      return;
    }

    tk2dCamera c = GameController.getInstance()._UICamera.GetComponent<tk2dCamera>();

    // A camera anchor at the middle of the UI camera keeps the text centered on screen.
    GameObject go = new GameObject();
    go.transform.parent = c.transform;
    go.transform.localPosition = Vector3.zero;

    tk2dCameraAnchor tk2dOffsetAnchor = go.AddComponent<tk2dCameraAnchor>();
    tk2dOffsetAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
    tk2dOffsetAnchor.AnchorCamera = c.GetComponent<Camera>();
    tk2dOffsetAnchor.ForceUpdateTransform();

    this.transform.parent = go.transform;
    this.transform.localPosition = new Vector3(0f, 0f, 10f);

    this.mTextState = TextState.Idle;

    string[] names = System.Enum.GetNames(typeof(AnimationType));

    // Lowercasing gives "appear" and "disappear", the animation names looked up in the skeleton
    // data.
    for (int i = names.Length - 1; i >= 0; --i) {
      names[i] = names[i].ToLower();
    }

    SpineUtils.fillAnimations(names, ref this.mAnimations, this._animation.state.Data.SkeletonData);

    this._animation.state.Complete += this.onAnimationComplete;
    this._animation.UpdateWorld += this.onSkeletonUpdate;
    this._animation.state.Event += this.onAnimationEvent;

    this.mCalledInit = true;
  }

  /// <summary>
  /// Zero players gives Bob. Otherwise the first player's character picks the base value and a
  /// second player adds one, so Kate first with two players gives Kate_Bob. Character types other
  /// than Bob and Kate also start from Bob.
  /// </summary>
  private PlayerType getPlayersType() {
    var players = PlayerManager.getInstance().getPlayerList();
    int playersCount = players.Count;

    if (playersCount <= 0) {
      return PlayerType.Bob;
    }

    PlayerType type = PlayerType.Bob;

    switch (players[0].getPlayerCharacterType()) {
      case PlayerManager.PlayerCharacterType.Bob:
        type = PlayerType.Bob;
        break;

      case PlayerManager.PlayerCharacterType.Kate:
        type = PlayerType.Kate;
        break;
    }

    if (playersCount > 1) {
      type++;
    }

    return type;
  }

  /// <summary>
  /// Runs on every show, so a change in players since the last show is picked up.
  /// </summary>
  private void restart() {
    this.mPlayersType = this.getPlayersType();

    int count = this._playerSlots.Length;
    this.mPlayerSlots = new Slot[count];

    for (int i = 0; i < count; ++i) {
      this.mPlayerSlots[i] = this._animation.skeleton.FindSlot(this._playerSlots[i]);
    }

    count = this._bossSlots.Length;
    this.mBossSlots = new Slot[count];

    for (int i = 0; i < count; ++i) {
      this.mBossSlots[i] = this._animation.skeleton.FindSlot(this._bossSlots[i]);
    }
  }

  public override void fixedUpdate () {
  }

  public void show() {
    this.init();
    this.restart();

    // Set before the animation starts so onAnimationComplete sees Appearing when it ends.
    this.mTextState = TextState.Appearing;

    this.setAnimation(AnimationType.Appear);
  }

  public void leave() {
    this.mTextState = TextState.Leaving;

    this.setAnimation(AnimationType.Disappear);
  }

  /// <summary>
  /// Plays on track 0 without looping and resets to the setup pose so nothing from the previous
  /// animation carries over. A zero-time update then applies the new animation.
  /// </summary>
  private void setAnimation(AnimationType animation) {
    Spine.Animation a = this.mAnimations[(int)animation];

    this._animation.state.SetAnimation(0, a, false);
    this._animation.skeleton.SetToSetupPose();
    this._animation.Update(0f);
  }

  /// <summary>
  /// Called on each skeleton world update, after the animation has set slot colors, so these alphas
  /// take effect: 1 for the matching slot, 0 for the rest. Does nothing until restart has filled
  /// both arrays.
  /// </summary>
  private void onSkeletonUpdate(SkeletonRenderer skeletonRenderer) {
    if (this.mPlayerSlots != null && this.mBossSlots != null) {
      for (int i = this.mPlayerSlots.Length - 1; i >= 0; --i) {
        this.mPlayerSlots[i].A = i == (int)this.mPlayersType ? 1f : 0f;
      }

      for (int i = this.mBossSlots.Length - 1; i >= 0; --i) {
        this.mBossSlots[i].A = i == (int)this._bossType ? 1f : 0f;
      }
    }
  }

  /// <summary>
  /// Completions in any other state are ignored, so text in the Waiting state stays until leave is
  /// called.
  /// </summary>
  private void onAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
    switch (this.mTextState) {
      case TextState.Appearing:
        if (this.OnBossTextShowing != null) {
          this.OnBossTextShowing(this);
        }

        if (this._onBossTextShowingTrigger != null) {
          this._onBossTextShowingTrigger.trigger();
        }

        this.mTextState = TextState.Waiting;
        break;

      case TextState.Leaving:
        this.mTextState = TextState.Left;
        break;
    }
  }

  private void onAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
  }

  public override bool shouldDestroy () {
    return this.mTextState == TextState.Left;
  }
}
