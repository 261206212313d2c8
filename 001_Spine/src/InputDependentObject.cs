/*
 * Shows _keyboardObject or _gamePadObject depending on whether InputManager reports a joystick at
 * index 0, and checks again on each onControllerChanged event from Start until it is destroyed.
 */
using UnityEngine;


public class InputDependentObject : MonoBehaviour 
{
    public GameObject _keyboardObject;
    public GameObject _gamePadObject;

	private void Start () 
	{
        refreshObjects();
        InputManager.getInstance().onControllerChanged += refreshObjects;
	}

    private void OnDestroy()
    {
        InputManager.getInstance().onControllerChanged -= refreshObjects;
    }

    public void refreshObjects()
    {
        bool usingController = InputManager.getInstance().hasJoystick(0);
        _keyboardObject.SetActive(!usingController);
        _gamePadObject.SetActive(usingController);
    }
}
