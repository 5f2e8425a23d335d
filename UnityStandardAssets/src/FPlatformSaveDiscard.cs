using UnityEngine;

// This IPlatformSave implementation saves to/from deallocated memory.
// It's useful for platforms that have no keyvalue store (WP8, WP7), 
// and can't store regular files in the Isolated Store (vita).
public class FPlatformSaveDiscard : IPlatformSave
{
    public bool IsAvailable
    {
        // Reports as available even though nothing is stored.
        get { return true; /* We can always "save" and "load" to/from thin air */ }
    }

    public bool CanDelete 
    {
        get { return true; }
    }

    public bool CanUseRegularFileIO 
    {
        get { return false; }
    }
    
    public bool Exists(string name)
    {
        // Data is never kept, so a write followed by a read finds nothing.
        return false; /* never remembers saved data, so it never exists */
    }

    public bool Delete(string name)
    {
        return true; /* We can always pretend to delete. */
    }

    public byte[] ReadBytes(string name)
    {
        return null; /* Nothing exists. */
    }

    public bool WriteBytes(string name, byte[] data)
    {
        // Writes report failure even though the store claims to be available.
        return false; /* no storage. */
    }
}
