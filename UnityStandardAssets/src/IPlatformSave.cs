/// <summary>
/// Named byte-array storage with flags for availability, deletion and regular file IO; writes and
/// deletes return a bool.
/// </summary>
public interface IPlatformSave
{
    bool IsAvailable { get; }
    bool CanDelete { get; }

    byte[] ReadBytes(string name);
    bool WriteBytes(string name, byte[] bytes);

    bool Delete(string name);

    bool CanUseRegularFileIO { get; }
    bool Exists(string name);
}
