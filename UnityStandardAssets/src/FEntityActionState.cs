/// <summary>
/// Tracks whether an entity action has not started (0), is running (1) or has stopped (2).
/// </summary>
[SaveEnum]
public enum FEntityActionState
{
    NotStarted,
    Running,
    Stopped,
}
