/// <summary>
/// Plain holder of an integer status and a message for a storage server error.
/// </summary>
public class FStorageServerResponseError {
	public int Status { get; set; }
	public string Message { get; set; }

	public FStorageServerResponseError() {

	}
}
