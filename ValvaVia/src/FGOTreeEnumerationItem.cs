//------------------------------------------------------------------------------------

// this class supports yet another enumeration pattern for items in a containing object
// we can supply multiple child prefabs to our spawned prefab in a container's
// template/child structure.

// the randomizer builds upon the original enumerator - it picks upto N items
// from the priority of the parent enumerator *to* the priority of the Randomizer 
// that is, a randomizer with enumeratable prefab children

public class FGOTreeEnumerationItem : FGOTreeItemInterface
{
    public int Randomizer { get; set; }
}
