/// <summary>
/// Input actions (Rewired action ids) of the option pages.
/// </summary>
public enum eInput
{
	Cancel = RewiredConsts.Action.Cancel,
}
