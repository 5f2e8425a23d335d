/// <summary>
/// Logical UI inputs, valued as Rewired action ids: the horizontal and vertical UI axes and the
/// select button.
/// </summary>
public enum FLogicalButton
{
	Vert = RewiredConsts.Action.UIVert,
	Horiz = RewiredConsts.Action.UIHoriz,
	Select = RewiredConsts.Action.Select,
}
