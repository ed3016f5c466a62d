// The menu state an AnimatedButton belongs to (AnimatedButton.currentState); it carries no data of its own yet.
public class UIButtonState
{
}
