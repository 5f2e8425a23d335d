using System.IO;
using UnityEngine;

// This IPlatformSave always fails.
// Perhaps the idea was that this would return false,
// so we would default to the platform's File IO functions instead?
// We might deem that platform unsaveable if it used this persistence solution,
// if there's no other way to save for a particular platform.
public class FPlatformSaveNone : IPlatformSave
{
    public bool IsAvailable
    {
        // Unavailable while reporting regular file IO as usable, so callers can fall back to file
        // IO.
        get { return /* not available! */ false; }
    }
    
    public bool CanDelete 
    {
        get { return false; }
    }

    public bool CanUseRegularFileIO 
    {
        get { return true; }
    }

    public bool Delete(string name)
    {
        // Every operation fails: deletes, reads, writes and existence checks.
        return false; /* cannot delete files */
    }

    public byte[] ReadBytes(string name)
    {
        return null; /* cannot read files */
    }

    public bool WriteBytes(string name, byte[] bytes)
    {
        return false; /* cannot write files */
    }
    
    public bool Exists(string name)
    {
        return /* never exists */ false;
    }
}
