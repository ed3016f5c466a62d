// The results card used when a single player finishes an adventure; it behaves as AdventureResultsUI.
public class AdventureResultsSoloUI : AdventureResultsUI
{
}
