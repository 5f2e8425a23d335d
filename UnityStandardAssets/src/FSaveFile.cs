using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

using SevenZip;
using SevenZip.Compression.LZMA;

/// <summary>
/// Holds one save slot that rotates through CycleCount names, optionally compressed and XORed, with
/// a salted SHA1 signature stored beside the data.
/// </summary>
public class FSaveFile
{
	#region Constants

	// Cycle values.
	protected byte CycleCount = 3;

	// Data hash parameters.
	private static byte[] cSalt = Encoding.ASCII.GetBytes("tWDhcKr5l2zOtZnevE/QZ/X3RR9Dkr2LJo888rrsLOLrs4KU+lQHJsNadIREqmoWjZTy7FrBHEgWZloc67vxevXRqH2wmOkVJ3tUAfNihTAFD8L0gfTX0Q+4m55AeXliBa13IVNJbFytsqc+WoJzFuy/70oxh2HZj38C7jFHhZw=");
	/// <summary>
	/// Each instance clones these tables and mixes its own key into the clone, so the statics are
	/// never changed.
	/// </summary>
	private static byte[] cXor = Encoding.ASCII.GetBytes("PWiJLfmulLIe9zdlcdIyRrS6T2iRB5RwQRD+FuL9XUr+/8Pka9vEPlsOqMsteIQhwfgAv/72nE/H4MZMaYfC9Z4RNpiNaaguuDeOiiarguTXtGZN5RkLZ08YbDUXPW4/HH6ulxAYgW/M4/xxYyKfZyNG5cydLKfoJlfrNl7Rg30=");

	#endregion

	#region Properties

	// Abstract Platform Save
	public static IPlatformSave PlatformSave
	{
		get
		{
			return mPlatformSave;
		}
		set
		{
			// A null value is replaced with FPlatformSaveNone, so callers can use PlatformSave
			// without checking for null.
			mPlatformSave = value;

			// setting null is OK, because it means "use none".  the object returned isn't just null,
			// this makes it generally nicer to use instead of having to do null checks on it all the time
			if (mPlatformSave == null)
				mPlatformSave = new FPlatformSaveNone();
		}
	}

	/// <summary>
	/// Set inside the lock by Save and cleared by the worker thread when it finishes or bails out
	/// early.
	/// </summary>
	public bool SaveInProgess
	{
		get
		{
			return mSaveInProgress;
		}
	}

	public MemoryStream DataStream
	{
		get
		{
			return mDataStream;
		}
	}

	public string DataAsUTF8String
	{
		get
		{
			lock (mLock)
			{
				if (mDataStream == null)
					return null;

				// Copies the whole buffer on every read, and the lock keeps it from racing a Load
				// that replaces mDataStream.
				string data = Encoding.UTF8.GetString(mDataStream.ToArray());
				return data;
			}
		}
	}

	#endregion

	#region Members

	protected static IPlatformSave mPlatformSave = new FPlatformSaveNone();

	protected bool mCompress = true; // if we obfuscate we need to compress because the obfuscation is not strong
	protected bool mObfuscate = true;
	protected bool mPreferPlatformSave = true;
	protected bool mFileBackup = true;
	protected bool mUsePlatformSave = true;
	protected bool mUseFile = true;

	protected byte[] mSalt;
	protected byte[] mXor;

	protected string mBaseName;
	protected string mName;
	protected string mCycleFilename;
	protected string mFileName;
	protected string mBinFileName;
	protected string mSignatureFileName;

	protected MemoryStream mDataStream;
	
	// Value and object to provide thread safe functions.
	protected object mLock = new object();
	protected byte mCyclePosition;
	protected bool mSaveInProgress;
	private int mSaveTicket;
	private int mSaveTurn;

	// An event to detect if a bad data signature is found.
	public static event Action BadHashEvent;

	#endregion

	#region Initialization and Deinitialization

	// Constructor
	public FSaveFile(string name, bool compress = true, bool obfuscate = true, bool preferPlatformSave = true, bool fileBackup = true, bool cycle = true, string salt = null, string xor = null)
	{
		// The base name (without prefix, file extension, or cycle position).
		mBaseName = name;
		// Only the file name part seeds the key, so the same base name in different folders gives
		// the same salt and XOR key.
		string trueBase = Path.GetFileName(mBaseName);
		
		// The filename of the cycle position file (without prefix).
		mCycleFilename = CombineWithPersistentDataPath(mBaseName + ".cyc");

		// Save parameters.
		mCompress = compress;
		mObfuscate = obfuscate;
		mPreferPlatformSave = preferPlatformSave;
		mFileBackup = fileBackup;

		// Fixup for logical consistency and platform restrictions.
		mUsePlatformSave = mPreferPlatformSave && PlatformSave.IsAvailable;
		// File IO is used whenever the platform save is not, or as a backup to it when fileBackup
		// is set.
		mUseFile = !mUsePlatformSave || mFileBackup;

		// Some platforms can't just do normal file IO, so we override again.
		if (mPlatformSave.CanUseRegularFileIO == false)
			mUseFile = false;

		// Attempt to create "unique" data based on the basename.
		// This doesn't have to be secure, it just barely raises the bar above what a hacker that
		// memory dumps the game to figure out how to hack the save files without undue effort.
		// We keep it simple so we can support multiple platforms with simple platform save functionality.
		mSalt = (byte[])cSalt.Clone();
		if (salt == null)
			salt = trueBase;
		byte[] saltAscii = Encoding.ASCII.GetBytes(salt);
		// The key is mixed over its own length, not the table's; a key longer than the table would
		// index past the end of mSalt.
		for (int i = 0; i < saltAscii.Length; ++i)
			mSalt[i] ^= saltAscii[i % saltAscii.Length];

		mXor = (byte[])cXor.Clone();
		if (xor == null)
			xor = trueBase;
		byte[] xorAscii = Encoding.ASCII.GetBytes(xor);
		// The same length rule applies here: the xor string must not be longer than cXor.
		for (int i = 0; i < xorAscii.Length; ++i)
			mXor[i] ^= xorAscii[i % xorAscii.Length];

		// Do not allow cycles if needs not be.
		if (!cycle)
			CycleCount = 1;

		// Determine the initial cycle position.
		DetermineCyclePosition();

		// Name variations.
		UpdateFilenames(mCyclePosition);
	}
	
	#endregion

	#region Serialization Methods

	// Get the actual full filename of the save file.
	public string GetActualFilename()
	{
		if (mCompress || mObfuscate)
			return mBinFileName;
		else
			return mBaseName;
	}

	// Load the save data from the platform save, or disk (if needed).
	public bool Load()
	{
		lock (mLock)
		{
			byte[] data = null;
			if (mUsePlatformSave)
				data = PlatformSave.ReadBytes(mName);

			// If we are still null due to platform on null read, or failed to use platform save,
			// attempt to load from a file, if we can.
			if ((data == null) && mUseFile)
			{
				try
				{
					// Compressed data is in a 'bin' file.
					if (mCompress || mObfuscate)
						data = File.ReadAllBytes(mBinFileName);
					else
						data = File.ReadAllBytes(mFileName);
				}
				catch (Exception e)
				{
					// Any read failure, such as a missing file, is reported as false rather than
					// thrown.
					return false;
				}
			}

			// Startup failed.
			if (data == null)
			{
				return false;
			}

			// Deobfuscate based on the XOR property, which XORs the data to
			// make it a trivial obfuscation - we don't know JACK about hacker
			// protection, but this little thing should slam the door in the 
			// face of most script kiddies.. or so we hope.
			if (mObfuscate)
			{
				for (int i = 0; i < data.Length; ++i)
				{
					data[i] = (byte)(data[i] ^ mXor[i % mXor.Length]);
				}
			}

			// Decompress.
			SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
			MemoryStream streamData = new MemoryStream(data);
			if (mCompress)
			{
				mDataStream = new MemoryStream();

				try
				{
					byte[] properties = new byte[5];
					// The header layout must match SaveWorker: 5 bytes of LZMA coder properties,
					// then an 8-byte Int64 holding the uncompressed length.
					streamData.Read(properties, 0, 5);
					decoder.SetDecoderProperties(properties);

					byte[] lengthBytes = new byte[8];
					streamData.Read(lengthBytes, 0, 8);
					// BitConverter uses the machine's byte order, so files carry the byte order of
					// the machine that wrote them.
					Int64 length = BitConverter.ToInt64(lengthBytes, 0);

					decoder.Code(streamData, mDataStream, streamData.Length, length, null);
				}
				catch (Exception e)
				{
					// On a decode failure mDataStream is left null, so DataAsUTF8String then
					// returns null.
					mDataStream = null;
					return false;
				}
			}
			else
				mDataStream = streamData;

			// Seek to start.
			mDataStream.Position = 0;

			// Create a signature from the data and what we determine to be the salt and signature
			// methods - to ensure the data isn't tampered with.
			string targetHashValue = FCoreUtil.SHA1HashToString(FCoreUtil.Concat<byte>(mDataStream.ToArray(), mSalt));
			
			// Load the saved hash value.

			// Attempt to load the signature from the platform save first.
			string savedHashValue = null;
			if (mUsePlatformSave)
			{
				byte[] signature = PlatformSave.ReadBytes(mName + "_sig");
				if (signature != null)
				{
					savedHashValue = Encoding.UTF8.GetString(signature);
				}
			}

			// Attempt to load from file if we need to.
			if (String.IsNullOrEmpty(savedHashValue))
			{
				if (mUseFile && File.Exists(mSignatureFileName))
				{
					StreamReader signatureFile = new StreamReader(mSignatureFileName);
					savedHashValue = signatureFile.ReadToEnd();
					savedHashValue = savedHashValue.Trim();
					signatureFile.Close();
				}
			}

			// Validate the hash value - and fire the bad hash event to players if needed.
			if (savedHashValue != targetHashValue)
			{
				// A signature mismatch only raises BadHashEvent; Load still returns true and the
				// data stays loaded.
				if (BadHashEvent != null)
					BadHashEvent();
			}

			return true;
		}
	}

	// Save the data to the platform save (if there is one), and the disk.
	public void Save(XmlElement root)
	{
		lock (mLock)
		{
			mSaveInProgress = true;

			// The worker waits on mLock before it starts, so it runs only after this method leaves
			// the lock; two quick saves queue up rather than overlap.
			int ticket = mSaveTicket++;
			var thread = new Thread(() => RunSaveInTurn(ticket, () => SaveWorkerXml(root)));
			thread.Start();
		}
	}

	// Save the data to the platform save (if there is one), and the disk.
	public void Save(string str)
	{
		lock (mLock)
		{
			mSaveInProgress = true;

			int ticket = mSaveTicket++;
			var thread = new Thread(() => RunSaveInTurn(ticket, () => SaveWorkerString(str)));
			thread.Start();
		}
	}

	// Save the data to the platform save (if there is one), and the disk.
	public void Save(MemoryStream stream)
	{
		lock (mLock)
		{
			mSaveInProgress = true;

			int ticket = mSaveTicket++;
			var thread = new Thread(() => RunSaveInTurn(ticket, () => SaveWorker(stream)));
			thread.Start();
		}
	}

	// A save worker function that immediately is a passthrough to SaveWorkerString.
	public void SaveWorkerXml(object rootObj)
	{
		lock (mLock)
		{
			XmlElement root = rootObj as XmlElement;
			if (root == null)
			{
				mSaveInProgress = false;
				return;
			}

			// The worker locks mLock again here, which works because Monitor locks are re-entrant
			// on the same thread.
			SaveWorkerString(root.ConvertDocToString(true));
		}
	}

	// A save worker function that immediately converts the data to a stream and calls SaveWorker.
	public void SaveWorkerString(object stringObj)
	{
		lock (mLock)
		{
			string str = stringObj as string;
			if (str == null)
			{
				mSaveInProgress = false;
				return;
			}

			MemoryStream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(str);
			writer.Flush();
			stream.Position = 0;

			SaveWorker(stream);
		}
	}

	// Perform the actual save in a separate thread - don't call this directly - call Save which runs this function in a thread.
	public void SaveWorker(object streamObj)
	{
		lock (mLock)
		{
			// If this doesn't process correctly, make sure that the next save overwrites
			// our current backup to prevent cycle loops.
			byte nextCyclePosition = (byte)((mCyclePosition + 1) % CycleCount);

			// Filenames are cycled this way - so that unexpected restarts don't generate
			// invalid or corrupt save files.
			UpdateFilenames(nextCyclePosition);

			MemoryStream data = streamObj as MemoryStream;
			if (data == null)
			{
				mSaveInProgress = false;
				return;
			}

			// Compress.
			SevenZip.Compression.LZMA.Encoder encoder = new SevenZip.Compression.LZMA.Encoder();
			MemoryStream compressedData;
			if (mCompress == false)
			{
				compressedData = data;
			}
			else
			{
				compressedData = new MemoryStream();

				encoder.WriteCoderProperties(compressedData);
				// The header is written in the order Load reads it back: coder properties first,
				// then the 8-byte original length.
				compressedData.Write(BitConverter.GetBytes(data.Length), 0, 8);
				encoder.Code(data, compressedData, -1, -1, null);
			}

			// Obfuscate using XOR if needed.
			byte[] outputData = compressedData.ToArray();
			if (mObfuscate)
			{
				for (int i = 0; i < outputData.Length; ++i)
				{
					outputData[i] = (byte)(outputData[i] ^ mXor[i % mXor.Length]);
				}
			}

			// Save to the platform save (if there is one).
			if (mUsePlatformSave)
				mPlatformSave.WriteBytes(mName, outputData);

			// Save to disk if that is what we are using.
			if (mUseFile)
			{
                string filename;
                if (mCompress || mObfuscate)
                    filename = mBinFileName;
                else
                    filename = mFileName;

                try
                {
                    using (var writer = new BinaryWriter(File.Create(filename)))
                    {
                        // As this can return null if the file checks out before we get it, and
                        // Debug.Assert will stack trace out of the thread -  use debug.log warning.
                        if (writer == null)
                        {
                            UnityEngine.Debug.LogWarning("Open file for writing failed: " + mBinFileName);
                            mSaveInProgress = false;
                            return;
                        }

                        writer.Write(outputData);
                        writer.Close();
                    }
                }
                catch (Exception e)
                {
                    FLog.FinalError("FSaveFile.SaveWorker - Caught Exception trying to open and save binary file: " + filename + "!\n" + e.Message + "\n" + e.StackTrace);
                    UpdateFilenames(mCyclePosition);
                    mSaveInProgress = false;
                    return;
                }
			}

			// Create a signature from the data and what we determine to be the salt and signature
			// methods - to ensure the data isn't tampered with.
			string hashValue = FCoreUtil.SHA1HashToString(FCoreUtil.Concat<byte>(data.ToArray(), mSalt));
			
			// Save the signature to the platform save, if that's what we are using.
			if (mUsePlatformSave)
			{
				byte[] hashBytes = Encoding.UTF8.GetBytes(hashValue);
				mPlatformSave.WriteBytes(mName + "_sig", hashBytes);
			}

			// Save to disk as our only backup, or as our backup if needed.
			if (mUseFile)
			{
                try
                {
                    using (StreamWriter signatureFile = File.CreateText(mSignatureFileName))
                    {
                        signatureFile.Write(hashValue);
                        signatureFile.Close();
                    }
                }
                catch (Exception e)
                {
                    FLog.FinalError("FSaveFile.SaveWorker - Caught Exception trying to open and save signature file: " + mSignatureFileName + "!\n" + e.Message + "\n" + e.StackTrace);
                }
			}

			// Save the cycle position value.
			SaveCyclePosition(nextCyclePosition);

			mSaveInProgress = false;
		}
	}

	// Runs a save worker once all earlier saves have finished, in the order Save was called.
	private void RunSaveInTurn(int ticket, Action work)
	{
		lock (mLock)
		{
			while (mSaveTurn != ticket)
				Monitor.Wait(mLock);
			try
			{
				work();
			}
			finally
			{
				++mSaveTurn;
				mSaveInProgress = (mSaveTurn != mSaveTicket);
				Monitor.PulseAll(mLock);
			}
		}
	}

	// Delete this save file (all cycles)
	public void Delete()
	{
		// throw an exception if this doesn't work with the platform save because
		// this really is an issue.
		if (mUsePlatformSave && mPlatformSave.CanDelete == false)
		{
			// This throws before anything is deleted, so platform saves are never partly removed.
			throw new System.Exception(string.Format(
				"FSaveFile.Delete doesn't work on with platform saves on this platform (Filename: {0})",
				mFileName));
		}

		for (byte cyclePosition = 0; cyclePosition < CycleCount; ++cyclePosition)
		{
			UpdateFilenames(cyclePosition);

			if (mUsePlatformSave)
			{
				// This name has no cycle postfix, so the same key is deleted on every pass of the
				// loop.
				mPlatformSave.Delete(mBaseName + "_cyc");

				mPlatformSave.Delete(mName);
				mPlatformSave.Delete(mName + "_sig");
			}
			if (mUseFile)
			{
				try
				{
					// Delete this file if it exists.
					if (File.Exists(mFileName))
						File.Delete(mFileName);
				}
				catch (Exception e)
				{
				}
				try
				{
					// Delete this file if it exists.
					if (File.Exists(mBinFileName))
						File.Delete(mBinFileName);
				}
				catch (Exception e)
				{
				}
				try
				{
					// Delete this file if it exists.
					if (File.Exists(mSignatureFileName))
						File.Delete(mSignatureFileName);
				}
				catch (Exception e)
				{
				}
				try
				{
					// Delete this file if it exists.
					if (File.Exists(mSignatureFileName))
						File.Delete(mSignatureFileName);
				}
				catch (Exception e)
				{
				}
				try
				{
					// Delete this file if it exists.
					if (File.Exists(mCycleFilename))
						File.Delete(mCycleFilename);
				}
				catch (Exception e)
				{
				}
			}
		}

		// Deleting resets to slot 0, so the next save writes slot 1.
		mCyclePosition = 0;
		UpdateFilenames(mCyclePosition);
	}

	// Determine the cycle position.
	protected void DetermineCyclePosition()
	{
		byte[] cyclePositionData = null;

		// Load up the cycle position value.
		if (mUsePlatformSave)
			cyclePositionData = mPlatformSave.ReadBytes(mBaseName + "_cyc");

		// If we can't use the platform save data, or we don't have any, then attempt to open the file if we can.
		if ((cyclePositionData == null) || (cyclePositionData.Length != 1))
		{
			if (mUseFile)
			{
				if (File.Exists(mCycleFilename))
				{
					try
					{
						cyclePositionData = File.ReadAllBytes(mCycleFilename);
					}
					catch (Exception e)
					{}
				}
			}
		}

		// Determine cycle position from last known file.
		if ((cyclePositionData != null) && (cyclePositionData.Length == 1))
			mCyclePosition = cyclePositionData[0];
		else
			mCyclePosition = 0;
	}

	// Save the cycle position value.
	protected bool SaveCyclePosition(byte cyclePosition)
	{
		// Update current cycle position.

		byte[] cyclePositionData = new byte[1];
		cyclePositionData[0] = cyclePosition;

		if (mUsePlatformSave)
		{
			mPlatformSave.WriteBytes(mBaseName + "_cyc", cyclePositionData);
		}

		if (mUseFile)
		{
            try
            {
                using (var writer = new BinaryWriter(File.Create(mCycleFilename)))
                {
                    // As this can return null if the file checks out before we get it, and
                    // Debug.Assert will stack trace out of the thread -  use debug.log warning.
                    if (writer == null)
                    {
                        UnityEngine.Debug.LogWarning("Open file for writing failed: " + mCycleFilename);
                        return false;
                    }

                    writer.Write(cyclePositionData);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                FLog.FinalError("FSaveFile.SaveCyclePosition - Caught Exception trying to open and save cycle file: " + mCycleFilename + "!\n" + e.Message + "\n" + e.StackTrace);
            }
		}

		mCyclePosition = cyclePosition;
		return true;
	}

	// Generate the correct file names based on the given cycle position.
	protected void UpdateFilenames(byte cyclePosition)
	{
		string cyclePostfix;

		// First one has no postfix - this way we
		// don't have to handle conversion when
		// upgrading the file save version.
		if (cyclePosition == 0)
			cyclePostfix = "";
		else
			cyclePostfix = "_" + cyclePosition.ToString();

		mName = mBaseName + cyclePostfix;
		mFileName = CombineWithPersistentDataPath(mName);
		mBinFileName = mFileName + ".bin";
		mSignatureFileName = mFileName + ".sig";
	}

	// Prepend the save files with the directory.
	protected string CombineWithPersistentDataPath(string name)
	{
		if (FUtil.PersistentDataPath == null)
			return name;

		return Path.Combine(FUtil.PersistentDataPath, name);
	}

	#endregion
}
