/// <summary>
/// Three states, normal, buffed or debuffed, with Normal as the zero default.
/// </summary>
public enum FSimBuffStatus {
    Normal,
    Buffed,
    Debuffed
}
