/*
 * Describes one experiment variant: the experiment it belongs to, its name, its selection weight,
 * and a value of one of a fixed set of primitive or List types. GetVariantValue returns that value
 * as a requested type and converts it when the stored type differs. BinWrite and BinRead serialize
 * the variant in a fixed order: version, experiment name, variant name, weight, the value's full
 * type name, then the value. The type name decides which reader call decodes the value, and
 * BinRead rejects data whose version is newer than cCurrentVersion.
 */
using System;
using System.Collections.Generic;

namespace ValvaVia
{
    public class FExperimentVariant : IBinReadWrite
    {
        /// <summary>
        /// BinWrite always writes this number, and BinRead refuses anything above it, so it should
        /// rise whenever the byte layout changes.
        /// </summary>
        public const uint cCurrentVersion = 0;

        public uint Version { get; set;}
        public string ExperimentName { get; set; }
        public string VariantName { get; set;}
        public uint VariantWeight { get; set; } 
        public object VariantValue { get; set; }

        /// <summary>
        /// Leaves every property at its default so that BinRead can fill them in.
        /// </summary>
        public FExperimentVariant()
        {
        }

        public FExperimentVariant(string _experimentName, string _variantName, uint _variantWeight, object _variantValue)
        {
            Version        = cCurrentVersion;
            ExperimentName = _experimentName;
            VariantName    = _variantName;
            VariantWeight  = _variantWeight;
            VariantValue   = _variantValue;
        }

        /// <summary>
        /// When the stored runtime type equals T exactly, the value is cast and true is returned.
        /// Otherwise Convert.ChangeType is tried, so a stored int 3 asked for as double gives 3.0.
        /// If that throws, the caller's default is output and false is returned. VariantValue must
        /// be non-null, because GetType is called on it.
        /// </summary>
        public bool GetVariantValue<T> (out T variantValue, T defaultVariantValue = default(T))
        {
            Type t1 = typeof(T);
            Type t2 = VariantValue.GetType();
            if ( t1 == t2 )
            {
                variantValue = (T) VariantValue;
                return true;
            }
            else
            {
                try
                {
                    // Convert.ChangeType needs an IConvertible value, so a stored List<int> asked
                    // for as List<long> lands in the catch.
                    T value = (T) Convert.ChangeType(VariantValue, typeof (T));
                    variantValue = value;
                    return true;
                }
                catch
                {
                    variantValue = defaultVariantValue;
                    return false;
                }
            }
        }

        // IBinReadWrite.

        public bool BinRead(FBinReader reader)
        {
            // Declared outside the try so that the catch can log which type name was being read.
            string valueTypeFullName = "";
            try
            {
                this.Version        = reader.ReadUInt();

                if (this.Version > cCurrentVersion)
                {
                    FCoreUtil.Warning("FExperimentVariant packet version ({0}) is a higher than we understand ({1})", this.Version,cCurrentVersion);
                    return false;
                }

                this.ExperimentName = reader.ReadString();
                this.VariantName    = reader.ReadString();
                this.VariantWeight  = reader.ReadUInt();
                valueTypeFullName   = reader.ReadString();
                // The name being resolved is the FullName that BinWrite stored. A null result ends
                // the read with false before any value bytes are consumed.
                Type valueType      = Type.GetType(valueTypeFullName);
                if (valueType == null)
                {
                    FCoreUtil.Error("Experiment variant could not create type: " + valueTypeFullName);
                    return false;
                }

                // These branches must match BinWrite's type set exactly. A type added to only one
                // side leaves its value bytes unread here, or unwritten there.
                if      (valueType == typeof(int))    this.VariantValue = reader.ReadInt();
                else if (valueType == typeof(short))  this.VariantValue = reader.ReadShort();
                else if (valueType == typeof(long))   this.VariantValue = reader.ReadLong();
                else if (valueType == typeof(float))  this.VariantValue = reader.ReadFloat();
                else if (valueType == typeof(double)) this.VariantValue = reader.ReadDouble();
                else if (valueType == typeof(bool))   this.VariantValue = reader.ReadBool();
                else if (valueType == typeof(string)) this.VariantValue = reader.ReadString();
                else if (valueType == typeof(List<float>))  this.VariantValue = reader.ReadFloatList(false);
                else if (valueType == typeof(List<double>)) this.VariantValue = reader.ReadDoubleList(false);
                else if (valueType == typeof(List<int>))    this.VariantValue = reader.ReadIntList(false);
                else if (valueType == typeof(List<short>))  this.VariantValue = reader.ReadShortList(false);
                else if (valueType == typeof(List<long>))   this.VariantValue = reader.ReadLongList(false);
                else if (valueType == typeof(List<bool>))   this.VariantValue = reader.ReadBoolList(false);
                else if (valueType == typeof(List<string>)) this.VariantValue = reader.ReadStringList(false);
                else
                {
                    FCoreUtil.Error("Unsupported type in experiment variant: " + valueType.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any reader exception becomes false. Properties already assigned above keep their
                // partly read values.
                FCoreUtil.Error("Exception reading experiment variant: " + ex);
                FCoreUtil.Error("valueTypeFullName: " + valueTypeFullName);
                return false;
            }

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            // The constant is written, not the Version property, so a variant that was read and
            // then written again is stamped with the current version.
            writer.Write(cCurrentVersion);
            writer.Write(this.ExperimentName);
            writer.Write(this.VariantName);
            writer.Write(this.VariantWeight);

            // VariantValue must be non-null. For a type outside these branches, the type name is
            // still written but no value follows, and BinRead returns false for it.
            Type valueType = this.VariantValue.GetType();
            writer.Write(valueType.FullName);
            if      (valueType == typeof(int))    writer.Write((int) this.VariantValue);
            else if (valueType == typeof(short))  writer.Write((short) this.VariantValue);
            else if (valueType == typeof(long))   writer.Write((long) this.VariantValue);
            else if (valueType == typeof(float))  writer.Write((float) this.VariantValue);
            else if (valueType == typeof(double)) writer.Write((double) this.VariantValue);
            else if (valueType == typeof(bool))   writer.Write((bool) this.VariantValue);
            else if (valueType == typeof(string)) writer.Write((string) this.VariantValue);
            else if (valueType == typeof(List<float>))  writer.Write((List<float>) this.VariantValue);
            else if (valueType == typeof(List<double>)) writer.Write((List<double>) this.VariantValue);
            else if (valueType == typeof(List<int>))    writer.Write((List<int>) this.VariantValue);
            else if (valueType == typeof(List<short>))  writer.Write((List<short>) this.VariantValue);
            else if (valueType == typeof(List<long>))   writer.Write((List<long>) this.VariantValue);
            else if (valueType == typeof(List<bool>))   writer.Write((List<bool>) this.VariantValue);
            else if (valueType == typeof(List<string>)) writer.Write((List<string>) this.VariantValue);
        }
    }
}
