/*
 * Trigger signals Activate, Deactivate and ApplyEffects; Serializable and marked SaveEnum.
 */
using System;

[Serializable]
[SaveEnum]
public enum TriggerSignalType
{
	None,
	Activate,
	Deactivate,
	ApplyEffects
}
