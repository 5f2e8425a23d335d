// Stand-in for GoKit's enums: ease types, loop types, tween states and the duplicate-property rule.
// QuinticOut, BackEaseIn and BackEaseOut are other names the game's files use for QuintOut,
// BackIn and BackOut.
public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadIn,
	QuadOut,
	QuadInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	QuartIn,
	QuartOut,
	QuartInOut,
	QuintIn,
	QuintOut,
	QuintInOut,
	ExpoIn,
	ExpoOut,
	ExpoInOut,
	CircIn,
	CircOut,
	CircInOut,
	ElasticIn,
	ElasticOut,
	ElasticInOut,
	BackIn,
	BackOut,
	BackInOut,
	BounceIn,
	BounceOut,
	BounceInOut,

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
	Paused,
	Complete,
	Destroyed,
}

public enum GoDuplicatePropertyRuleType
{
	None,
	DontAddCurrentProperty,
	RemoveRunningProperty,
}
