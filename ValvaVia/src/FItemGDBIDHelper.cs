/*
 * Packs an entity type into the high 32 bits and a database ID into the low 32 bits of one 64-bit
 * game DB ID, and splits it back apart. Entity 3 with ID 5 gives 0x0000000300000005.
 */
using System;

// helper class to keep all the itemized centralized for gamedb ids
public class FItemGDBIDHelper
{
	public static bool GetGDBID( MetaChangeEntity _itemType, int _itemDBID, out UInt64 gdbid )
	{
		UInt64 _gdbid = 0x0;
		// A negative ID yields 0 and false. An ID of 0 still encodes the entity bits, but the
		// method returns false.
		if ( _itemDBID >= 0 )
		{
			_gdbid = ( ( (UInt64)(int)_itemType ) << 32 ) | ( (uint)_itemDBID );
		}
		gdbid = _gdbid;
		return ( _itemDBID > 0 );
	}

	public static bool GetGDBID( MetaChangeEntity _itemType, uint _itemDBID, out UInt64 gdbid )
	{
		UInt64 _gdbid = 0x0;
		if( _itemDBID >= 0 )
		{
			_gdbid = ( ( (UInt64)(int)_itemType ) << 32 ) | ( _itemDBID );
		}
		gdbid = _gdbid;
		return ( _itemDBID != 0 );
	}

	public static bool GetGDBID( MetaChangeEntity _itemType, UInt16 _itemDBID, out UInt64 gdbid )
	{
		UInt64 _gdbid = 0x0;
		if( _itemDBID >= 0 )
		{
			_gdbid = ( ( (UInt64)(int)_itemType ) << 32 ) | ( _itemDBID );
		}
		gdbid = _gdbid;
		return ( _itemDBID > 0 );
	}

	// If you need only the entity, call this fast rather than calling ExtractEntityAndDBID
	public static MetaChangeEntity ExtractEntity( UInt64 gdbid )
	{
		return ( (MetaChangeEntity)(uint)(gdbid >> 32) );
	}

	public static void ExtractEntityAndDBID( UInt64 gdbid, out MetaChangeEntity entity, out int dbid )
	{
		int _entity = (int)(uint)(gdbid >> 32);
		entity = ( (MetaChangeEntity)(_entity) );
		// Keeps only the low 32 bits, so an ID above int.MaxValue packed through the uint overload
		// comes back negative.
		int   _dbid = (int)gdbid;
		dbid = _dbid;
	}

};
