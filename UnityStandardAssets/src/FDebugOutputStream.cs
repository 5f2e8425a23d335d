/*
 * File helpers that keep files readable by other processes while they are written.
 */
using System.IO;

public static class FDebugOutputStream
{
    public static Stream CreateReadWrite(string name)
    {
        // OpenOrCreate keeps existing bytes, and writing starts at position 0.
        return new FileStream(name, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
    }

    public static void BackupFile(string sourceFileName, string destFileName)
    {
        // ReadWrite sharing lets the copy open a file another stream is still writing.
        using (Stream source = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            using (Stream dest = new FileStream(destFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                // Truncating first stops a shorter source from leaving old trailing bytes.
                dest.SetLength(0);
                source.CopyTo(dest);
            }
        }
    }
}
