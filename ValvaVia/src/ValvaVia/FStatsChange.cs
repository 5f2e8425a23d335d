using System;

namespace ValvaVia {

	/// <summary>
	/// Simple container that holds part of a stats request. It works with keys mostly (even though it originally only supported unquantified stats).
	/// </summary>
	public class FStatsChange : IBinReadWrite {

#region Constants

		/// <summary>
		/// Current version for serialization.
		/// Will need to be incremented for major changes to the binary/xml format.
		/// This will not ensure perfect backwards compatibility.
		/// </summary>
		private const uint cCurrentVersion = 0;

#endregion

#region Properties

		public StatsChangeVerb Verb {
			get;
			set;
		}

		/// <summary>
		/// For unquantifed prop, this is the prop name. For quantified, this is the property name of the quantity.
		/// </summary>
		public string PropertyName {
			get;
			set;
		}

		/// <summary>
		/// Only valid for quantified props, this is the key that identifies projects within the quantity list.
		/// </summary>
		public string Key {
			get;
			set;
		}

		/// <summary>
		/// Only valid for quantified props, this is the initial quantity that the key was added with.
		/// The value is not set after add and is only used for debugging
		/// </summary>
		public ulong Quantity {
			get;
			set;
		}

		/// <summary>
		/// UTC timestamp of creation.
		/// Not valid on client side until server timestamps the change and returns it.
		/// </summary>
		public DateTime Timestamp {
			get;
			set;
		}

#endregion

#region Construction

		public FStatsChange() {

		}

		public FStatsChange(StatsChangeVerb verb, string propertyName, string key, ulong quantity, DateTime timestamp) {
			Verb = verb;
			PropertyName = propertyName;
			Key = key;
			Quantity = quantity;
			Timestamp = timestamp;
		}

#endregion

#region IBinarySerializable

		/// <summary>
		/// The header version is read and ignored. Fields must be read in the same order BinWrite
		/// writes them.
		/// </summary>
		public bool BinRead(FBinReader reader) {

			// Read header
			reader.ReadUInt();

			// This is an Enum that is unremapped.. it lets user modify, but does not have any bitwise operations..
			this.Verb = reader.ReadUnremappedEnumFromInt<StatsChangeVerb>(StatsChangeVerb.None);
			this.PropertyName = reader.ReadString();
			// Key may be null, so it uses the nullable-string encoding, while PropertyName uses
			// the plain one.
			this.Key = reader.ReadNullableString();
			this.Quantity = reader.ReadUlong();
			this.Timestamp = reader.ReadDateTime();

			return true;
		}

		/// <summary>
		/// Layout is a uint version, the verb as int, PropertyName, a nullable Key, a ulong
		/// Quantity and then the Timestamp. Changing this order or any type breaks existing
		/// readers.
		/// </summary>
		public void BinWrite(FBinWriter writer) {

			// Write header
			writer.Write(cCurrentVersion);

			// write the Enum as is, and do not remap and set .. there are no bidirectional operations done on <= 127 that might have issues..
			writer.Write((int)this.Verb);

			writer.Write(this.PropertyName);
			writer.WriteNullableString(this.Key);
			writer.Write(this.Quantity);
			writer.Write(this.Timestamp);
		}

#endregion
			
	}

}
