// Stand-in for the larger system's binary serializer (writer); not part of the transformer.
using System;
using System.Collections;
using System.IO;

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization
{
    /// <summary>
    /// Writes a file marker and then values, each behind its type code. Types that a derived writer
    /// numbers with Type2Index get an entry in the type table, written before the value that uses them.
    /// </summary>
    public class UtahBinaryWriter : BinaryWriter
    {
        private readonly Hashtable typeIndexes = new Hashtable();
        private readonly ArrayList newTypeNames = new ArrayList();

        /// <summary>
        /// Initializes the writer and writes the file marker.
        /// </summary>
        public UtahBinaryWriter(byte[] fileMarker, Stream output, SerializationContext context, CompressionLevel compressionLevel, bool leaveOpen)
            : base(output, System.Text.Encoding.UTF8, leaveOpen)
        {
            base.Write(fileMarker);
        }

        /// <summary>
        /// Writes a bool as one byte, without a type code.
        /// </summary>
        public new void Write(bool value)
        {
            base.Write(value);
        }

        /// <summary>
        /// Writes an int as four bytes, without a type code.
        /// </summary>
        public new void Write(int value)
        {
            base.Write(value);
        }

        /// <summary>
        /// Writes the bytes as they are, without a type code or a length.
        /// </summary>
        public new void Write(byte[] buffer)
        {
            base.Write(buffer);
        }

        /// <summary>
        /// Writes a value behind its type code.
        /// </summary>
        /// <exception cref="UtahSerializationException">The value's type is not supported.</exception>
        public void Write(object value)
        {
            BinaryType typeCode = value == null ? BinaryType.Null : this.GetSupportedTypeCode(value.GetType());

            // The value is written aside first, so that the type table entries it needs can go
            // before it.
            Stream output = this.OutStream;
            MemoryStream valueBytes = new MemoryStream();
            this.OutStream = valueBytes;
            bool written;
            try
            {
                written = typeCode == BinaryType.Null || (typeCode != BinaryType.Unknown && this.DoWriteBinary(value, typeCode));
            }
            finally
            {
                this.OutStream = output;
            }

            if (!written)
            {
                throw new UtahSerializationException("Type '" + value.GetType().FullName + "' cannot be serialized.");
            }

            foreach (string typeName in this.newTypeNames)
            {
                base.Write((byte)BinaryType.TypeName);
                base.Write((int)this.typeIndexes[typeName]);
                base.Write(typeName);
            }

            this.newTypeNames.Clear();
            base.Write((byte)typeCode);
            valueBytes.WriteTo(output);
        }

        /// <summary>
        /// Gets the type code of the base types, or Unknown.
        /// </summary>
        protected virtual BinaryType GetSupportedTypeCode(Type objectType)
        {
            return BaseTypeCodes.Of(objectType);
        }

        /// <summary>
        /// Writes a value of a base type; returns false for any other type code.
        /// </summary>
        protected virtual bool DoWriteBinary(object obj2Write, BinaryType typeCode)
        {
            switch (typeCode)
            {
                case BinaryType.String: base.Write((string)obj2Write); break;
                case BinaryType.Boolean: base.Write((bool)obj2Write); break;
                case BinaryType.Byte: base.Write((byte)obj2Write); break;
                case BinaryType.SByte: base.Write((sbyte)obj2Write); break;
                case BinaryType.Char: base.Write((char)obj2Write); break;
                case BinaryType.Int16: base.Write((short)obj2Write); break;
                case BinaryType.UInt16: base.Write((ushort)obj2Write); break;
                case BinaryType.Int32: base.Write((int)obj2Write); break;
                case BinaryType.UInt32: base.Write((uint)obj2Write); break;
                case BinaryType.Int64: base.Write((long)obj2Write); break;
                case BinaryType.UInt64: base.Write((ulong)obj2Write); break;
                case BinaryType.Single: base.Write((float)obj2Write); break;
                case BinaryType.Double: base.Write((double)obj2Write); break;
                case BinaryType.Decimal: base.Write((decimal)obj2Write); break;
                case BinaryType.Guid: base.Write(((Guid)obj2Write).ToByteArray()); break;
                case BinaryType.DateTime: base.Write(((DateTime)obj2Write).ToBinary()); break;
                case BinaryType.ByteArray:
                    base.Write(((byte[])obj2Write).Length);
                    base.Write((byte[])obj2Write);
                    break;
                default: return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the number of a type in this writer's type table, numbering a new type from 1 on.
        /// </summary>
        /// <param name="type">The type, or null for a type known by its name only.</param>
        /// <param name="fullName">The type's full name.</param>
        protected int Type2Index(Type type, string fullName)
        {
            string name = type?.FullName ?? fullName;
            object index = this.typeIndexes[name];
            if (index == null)
            {
                index = this.typeIndexes.Count + 1;
                this.typeIndexes[name] = index;
                this.newTypeNames.Add(name);
            }

            return (int)index;
        }
    }
}
