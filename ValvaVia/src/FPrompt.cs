/// <summary>
/// A base class for any world prompt that the player can encounter - for instance a cutting or hacking minigame.
/// As such, we're trying to make these generic enough that they can address any type of problem, e.g. a Rush minigame or just big red buttons.
/// </summary>
public class FPrompt
{
    /// <summary>
    /// Set through SetProto, not in a constructor, so it may be null until assigned.
    /// </summary>
    public FProtoPrompt ProtoPrompt { get; protected set; }
    public FUnit Unit { get; protected set; }
    public FUnit Initiator { get; protected set; }

    public void SetProto(FProtoPrompt protoPrompt)
    {
        ProtoPrompt = protoPrompt;
    }

    /// <summary>
    /// The config item that initiated this prompt - that is, the terminal or door.
    /// </summary>
    public void SetUnit(FUnit unit)
    {
        Unit = unit;
    }

    /// <summary>
    /// The unit that's actually doing the hacking/cracking work.
    /// </summary>
    public void SetInitiator(FUnit unit)
    {
        Initiator = unit;
    }

    /// <summary>
    /// Called every frame while the prompt is active. The base class does nothing.
    /// </summary>
    public virtual void Update(float deltaTime)
    {

    }

    public virtual void OnPowerFailure()
    {
    }
}
