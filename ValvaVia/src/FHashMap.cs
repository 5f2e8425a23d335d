/*
 * Turns dotted path strings into flat sequences of integer type/value pairs, with TokenMap giving
 * each name segment an integer token. GroupFlags stores one bitmask per index and tests masks
 * against them.
 */
using System;
using System.Collections.Generic;

public class TokenMap
{
	public int GetToken(String str)
	{
		int token;
		// Unknown strings get the next free token counting up from 1000000. For example, "a" maps
		// to 1000000, then "b" to 1000001, and "a" again returns 1000000.
		if (!mTokenMap.TryGetValue(str, out token))
		{
			mTokenMap[str] = mUnassignedOffset;
			mUnassignedOffset++;
			return (mUnassignedOffset - 1);
		}

		return token;
	}

	/// <summary>
	/// Enum names map to their numeric values and overwrite existing entries. The unboxing cast
	/// needs an enum whose underlying type is int.
	/// </summary>
	public void AddEnumMap(Type t)
	{
		String[] names = Enum.GetNames(t);
		System.Array values = Enum.GetValues(t);
		for( int i = 0; i < names.Length; ++i )
		{
			int val = (int)values.GetValue(i);
			mTokenMap[names[i]] = val;
		}
	}

	int mUnassignedOffset = 1000000;
	public Dictionary<String, int> mTokenMap = new Dictionary<string, int>();
}

public class GroupFlags
{
	public void SetGroupFlag(int index, int flagBit)
	{
		// The list is padded with zero masks up to the index, and the stored mask is replaced by
		// the single bit rather than combined with it.
		while( mFlags.Count <= index ) { mFlags.Add( 0 ); }
		int val = 1 << flagBit;
		mFlags[index] = val;
	}

	public void AddGroupFlag(int index, int flagBit)
	{
		while ( mFlags.Count <= index ) { mFlags.Add( 0 ); }
		int val = mFlags[ index ];
		val |= (1 << flagBit);
		mFlags[index] = val;
	}

	public void AddGroupFlag(int flagBit)
	{
		int val = 1 << flagBit;
		mFlags.Add( val );
	}

	public void AddToLastAddedFlag(int flagBit)
	{
		if( mFlags.Count <= 0 ) { return; }
		AddGroupFlag( mFlags.Count - 1, flagBit );
	}

	/// <summary>
	/// Both tests return false for an index past the end. With mFlags[2] = 0b101, HasAllFlags(2,
	/// 0b011) is false while HasAnyFlags(2, 0b011) is true.
	/// </summary>
	public bool HasAllFlags( int index, int flags )
	{
		if( mFlags.Count > index )
		{
			int f = mFlags[index];
			if ( ( flags & f ) == flags ) { return true; }
		}
		return false;
	}

	public bool HasAnyFlags(int index, int flags)
	{
		if (mFlags.Count > index)
		{
			int f = mFlags[index];
			if ((flags & f) > 0) { return true; }
		}
		return false;
	}

	public GroupFlags DeepCopy()
	{
		GroupFlags ret = new GroupFlags();
		ret.mFlags = new List<int>();
		ret.mFlags.AddRange( mFlags );
		return ret;
	}

	public List<int> mFlags = new List<int>();
}

public class CommandParam
{
	public const int cToken = 1;
	public const int cIndex = 2;
	public const int cBracketIndex = 3;
	public const int cFunction = 4;
	public const int cOperator = 5;
	public const int cValue = 6;

	/// <summary>
	/// Read position into mRaw, which holds alternating type and value entries; StartEnum must
	/// reset it before enumerating again.
	/// </summary>
	int mIndex = 0;

	public int CurrentType = 0;
	public int CurrentValue = 0;

	public void StartEnum()
	{
		mIndex = 0;
	}

	public bool Next()
	{
		if( mIndex >= mRaw.Count ) { return false; }
		CurrentType = mRaw[ mIndex ];
		++mIndex;
		CurrentValue = mRaw[mIndex];
		++mIndex;
		return ( mIndex <= mRaw.Count );
	}

	public int PeekNextType()
	{
		// Returns 0, which matches none of the type constants, once enumeration is past the end.
		if( mIndex >= mRaw.Count ) { return 0; }
		return mRaw[mIndex];
	}

	public int PeekNextValue()
	{
		if( ( mIndex + 1 ) >= mRaw.Count ) { return 0; }
		return mRaw[mIndex+1];
	}

	List<int> mRaw = new List<int>();

	/// <summary>
	/// Appends to mRaw without clearing it, and pairs added before a false return stay. For
	/// example, "units[2].count" yields cToken,t(units), cBracketIndex,2, cToken,t(count).
	/// </summary>
	public bool Parse( String s, TokenMap map )
	{
		String[] dotSplits = s.Split( new char[] { '.' } );
		foreach( String str in dotSplits )
		{
			int indexStart = str.IndexOf( '[' );
			int funcStart = str.IndexOf( '(' );
			if( indexStart > 0 ) // !< token[0] index
			{
				String tempStr = str.Substring( 0, indexStart );
				if( str.IndexOf( ']', indexStart ) <= -1 ) { return false; }
				int token = map.GetToken( tempStr );
				mRaw.Add( cToken ); mRaw.Add( token );

				// Takes everything between '[' and the final character. For "a[12]", the start is
				// 2 and the length is 5−3=2, giving "12".
				tempStr = str.Substring( indexStart + 1, ( str.Length - (indexStart+2) ) );
				int index = 0;
				if( !int.TryParse( tempStr, out index ) ) { return false; }
				mRaw.Add( cBracketIndex ); mRaw.Add( index );
			}
			else if( funcStart > 0 ) // !< token(args)
			{
				String tempStr = str.Substring( 0, funcStart );
				if( str.IndexOf( ')', funcStart ) <= -1 ) { return false; }
				int token = map.GetToken( tempStr );
				// Only the name becomes a token; the text inside the parentheses is not stored.
				mRaw.Add( cToken ); mRaw.Add( token );
			}
			else
			{
				int index = 0;
				if (int.TryParse( str, out index ) )
				{
					mRaw.Add( cIndex );
					mRaw.Add( index );
				}
				else
				{
					String tempStr = str;
					int token = map.GetToken( tempStr );
					mRaw.Add( cToken ); mRaw.Add( token );
				}
			}
		}
		return true;
	}
}
