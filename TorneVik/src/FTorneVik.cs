/// <summary>
/// Builds a fixed version label: "0.0.0" followed by the build mode in parentheses.
/// </summary>
public class FTorneVik
{
	public static string GetVersionString() {
		string sBuildMode = "release";
		sBuildMode += " BUILD_FINAL";
		string sReturn = "";
		sReturn = "0.0.0 (" + sBuildMode + ")";
		return sReturn;
	}
}
