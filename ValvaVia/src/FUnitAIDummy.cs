/// <summary>
/// Keeps the base AI but replaces its leash check with an empty body.
/// </summary>
[SaveVersion(0)]
public class FUnitAIDummy : FUnitAI
{
    protected override void CheckLeash()
    {
    }
}
