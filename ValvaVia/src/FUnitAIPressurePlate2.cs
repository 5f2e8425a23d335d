/// <summary>
/// Mirrors a pressure plate's logic chunk in animation and sound. A notification from an owned
/// chunk's Pressed, Released or Closed output pin plays TurnOn, IdleOff or Sealed. Pressing starts
/// a pressed-time record and the other two pins clear it, and both values are saved and loaded.
/// </summary>
[SaveVersion(0)]
public class FUnitAIPressurePlate2 : FUnitAI
{
	private const float cInitiateCoopDelay = 1.0f;

	protected bool mTrackPressedTime;
	protected float mPressedTime;

	public override void Init(FUnit unit)
	{
		base.Init(unit);
	}

	protected void HandleOn(bool isInitOrLoad)
	{
		// Start timer
		mTrackPressedTime = true;
		mPressedTime = 0.0f;

		// During init or load the animation call passes a different flag and int.MaxValue, and no
		// sound plays. Live changes also play the plate's sound set.
		if (isInitOrLoad)
		{
			Unit.PlayAnim("TurnOn", -1, false, int.MaxValue);
		}
		else
		{
			Unit.PlayAnim("TurnOn", -1, true);
			Unit.PlaySoundSet("PressurePlateOn");
		}
	}

	protected void HandleOff(bool isInitOrLoad)
	{
		// Cancel timer
		mTrackPressedTime = false;
		mPressedTime = 0.0f;

		if (isInitOrLoad)
		{
			Unit.PlayAnim("IdleOff", -1, false, int.MaxValue);
		}
		else
		{
			Unit.PlayAnim("IdleOff", -1, true);
			Unit.PlaySoundSet("PressurePlateOff");
		}
	}

	protected void HandleClosed(bool isInitOrLoad)
	{
		// Cancel timer
		mTrackPressedTime = false;
		mPressedTime = 0.0f;

		if (isInitOrLoad)
		{
			Unit.PlayAnim("Sealed", -1, false, int.MaxValue);
		}
		else
		{
			Unit.PlayAnim("Sealed", -1, true);
		}
	}

	public override void OnLogicChunkNotification(FLogicChunk chunk, FPin pin, bool isInitOrLoad)
	{
		// Ignores chunks this unit does not own and pins the chunk does not output.
		if (chunk == null || !LogicChunks.Contains(chunk) || !chunk.HasOutputPin(pin))
		{
			return;
		}

		if (pin == FPin.Pressed)
		{
			HandleOn(isInitOrLoad);
		}
		else if (pin == FPin.Released)
		{
			HandleOff(isInitOrLoad);
		}
		else if (pin == FPin.Closed)
		{
			HandleClosed(isInitOrLoad);
		}
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(mTrackPressedTime);
		writer.Write(mPressedTime);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		mTrackPressedTime = reader.ReadBool();
		mPressedTime = reader.ReadFloat();
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
	}
}
