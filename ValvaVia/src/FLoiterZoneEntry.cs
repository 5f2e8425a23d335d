/// <summary>
/// Holds a zone and a follow distance, with no behaviour of its own.
/// </summary>
public class FLoiterZoneEntry {

    public FZone Zone { get; set; }
    public float FollowDistance { get; set; }

    public FLoiterZoneEntry() { }

}
