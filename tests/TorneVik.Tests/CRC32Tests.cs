using System.Text;
using Xunit;

public class CRC32Tests
{
	[Fact]
	public void DigestMatchesStandardCrc32AndVerifiesARange()
	{
		Assert.Equal(0xCBF43926u, FCRC32.CalculateDigest("123456789"));

		byte[] data = Encoding.ASCII.GetBytes("xx123456789yy");
		Assert.True(FCRC32.VerifyDigest(0xCBF43926u, data, 2, 9));
		data[5] = (byte)'0';
		Assert.False(FCRC32.VerifyDigest(0xCBF43926u, data, 2, 9));
	}
}
