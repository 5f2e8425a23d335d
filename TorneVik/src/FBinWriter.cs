/*
 * Serializes values into a binary stream through a BinaryWriter, either an owned MemoryStream or a
 * supplied stream such as a file. Collections are written as an int count followed by their
 * elements, and most null collections collapse to count 0. The WriteNullable methods, Guid? and
 * the HashSet overloads add a leading bool presence flag instead. Objects implementing
 * IBinReadWrite write themselves by calling back into this writer, so nested structures share one
 * stream. BeginChunk/EndChunk pairs, kept on a stack, and CompressAndWrite reserve size fields and
 * later seek back to patch them, so the stream must be seekable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TorneVik;
using System.Xml.Serialization;
using mcs = System.Xml.Serialization;
using LZ4;
using SevenZip.Compression.LZMA;

public class FBinWriter : IDisposable
{
	/// <summary>
	/// Target of every write; EndChunk and CompressAndWrite also seek on it to patch size fields
	/// written earlier.
	/// </summary>
	protected Stream mStream = null;
	protected BinaryWriter mWriter = null;
	bool mDisposed = false;

	/// <summary>
	/// Open chunks, innermost on top, so EndChunk always closes the most recent BeginChunk; created
	/// by the first BeginChunk.
	/// </summary>
	protected Stack<FChunkEntry> mChunkStack = null;
	/// <summary>
	/// Created by the first EndChunk to read a chunk's digest back over the same stream, so that
	/// stream must also be readable.
	/// </summary>
	protected BinaryReader mReader = null;

	public FBinWriter()
	{
		// An owned in-memory buffer, the only kind of target GetBytes, GetRawBytes and
		// SerializeToBytes can return data from.
		mStream = new MemoryStream();
		mWriter = new BinaryWriter(mStream);
	}

	public FBinWriter( Stream stream )
	{
		mStream = stream;
		mWriter = new BinaryWriter( mStream );
	}

	public static FBinWriter CreateForFile( string filename )
	{
		// make sure the output directory exists, just in case.
		string directory = Path.GetDirectoryName( filename );
		if( !string.IsNullOrEmpty( directory ) ) {
			Directory.CreateDirectory( directory );
		}

		// ReadWrite access lets EndChunk read digests back from the file; FileMode.Create
		// truncates any existing file.
		return new FBinWriter( new FileStream( filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read ) );
	}

	/// <summary>
	/// Uses a fresh MemoryStream-backed writer and returns a copy of exactly the bytes obj wrote.
	/// </summary>
	static public byte[] SerializeToBytes(IBinReadWrite obj) {
		FBinWriter writer = new FBinWriter();
		obj.BinWrite(writer);
		return writer.GetBytes();
	}

	static public string SerializeToBase64(IBinReadWrite obj) {
		return Convert.ToBase64String(SerializeToBytes(obj));
	}

	public long Position {
		get { return mStream.Position; }
		set { mStream.Position = value; }
	}

	public Stream Stream {
		get { return mStream; }
	}

	public void Write( decimal x ) {
		mWriter.Write( x );
	}

	public void Write( int x ) {
		mWriter.Write( x );
	}

	public void Write( long x ) {
		mWriter.Write(x);
	}

	public void Write( uint x ) {
		mWriter.Write( x );
	}

	public void Write( ushort x ) {
		mWriter.Write(x);
	}

	/// <summary>
	/// A null is stored as the empty string, so it reads back as ""; WriteNullableString keeps null
	/// distinct.
	/// </summary>
	public void Write( string x ) {
		if( x == null ) {
			x = "";
		}
		mWriter.Write( x );
	}

	/// <summary>
	/// A bool flag precedes the value so null round-trips; a non-null string follows in
	/// BinaryWriter's length-prefixed form.
	/// </summary>
	public void WriteNullableString( string x ) {
		if( x == null ) {
			mWriter.Write( false );
		}
		else {
			mWriter.Write( true );
			mWriter.Write( x );
		}
	}

	public void WriteNullableUInt64( ulong? x ) {
		if( x != null ) {
			mWriter.Write( true );
			mWriter.Write( x.Value );
		} else {
			mWriter.Write( false );
		}
	}

	public void WriteNullableDateTime( DateTime? x ) {
		if( x != null ) {
			Write( true );
			Write( x.Value );
		} else {
			Write( false );
		}
	}

	public void Write( float x ) {
		mWriter.Write( x );
	}

	public void Write( double x ) {
		mWriter.Write( x );
	}
	public void Write( FPoint2 v ) {
		Write( v.x );
		Write( v.z );
	}

	public void Write( bool x ) {
		mWriter.Write( x );
	}

	public void Write( byte x ) {
		mWriter.Write( x );
	}

	public void Write( ulong x ) {
		mWriter.Write( x );
	}

	public void Write( short x ) {
		mWriter.Write( x );
	}

	/// <summary>
	/// ToBinary packs the ticks and the DateTimeKind into one 8-byte long.
	/// </summary>
	public void Write( DateTime x ) {
		Write( x.ToBinary() );
	}

	/// <summary>
	/// x must not be null; unlike the List overloads, there is no mapping of null to count 0.
	/// </summary>
	public void Write( int[] x ) {
		int len = x.Length;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( uint[] x ) {
		int len = x.Length;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}
	/// <summary>
	/// Null writes count 0, the same bytes as an empty list, so the two cannot be told apart once
	/// written.
	/// </summary>
	public void Write( List<int> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<float> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<double> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<long> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<short> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<bool> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<Guid> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	public void Write( List<FPoint2> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	/// <summary>
	/// Each array carries its own length prefix, so the layout is the list count, then a length and
	/// the bytes for each element.
	/// </summary>
	public void Write( List<byte[]> list ) {
		if( list == null ) {
			Write( 0 );
			return;
		}

		int len = list.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( list[i], true );
		}
	}

	/// <summary>
	/// allowNullValues is passed to Write(IBinReadWrite, bool) for each element; with true, every
	/// item gets its own presence flag.
	/// </summary>
	public void WriteBinaryObjectList<T>( List<T> list, bool allowNullValues = false ) where T : IBinReadWrite {
		if( list == null ) {
			Write( 0 );
			return;
		}

		int len = list.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( list[i], allowNullValues );
		}
	}

	/// <summary>
	/// Layout is count, then a key string and an object per entry, in the dictionary's enumeration
	/// order; null writes count 0.
	/// </summary>
	public void WriteStringBinaryObjectDictionary<T>( Dictionary<string, T> dict, bool allowNullValues = false ) where T : IBinReadWrite {
		int count = dict == null ? 0 : dict.Count;
		Write( count );
		if( dict != null ) {
			foreach( KeyValuePair<string, T> kvp in dict ) {
				Write( kvp.Key );
				Write( kvp.Value, allowNullValues );
			}
		}
	}

	public void WriteIntBinaryObjectDictionary<T>( Dictionary<int, T> dict, bool allowNullValues = false ) where T : IBinReadWrite {
		int count = dict == null ? 0 : dict.Count;
		Write( count );
		if( dict != null ) {
			foreach( KeyValuePair<int, T> kvp in dict ) {
				Write( kvp.Key );
				Write( kvp.Value, allowNullValues );
			}
		}
	}

	/// <summary>
	/// With writeSize false the reader must already know the length, as with a Guid's fixed 16
	/// bytes.
	/// </summary>
	public void Write( byte[] x, bool writeSize = true ) {
		int len = x.Length;
		if( writeSize ) {
			Write( len );
		}
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}

	/// <summary>
	/// Copies count bytes starting at offset, with no length prefix; offset + count must not exceed
	/// x.Length.
	/// </summary>
	public void WriteRawBytes( byte[] x, int offset, int count ) {
		for( int i = 0; i < count; i++ ) {
			Write( x[offset + i] );
		}
	}

	/// <summary>
	/// Writes the bit count, then ceil(count/8) bytes packed most-significant bit first; null and
	/// empty both produce a lone 0.
	/// </summary>
	public void Write( BitArray bits ) {
		if( bits == null || bits.Count == 0 ) {
			Write( 0 );
		} else {
			Write( bits.Count );

			byte curByte = 0;
			byte curBit = 0;
			// Example: 10 bits with bits 0 and 9 set give count 10, then 0x80 (bit 0 at 1<<7),
			// then 0x40 (bit 9 is the second bit of byte two).
			for( int i = 0; i < bits.Length; i++ ) {
				if( bits[i] ) {
					curByte |= ((byte)(1 << (7 - curBit)));
				}

				if( curBit == 7 ) {
					Write( curByte );
					curByte = 0;
					curBit = 0;
				} else {
					curBit++;
				}
			}

			// Writes the final partial byte; its unused low bits stay 0.
			if( curBit > 0 ) {
				Write( curByte );
			}
		}

	}

	/// <summary>
	/// ToByteArray yields 16 bytes, which are written without a length prefix.
	/// </summary>
	public void Write( Guid guid ) {
		Write( guid.ToByteArray(), false ); // guids are always the same size
	}

	public void Write( Guid? guid ) {
		if( guid != null ) {
			mWriter.Write( true );
			Write( guid.Value );
		} else {
			mWriter.Write( false );
		}
	}

	public void Write( List<string> x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Count;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}

	}

	public void Write( string[] x ) {
		if( x == null ) {
			Write( 0 );
			return;
		}

		int len = x.Length;
		Write( len );
		for( int i = 0; i < len; i++ ) {
			Write( x[i] );
		}
	}
	
	/// <summary>
	/// Unlike lists, sets get a presence flag, so null and empty stay distinct: false alone for
	/// null, or true, a count and the elements.
	/// </summary>
	public void Write( HashSet<int> x ) {
		if( x == null ) {
			Write( false );
		} else {
			Write( true );
			int len = x.Count;
			Write( len );
			foreach( int key in x ) {
				Write( key );
			}
		}
	}

	public void Write( HashSet<string> x ) {
		if( x == null ) {
			Write( false );
		} else {
			Write( true );
			int len = x.Count;
			Write( len );
			foreach( string key in x ) {
				Write( key );
			}
		}
	}

	public void Write(Dictionary<string, ulong> dict) {
		if (dict == null) {
			Write(0);
		} else {
			int count = dict.Count;
			Write(count);
			foreach( KeyValuePair<string, ulong> kvp in dict ) {
				Write(kvp.Key);
				Write(kvp.Value);
			}
		}

	}

	public void Write( Dictionary<string,int> dict ) {
		if( dict == null ) {
			Write( 0 );
		}
		else {
			int count = dict.Count;
			Write( count );
			foreach( KeyValuePair<string, int> kvp in dict ) {
				Write( kvp.Key );
				Write( kvp.Value );
			}
		}
	}

	public void Write( Dictionary<int,int> dict ) {
		int count = dict == null ? 0 : dict.Count;
		Write( count );
		if( dict != null ) {
			foreach( KeyValuePair<int, int> kvp in dict ) {
				Write( kvp.Key );
				Write( kvp.Value );
			}
		}
	}

	public void Write( Dictionary<int,string> dict ) {
		int count = dict == null ? 0 : dict.Count;
		Write( count );
		if( dict != null ) {
			foreach( KeyValuePair<int, string> kvp in dict ) {
				Write( kvp.Key );
				Write( kvp.Value );
			}
		}
	}

	public void Write(Dictionary<string, DateTime> dict) {
		int count = dict == null ? 0 : dict.Count;
		Write(count);
		if(dict != null) {
			foreach(KeyValuePair<string, DateTime> kvp in dict) {
				Write(kvp.Key);
				Write(kvp.Value);
			}
		}
	}

	/// <summary>
	/// Elements are written in dequeue order, front first.
	/// </summary>
	public void WriteIntQueue( Queue<int> queue ) {
		int count = queue != null ? queue.Count : 0;
		Write( count );
		if( queue != null ) {
			foreach( int val in queue ) {
				Write( val );
			}
		}
	}

	/// <summary>
	/// With allowNull, a presence bool precedes the object. Without it, nothing at all is written
	/// for a null, and only a warning is logged.
	/// </summary>
	public void Write( IBinReadWrite binaryObject, bool allowNull = false ) {
		bool isNull = (binaryObject == null);
		if( allowNull ) {
			Write( !isNull );
		} else {
			if( isNull ) {
				FCoreUtil.Warning( "FBinWriter.Write asked to Write null object with allowNull=false" );
			}
		}

		if( !isNull ) {
			binaryObject.BinWrite( this );
		}
	}

	/// <summary>
	/// Stores the tag's uint digest from FCRC32.CalculateDigest as 4 bytes instead of the string,
	/// and returns it so BeginChunk can remember it.
	/// </summary>
	public uint WriteTag( string tag ) {
		uint digest = FCRC32.CalculateDigest( tag );
		Write( digest );
		return digest;
	}

	public uint WriteTag( string tag, int version ) {
		uint digest = WriteTag( tag );
		Write( version );
		return digest;
	}

	/// <summary>
	/// Layout is the digest, then a 4-byte size placeholder that EndChunk patches; the pushed entry
	/// records the position where the digest starts.
	/// </summary>
	public void BeginChunk( string tag ) {
		long position = mStream.Position;
		uint digest = WriteTag( tag );
		Write( (uint)0 ); // placeholder for chunk size

		if( mChunkStack == null ) {
			mChunkStack = new Stack<FChunkEntry>();
		}
		mChunkStack.Push( new FChunkEntry( position, digest ) );

	}

	/// <summary>
	/// Example: BeginChunk at 100 writes 8 header bytes, then 20 payload bytes bring the position
	/// to 128. EndChunk writes size 28, header included, into bytes 104..107 and returns to 128.
	/// </summary>
	public bool EndChunk( string tag ) {
		if( mChunkStack == null || mChunkStack.Count < 1) {
			return false;
		}

		FChunkEntry entry = mChunkStack.Pop();

		long currentPosition = mStream.Position;

		mStream.Position = entry.ChunkPosition;

		if( mReader == null ) {
			mReader = new BinaryReader( mStream );
		}

		// Reading the digest verifies it and also leaves the position on the placeholder, so the
		// following Write lands there.
		uint prevTag = mReader.ReadUInt32();
		if( prevTag != entry.TagCrc ) {
			// By this point the entry is already popped, and the stream stays just past the digest
			// instead of returning to the end.
			return false;
		}
		
		uint chunkSize = (uint)(currentPosition - entry.ChunkPosition);
		Write( chunkSize );

		mStream.Position = currentPosition;

		return true;
	}

	/// <summary>
	/// ToArray copies exactly Length bytes; any other stream type logs an error and returns null.
	/// </summary>
	public byte[] GetBytes() {

		MemoryStream memStream = mStream as MemoryStream;
		if( null == memStream ) {
			FCoreUtil.Error( "tried to get bytes from non memory stream!" );
			return null;
		}

		mStream.Flush();

		return memStream.ToArray();
	}

	/// <summary>
	/// Returns the underlying buffer from a memorystream, wasting no copying time.
	/// The length of the return buffer does not ncessarily correspond to the length of the stream.
	/// </summary>
	/// <param name="length">Length.</param>
	public byte[] GetRawBytes( out long length ) {
		MemoryStream memStream = mStream as MemoryStream;
		if( null == memStream ) {
			FCoreUtil.Error( "tried to get bytes from non memory stream!" );
			length = 0;
			return null;
		}

		mStream.Flush();

		length = mStream.Length;

		// The returned array is the stream's own buffer, so later writes can change it or cause it
		// to be replaced.
		return memStream.GetBuffer();
	}

	#region -*-*-*- IDisposable Support -*-*-*-
	public void Dispose() {
		Dispose( true );
		GC.SuppressFinalize( this );
	}

	/// <summary>
	/// Closing the BinaryWriter also closes the stream it wraps, including one passed to the
	/// constructor; mDisposed turns repeat calls into no-ops.
	/// </summary>
	protected virtual void Dispose( bool disposing ) {
		if( mDisposed ) {
			return;
		}

		if( disposing ) {
			if( mWriter != null ) {
				mWriter.Close();
			}
		}

		mDisposed = true;
	}
	#endregion

	/// <summary>
	/// Appends the LZMA coder properties (LZMA mode only), the uncompressed length (long), the
	/// compressed length (long), then the payload. All of uncompressedStream is read from position
	/// 0, and its original position is restored afterwards.
	/// </summary>
	public void CompressAndWrite(Stream uncompressedStream, FSavegameCompressionMode compressionMode) {
		uncompressedStream.Flush();
		long origPosition = uncompressedStream.Position;
		uncompressedStream.Position = 0;

		// There are three types of compression, LZMA, LZ4 and no compression
		Encoder encoder = null;
		LZ4Stream lz4Stream = null;
		if( compressionMode == FSavegameCompressionMode.LZMA ) {
			encoder = new Encoder();
			encoder.WriteCoderProperties( Stream );
		}else if ( compressionMode == FSavegameCompressionMode.LZ4 ) {
			// IsolateInnerStream keeps the Close below from closing this writer's stream.
			lz4Stream= new LZ4.LZ4Stream( Stream, LZ4StreamMode.Compress, LZ4StreamFlags.IsolateInnerStream, 1048576 );
		}

		Write( uncompressedStream.Length );

		// Remembers where the compressed-length placeholder sits so it can be patched once the
		// payload size is known.
		long posUntilCompressedLength = Position;
		// We'll come back and overwrite this later
		Write( 0L );

		// Compress
		long sizeBeforeCompression = Stream.Position;
		if(compressionMode== FSavegameCompressionMode.LZMA) {
			encoder.Code( uncompressedStream, Stream, -1, -1, null );
		} else if(compressionMode == FSavegameCompressionMode.LZ4) {
			MemoryStream uncompressedMs = uncompressedStream as MemoryStream;
			if( uncompressedMs != null ) {
				// A quicker way to read the data out of the binwriter
				long count = uncompressedStream.Length;
				// GetBuffer avoids a copy, but the buffer can be longer than the data, so only
				// Length bytes are passed on.
				byte[] uncompressedBuffer = uncompressedMs.GetBuffer();
				lz4Stream.Write(uncompressedBuffer, 0, (int)count);
			} else {				
				// For any other stream, copies in reads of up to 1024 bytes until Read returns 0.
				byte[] buffer = new byte[1024];
				int bytesRead = 0;
				do {
					bytesRead = uncompressedStream.Read(buffer, 0, buffer.Length);
					lz4Stream.Write(buffer, 0, bytesRead);
				} while( bytesRead>0);
			}
			// Close writes out the last LZ4 block, so it must run before Position is measured
			// below.
			lz4Stream.Close();
		} else if(compressionMode == FSavegameCompressionMode.None ) {
			uncompressedStream.CopyTo( Stream );
		}
		// Counts only the compressor's output, excluding the two length fields and any LZMA
		// properties.
		long compressedLength = Position - sizeBeforeCompression;

		// Go back and write the compressed length
		Position = posUntilCompressedLength;
		Write( compressedLength );

		// Go back to the end
		Stream.Seek( 0, SeekOrigin.End );
		uncompressedStream.Position = origPosition;
	}
}
