/// <summary>
/// Exposes the integer category ID of the input map its implementer requires.
/// </summary>
public interface FRequireInputMapInterface
{
    int RequiredInputMapCategoryID
    {
        get;
    }
}
