/// <summary>
/// Fixes explicit integer values for two sets of input actions, axes 0 to 3 and buttons 0 to 15,
/// without gaps.
/// </summary>
public enum AxisType {
	Move_Horizontal = 0,
	Move_Vertical = 1,
	Aim_Horizontal = 2,
	Aim_Vertical = 3,
}

public enum ButtonType {
	Fire = 0,
	Jump = 1,
	Change = 2,
	Roll = 3,
	Scream = 4,
	GetKey = 5,
	MenuYes = 6,
	MenuNo = 7,
	StoreBuy = 8,
	StoreBack = 9,
	StoreExit = 10,
	Interact = 11,
	MenuSkipDialog = 12,
	Menu = 13,
	PauseBack = 14,
	PauseExit = 15,
}
