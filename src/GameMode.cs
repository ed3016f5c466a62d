/// <summary>
/// Build mode, numbered Release 0, Demo 1, Development 2.
/// </summary>
public enum GameMode {Release, Demo, Development};
