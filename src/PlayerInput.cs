using UnityEngine;

public enum ActivationType {Pressed, Held, Toggled};
public enum KeyBindType {Normal, Movement, Aiming}
public enum InputAccess {AllowAll, OnlyMenu, OnlyCombat, BlockAll, Gamepad};
public enum InputType {None
#if UNITY_STANDALONE
		, KeyboardMouse
#endif
		, Keyboard, Controller1, Controller2, Controller3, Controller4}

[System.Serializable]
public struct MenuInput
{
    public bool Up;
    public bool Down;
    public bool Left;
    public bool Right;
    public bool Confirm;
    public bool Cancel;
}
[System.Serializable]
public struct PlayerInput
{
    public float AxisX;
    public float AxisRawX;
    public float AxisY;
    public float AxisRawY;

    public bool ConfirmPressed;
    public bool ConfirmHeld;
    public bool CancelPressed;
    public bool CancelHeld;
    public bool MiniMapPressed;
    public bool SystemMenuPressed;
    public bool AttackPressed;
    public bool AttackHeld;
    public bool AttackReleased;
    public bool DefendPressed;
    public bool DefendHeld;
    public bool DefendReleased;
    public bool SkillPressed;
    public bool SkillHeld;
    public bool SkillReleased;
    public bool Skill2Pressed;
    public bool Skill2Held;
    public bool Skill2Released;
    public bool CheerPressed;
    public bool CheerHeld;
    public bool CheerReleased;

    public int buttonID;
    public MenuInput MenuInput;
}
