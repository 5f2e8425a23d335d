using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sparse 2D bit set over signed coordinates that grows as bits are set; reads outside the current
/// bounds return false.
/// </summary>
public class FBitGrid : ISaveRef, IEnumerable
{
	protected BitArray mBits;

	// stored because they may not all start at 0
	protected int mMinX;		// what X value maps to bitIndex 0
	protected int mMinY;		// what Y value maps to bitIndex 0
	protected int mMaxX;		// what X value maps to bitIndex bitLength - 1
	protected int mMaxY;        // what Y value maps to bitIndex bitLength - 1

	protected int mWidth;
	protected int mHeight;

	protected const int cExpandAmount = 16;

	public bool IsBitSet( int x, int y ) {
		int arrayX = x - mMinX;
		int arrayY = y - mMinY;

		if( arrayX < 0 || arrayX >= mWidth ) {
			return false;
		}
		if( arrayY < 0 || arrayY >= mHeight ) {
			return false;
		}

		// Row-major: index = row * width + column, both relative to the minimum corner.
		return mBits[arrayY * mWidth + arrayX];
	}

	/// <summary>
	/// Setting false still grows the grid to cover the point.
	/// </summary>
	public void SetBit( int x, int y, bool val ) {
		ExpandToFit( x, y );

		int arrayX = x - mMinX;
		int arrayY = y - mMinY;

		mBits[arrayY * mWidth + arrayX] = val;
	}

	protected void ExpandToFit( int x, int y ) {
		int newMinX, newMinY, newMaxX, newMaxY;

		if( mBits == null ) {
			// The first bit gets a 16x16 area with the point at offset (7,7).
			const int expandInit = 8;
			newMinX = x - expandInit + 1;
			newMinY = y - expandInit + 1;
			newMaxX = x + expandInit;
			newMaxY = y + expandInit;
		} else {
			// if it's in bounds, do nothing
			if( x >= mMinX && x <= mMaxX && y >= mMinY && y <= mMaxY ) {
				return; // in bounds, so we're done
			}

			if( x < mMinX ) {
				newMinX = x - cExpandAmount; // subtract to make bigger!
			} else {
				newMinX = mMinX;
			}
			if( y < mMinY ) {
				newMinY = y - cExpandAmount; // subtract to make bigger!
			} else {
				newMinY = mMinY;
			}
			// Uses >= so that a point exactly on the max edge still causes a grow, leaving room
			// past it.
			if( x >= mMaxX ) {
				newMaxX = x + cExpandAmount; // add to make bigger!
			} else {
				newMaxX = mMaxX;
			}
			if( y >= mMaxY ) {
				newMaxY = y + cExpandAmount;
			} else {
				newMaxY = mMaxY;
			}
		}

		// calc new width/height
		int newWidth = newMaxX - newMinX + 1;
		int newHeight = newMaxY - newMinY + 1;

		// make the new array
		BitArray newBits = new BitArray( newWidth * newHeight );

		// copy old values to new ones
		for( int y1 = 0; y1 < mHeight; y1++ ) {
			// On the first grow mWidth and mHeight are 0, so this copies nothing even though mBits
			// is null.
			for( int x1 = 0; x1 < mWidth; x1++ ) {
				if( mBits[y1*mWidth + x1] == true ) {
					int absX = x1 + mMinX;
					int absY = y1 + mMinY;

					int relX2 = absX - newMinX;
					int relY2 = absY - newMinY;

					newBits[relY2 * newWidth + relX2] = true;

				}
			}
		}

		mBits = newBits;

		mMinX = newMinX;
		mMinY = newMinY;
		mMaxX = newMaxX;
		mMaxY = newMaxY;
		mWidth = newWidth;
		mHeight = newHeight;

	}

	public void SaveInternal(FSavegameWriter writer) {
		Save(writer.BinWriter);
	}

	public void LoadInternal(FSavegameReader reader) {
		Load(reader);
	}

	/// <summary>
	/// Field order must match Load exactly.
	/// </summary>
	public void Save( FBinWriter writer ) {
		writer.Write( mBits );

		writer.Write( mMinX );
		writer.Write( mMinY );
		writer.Write( mMaxX );
		writer.Write( mMaxY );

		writer.Write( mWidth );
		writer.Write( mHeight );
	}

	/// <summary>
	/// Load trusts the stored bounds; they must agree with the bit array's size.
	/// </summary>
	public void Load(FBinReader reader) {
		mBits = reader.ReadBitArray();
		mMinX = reader.ReadInt();
		mMinY = reader.ReadInt();
		mMaxX = reader.ReadInt();
		mMaxY = reader.ReadInt();
		mWidth = reader.ReadInt();
		mHeight = reader.ReadInt();
	}

	/// <summary>
	/// This is a very incomplete test -- it stores randoms sets based on our random sets and not including any checks for branching/etc cases
	/// </summary>
	public static void HackyTest() {
		int attempted = 0;
		int failures = 0;
		const int numLoops = 10;
		for( int i = 0; i < numLoops; i++ ) {
			FBitGrid bg = new FBitGrid();

			Dictionary<FPoint2, bool> values = new Dictionary<FPoint2, bool>();

			for( int j = 0; j < 10000; j++ ) {
				int x = FRandom.Generic.RangeInt( -1000, 1000 );
				int y = FRandom.Generic.RangeInt( -1000, 1000 );
				bool val = FRandom.Generic.RandBool();

				bg.SetBit( x, y, val );

				values[new FPoint2( x, y )] = val;
			}

			foreach( KeyValuePair<FPoint2, bool> kvp in values ) {
				int x = kvp.Key.x;
				int y = kvp.Key.z;
				bool targetVal = kvp.Value;

				attempted++;

				if( bg.IsBitSet(x, y) != targetVal ) {
					bg.IsBitSet( x, y );

					failures++;
				}
			}
		}

		FCoreUtil.Warning( "results: " + failures + " failures out of " + attempted + " bits checked");
	}

	/// <summary>
	/// Yields set bits row by row, from min to max Y, each row from min to max X.
	/// </summary>
	public IEnumerator<FPoint2> GetEnumerator() {
		for( int y = mMinY; y <= mMaxY; y++ ) {
			for( int x = mMinX; x <= mMaxX; x++ ) {
				if( IsBitSet( x, y ) ) {
					yield return new FPoint2( x, y );
				}
			}
		}
	}

	System.Collections.IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}

	/// <summary>
	/// Get the minimum and maximum set bits
	/// </summary>
	public void GetMinMaxSetBits( out int minX, out int minY, out int maxX, out int maxY ) {
		minX = int.MaxValue;
		maxX = int.MinValue;
		minY = int.MaxValue;
		maxY = int.MinValue;

		foreach( FPoint2 point in this ) {
			if( point.x<minX ) {
				minX = point.x;
			}
			if( point.z < minY ) {
				minY = point.z;
			}
			if( point.x> maxX) {
				maxX = point.x;
			}
			if( point.z > maxY ) {
				maxY = point.z;
			}
		}
	}

	// Gets all the tiles of this bit grid in absolute grid coordinates
	public void GetTiles(List<FPoint2> tiles) {
		foreach( FPoint2 point in this ) {
			tiles.Add( point );
		}
	}

	/// <summary>
	/// Scans the grid twice, counting and then picking, each bit with equal chance; returns (-1,-1)
	/// when empty, which is also a valid coordinate.
	/// </summary>
	public void GetRandom( out int x, out int y ) {
		x = -1;
		y = -1;

		int totalCount = 0;
		foreach( FPoint2 point in this ) {
			totalCount++;
		}
		if( totalCount <= 0 ) {
			return;
		}

		int idx = FRandom.Generic.RangeIntExclusive( 0, totalCount );

		int loopIdx = 0;
		foreach( FPoint2 point in this ) {
			if( loopIdx == idx ) {
				x = point.x;
				y = point.z;
				return;
			}

			loopIdx++;
		}
	}
}
