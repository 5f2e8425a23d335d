/// <summary>
/// An input handler that also reports an integer priority as a root handler.
/// </summary>
public interface FRootInputHandlerInterface : FInputHandlerInterface
{
    int GetRootInputHandlerPriority();
}
