/// <summary>
/// What a dialog bubble shows: a string id (or text, when ShouldLocalize is off), an optional
/// mobile variant, or for a taunt a localized XML element naming the image.
/// </summary>
public class FDialogBubbleData
{
	public string Text;
	public string MobileText;
	public bool Taunt;
	public bool ShouldLocalize = true;
}
