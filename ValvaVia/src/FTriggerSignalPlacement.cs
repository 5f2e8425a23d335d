/*
 * Serializable pairing of a trigger name with its signal type.
 */
using System;

[Serializable]
public class FTriggerSignalPlacement
{
    [UnityEngine.SerializeField]
    public string TriggerName;
    [UnityEngine.SerializeField]
    public TriggerSignalType SignalType;
}
