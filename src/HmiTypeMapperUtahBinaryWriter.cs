/*
 * Serializes data through the base Utah binary writer and adds one extra type code so that
 * HmiObjectHandle values can also be written. The constructor passes a fixed marker with no
 * compression, then writes a flag saying whether project type info was supplied. During
 * serialization the base type mapping is always tried first and the custom code is only a
 * fallback. DoWriteBinary routes that code to WriteHandle, which writes a type code followed by
 * the handle id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    internal class HmiTypeMapperUtahBinaryWriter
        : UtahBinaryWriter
    {
        /// <summary>
        /// Optional; when null, handle type codes come from the base writer's Type2Index instead of
        /// the project's GetHashCodeForType.
        /// </summary>
        private readonly IHmiTypeInfoBase projectTypeInfo;

        /// <summary>
        /// Four ASCII bytes handed to the base constructor as the stream's marker.
        /// </summary>
        internal static readonly byte[] FileMarker = new byte[] { (byte)'D', (byte)'B', (byte)'T', (byte)'M' };

        /// <summary>
        /// This is our internal BinaryType for HmiTypeMapperUtahBinaryWriter for writing type code which Utah doesn't support.
        /// </summary>
        [SuppressMessage(Constants.StyleCop.Constants.CATEGORY_STYLE_CS, Constants.StyleCop.Constants.RULE_VARIABLENAMESCAMELCASED)]
        internal enum dbCustomType : byte
        {
            /// <summary>
            /// type code maps HmiObjectHandle.
            /// </summary>
            HmiObjectHandle = 192
        };

        public HmiTypeMapperUtahBinaryWriter(Stream outStream, IHmiTypeInfoBase projectTypeInfo, bool leaveOpen = false) : base(HmiTypeMapperUtahBinaryWriter.FileMarker, outStream, SerializationContext.FileSystem, CompressionLevel.NoCompression, leaveOpen)
        {
            // The boolean written next records which of the two type-code sources WriteHandle will
            // use, and it precedes any value the caller writes.
            this.projectTypeInfo = projectTypeInfo;

            // Save project type info in destination archive
            this.Write(projectTypeInfo != null);
        }

        protected override BinaryType GetSupportedTypeCode(Type objectType)
        {
            // Base codes take precedence, so the custom code 192 is returned only for types the
            // base writer reports as Unknown.
            BinaryType typeCode = base.GetSupportedTypeCode(objectType);

            if (BinaryType.Unknown != typeCode)
            {
                return typeCode;
            }

            if (objectType == typeof(HmiObjectHandle))
            {
                return (BinaryType)HmiTypeMapperUtahBinaryWriter.dbCustomType.HmiObjectHandle;
            }

            return BinaryType.Unknown;
        }

        protected override bool DoWriteBinary(Object obj2Write, BinaryType typeCode)
        {
            // The base writer gets the first chance at every code; only when it declines is the
            // custom code checked, and any other code returns false.
            if (base.DoWriteBinary(obj2Write, typeCode))
            {
                return true;
            }

            if (typeCode == (BinaryType)HmiTypeMapperUtahBinaryWriter.dbCustomType.HmiObjectHandle)
            {
                this.WriteHandle((HmiObjectHandle)obj2Write);
                return true;
            }

            return false;
        }

        private void WriteHandle(HmiObjectHandle handle)
        {
            // An empty handle is written as the int 0 with no id bytes after it.
            if (handle.IsEmpty)
            {
                this.Write(0);
            }
            else
            {
                int typeCode;

                // convert the type name to the most recent type name used by the project
                if (this.projectTypeInfo != null)
                {
                    // With project type info present, the code comes from the full type name alone
                    // and HmiType is not consulted.
                    typeCode = this.projectTypeInfo.GetHashCodeForType(handle.HmiTypeFullName);
                }
                else
                {
                    typeCode = this.Type2Index(handle.HmiType, handle.HmiTypeFullName);
                }

                this.Write(typeCode);
                // The id bytes always follow the type code for a non-empty handle.
                this.Write(handle.Id.ToByteArray());
            }
        }
    }
}
