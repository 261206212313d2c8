/*
 * Turns chat commands into simulated button presses and axis values for the player. update parses
 * the chat's new lines into buffered commands and counts down button and axis timers by
 * Time.deltaTime. It then applies each buffered command whose button or axis is not still active.
 * A button reads as pressed while its timer is above zero, and an axis keeps its value until its
 * timer runs out, then returns to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TwitchInputManager : InputManager {
  /// <summary>
  /// Entries in mCommandMapping act as templates. parseCommand copies them so that setting keep on
  /// a buffered command does not change the mapping.
  /// </summary>
  private class CommandInfo {
    public CommandType type;
    public ButtonType button;
    public AxisType axis;
    public float value;
    public float timeout;
    public bool keep;

    public CommandInfo() {
    }

    public CommandInfo(CommandInfo other) {
      this.type = other.type;
      this.button = other.button;
      this.axis = other.axis;
      this.value = other.value;
      this.timeout = other.timeout;
      this.keep = other.keep;
    }
  }

  private enum CommandType {
    Button,
    Axis,
    Aim
  }

  /// <summary>
  /// Durations in seconds, counted down by Time.deltaTime.
  /// </summary>
  private const float ButtonPressTime = 0.1f;
  private const float ButtonLongPressTime = 0.8f;
  private const float AxisKeepTime = 0.5f;

  /// <summary>
  /// Indexed by (int)ButtonType and sized from the enum's name count, so the enum values must run
  /// from 0 without gaps.
  /// </summary>
  private float[] mButtonTimeOut;
  private float[] mAxisValue;
  private float[] mAxisTimeOut;

  private Dictionary<string, CommandInfo> mCommandMapping;
  private List<CommandInfo> mCommandBuffer;

  public TwitchInputManager() {
    this.init();
  }

  private void addCommandMapping(string key, CommandType type, ButtonType button, AxisType axis, float value, float timeout) {
    CommandInfo ci = new CommandInfo();

    ci.type = type;
    ci.button = button;
    ci.axis = axis;
    ci.value = value;
    ci.timeout = timeout;

    // A repeated key overwrites the earlier mapping.
    this.mCommandMapping[key] = ci;
  }

  private void addButtonMapping(string key, ButtonType button, float timeout = ButtonPressTime) {
    // Button commands read only button and timeout; the axis and value are ignored.
    this.addCommandMapping(key, CommandType.Button, button, AxisType.Aim_Horizontal, 0f, timeout);
  }

  private void addAxisMapping(string key, AxisType axis, float value, float timeout = AxisKeepTime) {
    this.addCommandMapping(key, CommandType.Axis, ButtonType.Change, axis, value, timeout);
  }

  protected override void init() {
    this.mCommandMapping = new Dictionary<string, CommandInfo>();
    this.mCommandBuffer = new List<CommandInfo>();

    // Keys are case-sensitive: j taps jump for 0.1 s while J holds it for 0.8 s, and R rolls while
    // r moves right.
    this.addButtonMapping("j", ButtonType.Jump, ButtonPressTime);
    this.addButtonMapping("J", ButtonType.Jump, ButtonLongPressTime);
    this.addButtonMapping("R", ButtonType.Roll, ButtonPressTime);
    this.addButtonMapping("s", ButtonType.Scream, ButtonPressTime);
    this.addButtonMapping("f", ButtonType.Fire, ButtonPressTime);

    this.addAxisMapping("l", AxisType.Move_Horizontal, -1f, AxisKeepTime);
    this.addAxisMapping("r", AxisType.Move_Horizontal, +1f, AxisKeepTime);

    int count = System.Enum.GetNames(typeof(ButtonType)).Length;
    this.mButtonTimeOut = new float[count];

    count = System.Enum.GetNames(typeof(AxisType)).Length;
    this.mAxisValue = new float[count];
    this.mAxisTimeOut = new float[count];
  }

  /// <summary>
  /// playerIndex is ignored here and in the getters below, so every player reads the same state.
  /// </summary>
  public override bool hasJoystick(int playerIndex) {
    return true;
  }

  public override int getAssignedPlayerForKeyboardAndMouse() {
    return -1;
  }

  public override float getAxis(int playerIndex, AxisType axis) {
    return this.mAxisValue[(int)axis];
  }

  public override bool getButton(int playerIndex, ButtonType button) {
    return this.mButtonTimeOut[(int)button] > 0f;
  }

  /// <summary>
  /// Same as getButton: returns true for the whole timeout, which can span several frames for a 0.1
  /// s press, not just the first frame.
  /// </summary>
  public override bool getButtonDown(int playerIndex, ButtonType button) {
    return this.mButtonTimeOut[(int)button] > 0f;
  }

  public void setButtonDown(ButtonType button, float timeout = ButtonPressTime) {
    this.mButtonTimeOut[(int)button] = timeout;
  }

  public void setAxis(AxisType axis, float value, float timeout = AxisKeepTime) {
    this.mAxisTimeOut[(int)axis] = timeout;
    this.mAxisValue[(int)axis] = value;
  }

  /// <summary>
  /// Converts degrees to a unit vector, so 0 gives (1, 0). No timeout is set, so the update loop
  /// leaves the aim axes alone until the next aim command.
  /// </summary>
  public void aimAt(float angle) {
    angle = Mathf.Deg2Rad * angle;

    this.mAxisValue[(int)AxisType.Aim_Horizontal] = Mathf.Cos(angle);
    this.mAxisValue[(int)AxisType.Aim_Vertical] = Mathf.Sin(angle);
  }

  public void update(TwitchChat chat) {
    // Commands are applied after the timers decay, so a command applied this frame still has its
    // full timeout when read.
    this.updateChatInput(chat);

    for (int i = this.mButtonTimeOut.Length - 1; i >= 0; --i) {
      this.mButtonTimeOut[i] = Mathf.Max(this.mButtonTimeOut[i] - Time.deltaTime, 0f);
    }

    for (int i = this.mAxisTimeOut.Length - 1; i >= 0; --i) {
      // Only running timers are counted down, and reaching zero resets the axis to neutral.
      if (this.mAxisTimeOut[i] > 0f) {
        this.mAxisTimeOut[i] = Mathf.Max(this.mAxisTimeOut[i] - Time.deltaTime, 0f);

        if (this.mAxisTimeOut[i] <= 0f) {
          this.mAxisValue[i] = 0f;
        }
      }
    }

    this.updateBuffer();
  }

  private void applyCommand(CommandInfo command) {
    switch (command.type) {
      case CommandType.Button:
        this.setButtonDown(command.button, command.timeout);
        break;

      case CommandType.Axis:
        this.setAxis(command.axis, command.value, command.timeout);
        break;

      case CommandType.Aim:
        this.aimAt(command.value);
        break;
    }
  }

  private CommandInfo parseCommand(string command) {
    CommandInfo ci = null;

    // Exact mapping keys are tried first. Otherwise "a <degrees>" aims with the angle negated, so
    // "a 90" gives a value of -90 and aims at (0, -1). Anything else returns null and is dropped.
    if (this.mCommandMapping.TryGetValue(command, out ci)) {
      ci = new CommandInfo(ci);
    } else if (command.StartsWith("a")) {
      int angle = 0;
      string[] args = command.Split(' ');

      if (args != null && args.Length > 1 && int.TryParse(args[1], out angle)) {
        ci = new CommandInfo();
        ci.type = CommandType.Aim;
        ci.value = -angle;
      }
    }

    return ci;
  }

  /// <summary>
  /// A button is busy while its timer runs. An axis is busy only while it still holds this
  /// command's value, so r during r waits but l during r applies at once. Aim is never busy.
  /// </summary>
  private bool isRunningCommand(CommandInfo command) {
    switch (command.type) {
      case CommandType.Button:
        return this.mButtonTimeOut[(int)command.button] > 0f;

      case CommandType.Axis:
        return this.mAxisTimeOut[(int)command.axis] > 0f && Utils.approximately(this.mAxisValue[(int)command.axis], command.value);

      case CommandType.Aim:
        break;
    }

    return false;
  }

  private void updateChatInput(TwitchChat chat) {
    List<string> lines = chat.getLines();

    foreach (string line in lines) {
      Debug.Log(line);
      // A line can chain commands with '+', so "r+j" buffers a move and then a jump.
      string[] commands = line.Split('+');

      if (commands == null) {
        continue;
      }

      foreach (string command in commands) {
        CommandInfo ci = null;

        // A leading k is stripped and marks the command with keep, so "kJ" parses as J.
        if (command.StartsWith("k")) {
          ci = this.parseCommand(command.Substring(1));

          if (ci != null) {
            ci.keep = true;
          }
        } else {
          ci = this.parseCommand(command);
        }

        if (ci != null) {
          this.mCommandBuffer.Add(ci);
        }
      }
    }

    // Lines are consumed on each update, whether or not they held valid commands.
    chat.clearLines();
  }

  private void updateBuffer() {
    // Applies and removes each command whose control is free. After RemoveAt, i and j step back so
    // the element shifted into slot j is not skipped. Busy commands stay queued in order, so two f
    // commands in one frame fire about 0.1 s apart.
    for (int i = this.mCommandBuffer.Count, j = 0; j < i; ++j) {
      if (!this.isRunningCommand(this.mCommandBuffer[j])) {
        this.applyCommand(this.mCommandBuffer[j]);
        this.mCommandBuffer.RemoveAt(j);

        --i;
        --j;
      }
    }
  }
}
