/*
 * Carries the outcome of a nickname request, a status and a suggested name, through the binary
 * format. BinWrite writes the version, the status as its enum name and the suggested name, and
 * BinRead reads them back in that order.
 */
namespace ValvaVia
{
    /// <summary>
    /// Result data after attempting to apply a nickname in the service.
    /// </summary>
    public class FNicknameResultData : IBinReadWrite
    {
        private const uint cCurrentVersion = 0;

        public uint Version { get; set; }
        public NicknameResultStatus Status { get; set; }
        public string SuggestedName { get; set; }

        public bool BinRead(FBinReader reader)
        {
            Version = reader.ReadUInt();
            // A version newer than cCurrentVersion fails the read before any other field is read,
            // leaving Status and SuggestedName unchanged.
            if (Version > cCurrentVersion)
            {
                FCoreUtil.Warning("FNicknameResultData packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
                return false;
            }

            string statusString = reader.ReadString();
            NicknameResultStatus status = NicknameResultStatus.None;

            // An unrecognised status name falls back to None instead of failing the read.
            if(!FEnum.TryParse(statusString, ref status))
                status = NicknameResultStatus.None;

            Status = status;
            SuggestedName = reader.ReadString();

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            // The status goes out by name rather than by number, which is why BinRead parses it
            // back from a string.
            writer.Write(Status.ToString());
            writer.Write(SuggestedName);
        }
    }
}
