/// <summary>
/// Base for input events; the first handler to consume an event owns it.
/// </summary>
public abstract class FBaseInputEvent {
	
	const string cUnnamedHandler = "UNNAMED-HANDLER";
	
	public bool Consumed {get; protected set;}
	public string ConsumedBy {get; protected set;}
	
	// Returns True if it does the consuming, False otherwise
	public bool Consume(FInputHandlerInterface handler) {
		if(!Consumed && handler != null) {
			string name = handler.InputHandlerName;
			
			Consumed = true;
			ConsumedBy = name ?? cUnnamedHandler;
			return true;
		}
		return false;
	}
	
}
