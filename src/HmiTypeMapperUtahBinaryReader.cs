#nullable enable

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    using System;
    using System.IO;

    using Siemens.Welrator.Hmi.Utah.Common.Base;
    using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;

    /// <summary>
    ///     This class reads the binary .NET format for <see cref="HmiObjectHandle"/>.
    /// </summary>
    internal class HmiTypeMapperUtahBinaryReader : UtahBinaryReader
    {
        // the type information used for mapping from version specific hash codes to our database internal representation
        // we need the project specific mapper to be able to find actual version related hash values
        private readonly IHmiTypeInfoBase? projectTypeInfo;

        /// <summary>
        ///     Initializes a new instance of the <see cref="HmiTypeMapperUtahBinaryReader"/> class.
        /// </summary>
        /// <param name="inStream">
        ///     The input stream to read from.
        /// </param>
        /// <param name="projectTypeInfo">
        ///     The project specific type info which is needed to convert version independent
        ///     hash codes to type names or versions specific hash codes.
        ///     Can be <see langword="null"/> if we are reading from internal database.
        /// </param>
        /// <remarks>
        ///     <para>
        ///         If the serialized information indicates that a mapper is required to re-map the type
        ///         information within the serialized data <paramref name="projectTypeInfo"/> is required.
        ///     </para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        ///     <para>
        ///         <paramref name="inStream"/> is <see langword="null"/>.
        ///     </para>
        /// </exception>
        /// <exception cref="UtahSerializationException">
        ///     <para>
        ///         <paramref name="projectTypeInfo"/> is <see langword="null"/> but required to finish the
        ///         deserialization.
        ///     </para>
        /// </exception>
        public HmiTypeMapperUtahBinaryReader(Stream inStream, IHmiTypeInfoBase? projectTypeInfo)
        : base(HmiTypeMapperUtahBinaryWriter.FileMarker, inStream, false)
        {
            // The first value in the stream is a flag written with the data; when it is set, the
            // saved hash codes are version independent and can only be resolved through the
            // project type info, so a missing mapper fails here rather than at the first handle
            // read.
            var mapped = ReadBoolean();
            if (mapped && (projectTypeInfo == null))
            {
                throw new UtahSerializationException(
                    "The serialized data indicates that the 'IHmiTypeInfoBase' interface must be" +
                    " provided.");
            }

            // Stays null when the data does not need remapping; ReadHandle then resolves hash
            // codes through the reader's own type index instead.
            this.projectTypeInfo = mapped ? projectTypeInfo : null;
        }

        /// <summary>
        ///     Gets the supported type code.
        /// </summary>
        /// <param name="objectType">
        ///     The type to look up.
        /// </param>
        /// <returns>
        ///     The supported type code.
        /// </returns>
        protected override BinaryType GetSupportedTypeCode(Type objectType)
        {
            // Base types take precedence, so the HmiObjectHandle code is only reported for types
            // the base reader does not already handle.
            var tc = base.GetSupportedTypeCode(objectType);
            if (tc != BinaryType.Unknown)
            {
                return tc;
            }

            if (objectType == typeof(HmiObjectHandle))
            {
                return BinaryType.HmiObjectHandle;
            }

            return BinaryType.Unknown;
        }

        /// <summary>
        ///     Reads one object.
        /// </summary>
        /// <param name="typeCode">
        ///     The current type code.
        /// </param>
        /// <param name="deserializedObject">
        ///     Read object.
        /// </param>
        /// <returns>
        ///     <see langword="true"/> if read, otherwise <see langword="false"/>.
        /// </returns>
        protected override bool DoReadBinary(BinaryType typeCode, out object? deserializedObject)
        {
            // The base reader gets the first chance at every type code; only a code it declines is
            // checked against the handle code.
            if (base.DoReadBinary(typeCode, out deserializedObject))
            {
                return true;
            }

            if (typeCode == BinaryType.HmiObjectHandle)
            {
                deserializedObject = ReadHandle();
                return true;
            }

            // Returning false with a null object leaves an unknown type code to the caller.
            deserializedObject = null;
            return false;
        }

        /// <summary>
        /// Reads a handle from an input stream.
        /// </summary>
        /// <returns>The read handle.</returns>
        /// <exception cref="UtahSerializationException">If hash id was not readable or empty.</exception>
        private HmiObjectHandle ReadHandle()
        {
            // A zero hash id marks an empty handle, and in that case no Guid bytes follow it in
            // the stream.
            var hashId = ReadInt32();
            if (hashId == 0)
            {
                return HmiObjectHandle.Empty;
            }

            // The Guid is read before the type is resolved, so the stream position is the same
            // whichever lookup path is taken.
            var id = new Guid(ReadBytes(16));

            Type? actualType;
            string? typeName = null;
            if (projectTypeInfo != null)
            {
                // hashId that was saved is independent of version we are reading!

                // which means we need to get our version specific hash id
                actualType = projectTypeInfo.GetTypeFromHashCode(hashId);
                // When the type itself cannot be resolved, the name is tried next, so a handle to
                // a type that is not loaded can still be built from its name.
                if (actualType == null)
                {
                    typeName = projectTypeInfo.GetTypeNameFromHashCode(hashId);
                }
            }
            else
            {
                // Without a project mapper, the hash id is taken as an index into this reader's
                // own type table.
                actualType = Index2Type(hashId, false);
                if (actualType == null)
                {
                    typeName = Index2TypeName(hashId);
                }
            }

            if (actualType != null)
            {
                return new HmiObjectHandle(actualType, id);
            }
            else if (typeName != null)
            {
#pragma warning disable CS0612 // Type or member is obsolete.
                // Building from the name is the fallback for unresolved types and uses the
                // obsolete constructor, hence the suppressed warning.
                return new HmiObjectHandle(typeName, id);
#pragma warning restore CS0612 // Type or member is obsolete.
            }

            // Reached only when neither a type nor a type name is known for the hash id.
            throw new UtahSerializationException(
                "Can not get valid type name from byte stream. Could not create HmiObjectHandle.");
        }
    }
}
