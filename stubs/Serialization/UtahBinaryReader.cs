// Stand-in for the larger system's binary serializer (reader); not part of the transformer.
using System;
using System.Collections;
using System.IO;

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization
{
    /// <summary>
    /// Reads what UtahBinaryWriter wrote: the file marker, then values behind their type codes, and
    /// the type table entries in between.
    /// </summary>
    public class UtahBinaryReader : BinaryReader
    {
        private readonly Hashtable typeNames = new Hashtable();

        /// <summary>
        /// Initializes the reader and checks the file marker.
        /// </summary>
        /// <exception cref="UtahSerializationException">The stream does not start with the marker.</exception>
        public UtahBinaryReader(byte[] fileMarker, Stream input, bool leaveOpen)
            : base(input, System.Text.Encoding.UTF8, leaveOpen)
        {
            byte[] marker = this.ReadBytes(fileMarker.Length);
            if (marker.Length != fileMarker.Length || !((IStructuralEquatable)marker).Equals(fileMarker, StructuralComparisons.StructuralEqualityComparer))
            {
                throw new UtahSerializationException("The data does not start with the expected file marker.");
            }
        }

        /// <summary>
        /// Reads the next value.
        /// </summary>
        /// <exception cref="UtahSerializationException">The type code is not known.</exception>
        public object ReadObject()
        {
            BinaryType typeCode = (BinaryType)this.ReadByte();
            while (typeCode == BinaryType.TypeName)
            {
                int index = this.ReadInt32();
                this.typeNames[index] = this.ReadString();
                typeCode = (BinaryType)this.ReadByte();
            }

            object value = null;
            if (typeCode != BinaryType.Null && !this.DoReadBinary(typeCode, out value))
            {
                throw new UtahSerializationException("Unknown type code " + (byte)typeCode + " in the data.");
            }

            return value;
        }

        /// <summary>
        /// Gets the type code of the base types, or Unknown.
        /// </summary>
        protected virtual BinaryType GetSupportedTypeCode(Type objectType)
        {
            return BaseTypeCodes.Of(objectType);
        }

        /// <summary>
        /// Reads a value of a base type; returns false for any other type code.
        /// </summary>
        protected virtual bool DoReadBinary(BinaryType typeCode, out object deserializedObject)
        {
            switch (typeCode)
            {
                case BinaryType.String: deserializedObject = this.ReadString(); break;
                case BinaryType.Boolean: deserializedObject = this.ReadBoolean(); break;
                case BinaryType.Byte: deserializedObject = this.ReadByte(); break;
                case BinaryType.SByte: deserializedObject = this.ReadSByte(); break;
                case BinaryType.Char: deserializedObject = this.ReadChar(); break;
                case BinaryType.Int16: deserializedObject = this.ReadInt16(); break;
                case BinaryType.UInt16: deserializedObject = this.ReadUInt16(); break;
                case BinaryType.Int32: deserializedObject = this.ReadInt32(); break;
                case BinaryType.UInt32: deserializedObject = this.ReadUInt32(); break;
                case BinaryType.Int64: deserializedObject = this.ReadInt64(); break;
                case BinaryType.UInt64: deserializedObject = this.ReadUInt64(); break;
                case BinaryType.Single: deserializedObject = this.ReadSingle(); break;
                case BinaryType.Double: deserializedObject = this.ReadDouble(); break;
                case BinaryType.Decimal: deserializedObject = this.ReadDecimal(); break;
                case BinaryType.Guid: deserializedObject = new Guid(this.ReadBytes(16)); break;
                case BinaryType.DateTime: deserializedObject = DateTime.FromBinary(this.ReadInt64()); break;
                case BinaryType.ByteArray: deserializedObject = this.ReadBytes(this.ReadInt32()); break;
                default:
                    deserializedObject = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the type of a number of the type table, or null when it is not loaded and throwOnError is false.
        /// </summary>
        /// <exception cref="UtahSerializationException">The type is not loaded and throwOnError is true.</exception>
        protected Type Index2Type(int index, bool throwOnError)
        {
            string name = this.Index2TypeName(index);
            if (name != null)
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(name, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }

            if (throwOnError)
            {
                throw new UtahSerializationException("Type number " + index + " names no loaded type.");
            }

            return null;
        }

        /// <summary>
        /// Gets the full type name of a number of the type table, or null.
        /// </summary>
        protected string Index2TypeName(int index)
        {
            return (string)this.typeNames[index];
        }
    }
}
