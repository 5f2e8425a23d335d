/// <summary>
/// Holds one trigger signal's source pin, trigger name and signal type, and saves or loads those
/// three values in a fixed order. DeepCopy builds a new instance carrying the same three values.
/// </summary>
[SaveVersion(0)]  
public class FTriggerSignal : ISaveRef {

  public FPin FromPin { get; protected set; }

  public string TriggerName { get; protected set; } = string.Empty;

  public TriggerSignalType SignalType;

  public FTriggerSignal() { }

  public FTriggerSignal(FPin fromPin, string triggerName, TriggerSignalType signalType) {
    this.FromPin = fromPin;
    this.TriggerName = triggerName;
    this.SignalType = signalType;
  }

  public FTriggerSignal DeepCopy() {
    var copy = new FTriggerSignal {
      FromPin = this.FromPin,
      TriggerName = this.TriggerName,
      SignalType = this.SignalType,
    };
    return copy;
  }

  /// <summary>
  /// The write order of pin, name and type must match the read order in LoadInternal.
  /// </summary>
  public virtual void SaveInternal(FSavegameWriter writer) {
    writer.WriteEnum(FromPin);
    writer.WriteNullableString(TriggerName);
    writer.WriteEnum(SignalType);
  }

  /// <summary>
  /// Each enum read passes None as its default.
  /// </summary>
  public virtual void LoadInternal(FSavegameReader reader) {
    FromPin = reader.ReadEnum<FPin>(FPin.None);
    TriggerName = reader.ReadNullableString();
    SignalType = reader.ReadEnum<TriggerSignalType>(TriggerSignalType.None);
  }
}
