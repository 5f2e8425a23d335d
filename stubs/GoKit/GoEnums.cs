// Stand-in for GoKit's enums: ease types, loop types, tween states and the duplicate-property rule.
// QuinticOut, BackEaseIn and BackEaseOut are other names the game's files use for QuintOut,
// BackIn and BackOut.
public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicOut,
	QuintIn,
	QuintOut,
	ExpoOut,
	CircIn,
	ElasticOut,
	BackIn,
	BackOut,
	BounceOut,

	QuinticOut = QuintOut,
	BackEaseIn = BackIn,
	BackEaseOut = BackOut,
}

public enum GoLoopType
{
	RestartFromBeginning,
	PingPong,
}

public enum GoTweenState
{
	Running,
	Complete,
	Destroyed,
}

public enum GoDuplicatePropertyRuleType
{
	None,
	RemoveRunningProperty,
}
