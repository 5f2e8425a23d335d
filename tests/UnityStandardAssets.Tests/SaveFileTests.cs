using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

public class SaveFileTests : FutileFixture
{
	int mBadHashes;

	public SaveFileTests()
	{
		FSaveFile.BadHashEvent += OnBadHash;
	}

	public override void Dispose()
	{
		FSaveFile.BadHashEvent -= OnBadHash;
		base.Dispose();
	}

	void OnBadHash() { mBadHashes++; }

	static void SaveAndWait(FSaveFile file, string data)
	{
		file.Save(data);
		Stopwatch watch = Stopwatch.StartNew();
		while (file.SaveInProgess && watch.Elapsed.TotalSeconds < 10)
		{
			Thread.Sleep(1);
		}
		Assert.False(file.SaveInProgess);
	}

	// Written compressed, obfuscated and signed in the persistent data folder, read back by a new
	// FSaveFile as the game does at start; a signature that does not match raises BadHashEvent.
	[Fact]
	public void SavedDataReadsBackAndBadSignatureIsReported()
	{
		string data = "<Profile><Name>Ada</Name></Profile>";
		SaveAndWait(new FSaveFile("Profile"), data);

		FSaveFile loaded = new FSaveFile("Profile");
		Assert.True(loaded.Load());
		Assert.Equal(data, loaded.DataAsUTF8String);
		Assert.Equal(0, mBadHashes);
		Assert.StartsWith(mPersistentPath, loaded.GetActualFilename());

		string bin = loaded.GetActualFilename();
		File.WriteAllText(bin.Substring(0, bin.Length - 4) + ".sig", "0000");
		Assert.True(new FSaveFile("Profile").Load());
		Assert.Equal(1, mBadHashes);
	}

	// On a first start there is nothing to read; after several saves (which rotate through the
	// slot's files), the last two in quick succession, a new FSaveFile reads the newest.
	[Fact]
	public void NothingSavedLoadsFalseAndNewestSaveIsRead()
	{
		FSaveFile fresh = new FSaveFile("Options");
		Assert.False(fresh.Load());
		Assert.Null(fresh.DataAsUTF8String);

		FSaveFile file = new FSaveFile("Options");
		SaveAndWait(file, "one");
		SaveAndWait(file, "two");
		SaveAndWait(file, "three");
		SaveAndWait(file, "four");
		// Both workers are started before either can take the file's lock.
		string longer = new string('x', 1 << 20);
		lock (typeof(FSaveFile).GetField("mLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(file))
		{
			file.Save("five");
			file.Save(longer);
			Thread.Sleep(50);
		}
		Assert.True(SpinWait.SpinUntil(() => !file.SaveInProgess, 10000));

		FSaveFile loaded = new FSaveFile("Options");
		Assert.True(loaded.Load());
		Assert.Equal(longer, loaded.DataAsUTF8String);
		Assert.Equal(0, mBadHashes);
	}
}
