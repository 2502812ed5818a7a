// Stand-in for the larger system's binary serializer (type codes and options); not part of the transformer.
using System;

namespace Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization
{
    /// <summary>
    /// The code written before each value, saying how the value is laid out.
    /// </summary>
    public enum BinaryType : byte
    {
        /// <summary>Not a supported type.</summary>
        Unknown = 0,
        /// <summary>A null value; nothing follows.</summary>
        Null,
        /// <summary>A length-prefixed UTF-8 string.</summary>
        String,
        /// <summary>A bool.</summary>
        Boolean,
        /// <summary>A byte.</summary>
        Byte,
        /// <summary>A signed byte.</summary>
        SByte,
        /// <summary>A char.</summary>
        Char,
        /// <summary>A 16-bit integer.</summary>
        Int16,
        /// <summary>An unsigned 16-bit integer.</summary>
        UInt16,
        /// <summary>A 32-bit integer.</summary>
        Int32,
        /// <summary>An unsigned 32-bit integer.</summary>
        UInt32,
        /// <summary>A 64-bit integer.</summary>
        Int64,
        /// <summary>An unsigned 64-bit integer.</summary>
        UInt64,
        /// <summary>A float.</summary>
        Single,
        /// <summary>A double.</summary>
        Double,
        /// <summary>A decimal.</summary>
        Decimal,
        /// <summary>A Guid as 16 bytes.</summary>
        Guid,
        /// <summary>A DateTime as its 64-bit binary form.</summary>
        DateTime,
        /// <summary>A length-prefixed byte array.</summary>
        ByteArray,
        /// <summary>An object handle, written by a derived writer.</summary>
        HmiObjectHandle = 192,
        /// <summary>An entry of the type table: a type number and a type name, before the value that uses it.</summary>
        TypeName = 255
    }

    /// <summary>
    /// The type codes of the base types, which writer and reader share.
    /// </summary>
    internal static class BaseTypeCodes
    {
        /// <summary>
        /// Gets the code of a base type, or Unknown.
        /// </summary>
        internal static BinaryType Of(Type objectType)
        {
            if (objectType == typeof(byte[]))
            {
                return BinaryType.ByteArray;
            }

            if (objectType == typeof(Guid) || objectType == typeof(DateTime) || objectType == typeof(decimal) || objectType == typeof(string)
                || (objectType.IsPrimitive && objectType != typeof(IntPtr) && objectType != typeof(UIntPtr)))
            {
                return (BinaryType)Enum.Parse(typeof(BinaryType), objectType.Name);
            }

            return BinaryType.Unknown;
        }
    }

    /// <summary>
    /// Where serialized data goes.
    /// </summary>
    public enum SerializationContext
    {
        /// <summary>A file or a database blob.</summary>
        FileSystem
    }

    /// <summary>
    /// How serialized data is compressed.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>Not compressed.</summary>
        NoCompression
    }

    /// <summary>
    /// Serialized data that cannot be written or read.
    /// </summary>
    [Serializable]
    public class UtahSerializationException : Exception
    {
        /// <summary>
        /// Initializes the exception with its message.
        /// </summary>
        public UtahSerializationException(string message)
            : base(message)
        {
        }
    }
}
