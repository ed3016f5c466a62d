// A menu screen that a MenuStack can enter, process and leave.
public interface IScreen
{
	void Process(MenuStack stack);
	void OnEnter();
	void OnExit();
}
