using Xunit;

public class LocTests : FutileFixture
{
	static bool sTableAdded;

	public LocTests()
	{
		if (!sTableAdded)
		{
			FLoc.AddStringTable("StringTable");
			sTableAdded = true;
		}
	}

	// As FApp.Init: the string table is named, then the locale's folder is looked for, falling
	// back to Languages/en (Resources/Languages/en/StringTable.xml).
	[Fact]
	public void LooksUpStringByKey()
	{
		FLoc.SetLocaleAndLanguage("en-US", "en-US");

		Assert.Equal("Hello", FLoc.GetString("Test.Hello"));
		Assert.Equal("Score: 5", FLoc.Format("Test.Score", 5));
	}

	// A language without its own folder gets the English strings; a key no table holds gives
	// an empty string, also through Format.
	[Fact]
	public void UnknownLanguageAndMissingKeyFallBack()
	{
		FLoc.SetLocaleAndLanguage("de-DE", "de-DE");

		Assert.Equal("Hello", FLoc.GetString("Test.Hello"));
		Assert.Equal("", FLoc.GetString("Test.NoSuchKey"));
		Assert.Equal("", FLoc.Format("Test.NoSuchKey", 5));
	}
}
