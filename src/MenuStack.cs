// The stack of menu screens handed to IScreen.Process; the screens do not read from it yet.
public class MenuStack
{
}
