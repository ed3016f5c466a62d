/// <summary>
/// Boss variant that adds nothing to ArenaObjectSync, so it syncs position and active state the
/// same way.
/// </summary>
public class BossSync : ArenaObjectSync
{
}
