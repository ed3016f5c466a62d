/*
 * Turns a Rewired player's movement and menu axes into menu presses that fire once when a
 * direction is first pushed and then repeat while held. UpdateInput must run once per frame, and
 * MenuInput then holds that frame's result. SuppressConfirm clears the confirm press until the
 * next update.
 */
using Rewired;
using UnityEngine;

public class MenuController
{
    private MenuInput menuInput;
    private MenuInput heldMenuInput;

    public MenuController()
    {
        // Every direction starts marked as held, so a direction already pushed when the controller
        // is created does not fire until it is released and pushed again.
        heldMenuInput.Up = heldMenuInput.Down = heldMenuInput.Left = heldMenuInput.Right = true;
    }

    public MenuInput MenuInput { get { return menuInput; } }
    public void SuppressConfirm() { menuInput.Confirm = false; }

    /// <summary>
    /// After a fresh press the timer starts at -0.13, and the held direction fires again once the
    /// timer reaches 0.07. The first repeat therefore comes about 0.2 seconds after the press, and
    /// later repeats come every 0.07 seconds.
    /// </summary>
    private float repeatTimer = 0;
    bool repeatUp = false, repeatDown = false, repeatRight = false, repeatLeft = false;
  //This controller runs two inputs at once, menuInput and heldMenuInput
  //menuInput is what is heard by the UI while heldMenuInput is what is being held
    public void UpdateInput(Player player)
    {
        // Movement and menu axes are summed and capped to length 1. A full diagonal becomes about
        // (0.71, 0.71) and still passes the 0.5 threshold on both axes.
        Vector2 rawDir = new Vector2(player.GetAxisRaw("Move X") + player.GetAxisRaw("Menu X"), player.GetAxisRaw("Move Y") + player.GetAxisRaw("Menu Y"));
        if (rawDir.magnitude > 1) rawDir = rawDir.normalized;

        MenuInput menuInputRaw = new MenuInput();
        menuInputRaw.Left = rawDir.x <= -0.5f;
        menuInputRaw.Right = rawDir.x >= 0.5f;
        menuInputRaw.Down = rawDir.y <= -0.5f;
        menuInputRaw.Up = rawDir.y >= 0.5f;

    //This code block takes the current frame held input and checks to see if it's already been held for a frame
    //If so, it turns it off for this frame, otherwise it turns it on.
    //This means when scrolling up and down, it will move the menu one time, wait, then move it again only if held down much later
        menuInput.Up = !heldMenuInput.Up && menuInputRaw.Up;
        menuInput.Down = !heldMenuInput.Down && menuInputRaw.Down;
        menuInput.Left = !heldMenuInput.Left && menuInputRaw.Left;
        menuInput.Right = !heldMenuInput.Right && menuInputRaw.Right;

        menuInput.Confirm = player.GetButtonDown("Confirm");
        menuInput.Cancel = player.GetButtonDown("Cancel");

        // A repeat direction survives only while that direction is still held.
        repeatUp = repeatUp && menuInputRaw.Up;
        repeatDown = repeatDown && menuInputRaw.Down;
        repeatRight = repeatRight && menuInputRaw.Right;
        repeatLeft = repeatLeft && menuInputRaw.Left;

        if (repeatUp || repeatDown || repeatRight || repeatLeft)
            repeatTimer += Time.deltaTime;

        if (menuInput.Up || menuInput.Down || menuInput.Left || menuInput.Right) {
            // A fresh press restarts the timer and keeps one repeat direction. When several
            // directions are new in the same frame, Up wins over Down, then Left, then Right.
            repeatUp = repeatDown = repeatRight = repeatLeft = false;
            repeatTimer = -0.13f;
            if (menuInput.Up) repeatUp = true;
            else if (menuInput.Down) repeatDown = true;
            else if (menuInput.Left) repeatLeft = true;
            else if (menuInput.Right) repeatRight = true;
        }

        if (repeatTimer >= 0.07f) {
            repeatTimer = 0;
            menuInput.Up |= repeatUp;
            menuInput.Down |= repeatDown;
            menuInput.Left |= repeatLeft;
            menuInput.Right |= repeatRight;
        }

        // Kept for the next frame's edge check.
        heldMenuInput = menuInputRaw;
    }
}
