//----------------------------------------------------------------------------------------------

// an object that a GOTree recipe is built for (units, placements, vis objects, enumeration items);
// the recipes receive it but read nothing from it

public interface FGOTreeItemInterface
{
}
