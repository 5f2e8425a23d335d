using System;

public class FPersona
{
    /// <summary>
    /// ID of the players db model instance
    /// </summary>
    public string personaId { get; set; }

    public string profileId { get; set; }

    /// <summary>
    /// E.g. "rewired", "steam", "facebook"
    /// </summary>
    public string providerId { get; set; }

    /// <summary>
    /// E.g. GUID for steam (depends on the entitlement system (?))
    /// </summary>
    public string providerTypeId { get; set; }

    /// <summary>
    /// Player Username
    /// </summary>
    public string name { get; set; }

    public string avatarUrl { get; set; }

    public string createDate { get; set; }

    /// <summary>
    /// ID of the players db model instance
    /// </summary>
    public string PersonaId { get { return personaId; } }

    /// <summary>
    /// Player Username
    /// </summary>
    public string Username { get { return name; } }

    /// <summary>
    /// String form of the all-zero Guid, used to mark a persona that has no id.
    /// </summary>
    protected static string Empty;

    static FPersona()
    {
        Empty = Guid.Empty.ToString();
    }

    public Guid GetGuid()
    {
        // Throws if personaId is null or not in Guid format.
        return new Guid(personaId);
    }

    public bool IsEmpty()
    {
        // Compares text exactly, so an all-zero id in another Guid format is not seen as empty.
        return personaId == Empty;
    }
}
