#nullable enable

using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    ///     This class performs the scrambling and descrambling of arbitrary key/value pairs
    /// </summary>
    [System.CLSCompliant(false)]
    public class TransformerBlobHandling
    {
        /// <summary>
        ///     Information that already has been looked up.
        /// </summary>
        private readonly Hashtable typePropInfo = new Hashtable();

        /// <summary>
        ///     Initializes a new instance of the <see cref="TransformerBlobHandling"/> class.
        /// </summary>
        public TransformerBlobHandling()
        {
        }

        /// <summary>
        ///     Descrambles a blob.
        /// </summary>
        /// <param name="ht">The table of key/value pairs.</param>
        /// <param name="blob">The data.</param>
        public void DeScrambleBlob(IDictionary ht, byte[] blob)
        {
            DeScrambleBlob(ht, blob, null);
        }

        /// <summary>
        ///     Descrambles a blob.
        /// </summary>
        /// <param name="typeMapper">
        ///     The type mapper needed to remap type hash codes found in serialized information to type
        ///     information needed for the current database schema version.
        /// </param>
        /// <param name="ht">The table of key/value pairs.</param>
        /// <param name="blob">The data.</param>
        public virtual void DeScrambleBlob(
            IDictionary ht,
            byte[]? blob,
            IHmiTypeInfoBase? typeMapper)
        {
            // do error checking
            if (ht == null)
            {
                throw new ArgumentNullException(nameof(ht));
            }

            // A null or empty blob leaves the table unchanged and does not read the header flag.
            if ((blob == null) || (blob.Length == 0))
            {
                return;
            }

            using (var memStm = new MemoryStream(blob))
            using (var rdr = new HmiTypeMapperUtahBinaryReader(memStm, typeMapper))
            {
                // The stored count is the number of pairs actually written, which after a partial
                // save can be fewer than the object's total property count.
                var count = rdr.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var key = rdr.ReadObject();
                    if (key is string stringKey)
                    {
                        // Interning lets many restored tables share a single string instance for
                        // each repeated property name.
                        key = string.Intern(stringKey);
                    }

                    var value = rdr.ReadObject();
                    // The indexer overwrites any existing entry, so later duplicate keys and
                    // stored values replace what the table already held.
                    ht[key] = value;
                }
            }
        }

        /// <summary>
        ///     Scrambles a blob.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="ht">The table of key/value pairs.</param>
        /// <param name="full">If full is false, then only modified data is scrambled.</param>
        /// <param name="typeMapper">
        ///     The type mapper needed to map type information in serialized data to version dependent
        ///     hash code values.
        /// </param>
        /// <returns>The data.</returns>
        public virtual byte[] ScrambleBlob(
            object component,
            IDictionary? ht,
            bool full,
            IHmiTypeInfoBase? typeMapper)
        {
            using (var memStm = new MemoryStream())
            using (var writer = new HmiTypeMapperUtahBinaryWriter(
                memStm,
                typeMapper,
                true))
            {
                if (ht != null && ht.Count > 0)
                {
                    var props = default(PropertyDescriptorCollection);
                    // In a partial save, properties marked DoNotSaveInBlob are kept elsewhere, so
                    // only keys that do not match one of them are written.
                    if (!full)
                    {
                        // Only a Type component is cached, because property sets looked up for an
                        // instance can differ from one instance to another.
                        if (component is Type)
                        {
                            props = typePropInfo[component] as PropertyDescriptorCollection;
                        }

                        if (props == null)
                        {
                            // gets us the new props that have been added to the property collection
                            Attribute[] myAttrs =
                            {
                                new DoNotSaveInBlobAttribute(),
                            };
                            // A Type component stands for its instances' properties, not for those of Type.
                            props = component is Type componentType
                                ? TypeDescriptor.GetProperties(componentType, myAttrs)
                                : TypeDescriptor.GetProperties(component, myAttrs);
                            if (component is Type ct)
                            {
                                typePropInfo[ct] = props;
                            }
                        }

                        // When no property collection is available, the method falls back to a
                        // full save.
                        full = props == null;
                    }

                    if (!full)
                    {
                        // The count has to be written before the pairs, so the filter is run once
                        // here and again in the write loop; both passes must use the same test, or
                        // the reader would go out of step with the data.
                        var count = 0;
                        foreach (DictionaryEntry de in ht!)
                        {
                            // Keys are cast to string here, so a partial save requires every key
                            // to be a string.
                            if (props!.Find((string)de.Key!, false) == null)
                            {
                                count++;
                            }
                        }

                        writer.Write(count);
                    }
                    else
                    {
                        writer.Write(ht!.Count);
                    }

                    foreach (DictionaryEntry de in ht)
                    {
                        if (full
                            || props!.Find((string)de.Key!, false) == null)
                        {
                            // Note: This code used to cast the objects to the default object type to ensure that the
                            // types passed are objects. The UtahWriter selects the most appropriate data type
                            // depending on the untyped object given. This cast was failing for HmiObjectHandle
                            // descendants.
                            writer.Write(de.Key);
                            writer.Write(de.Value);
                        }
                    }
                }
                else
                {
                    // An empty or null table is still written as a header and a zero count, so a
                    // reader can always parse the result.
                    writer.Write(0);
                }

                // Trimming the capacity to the length makes GetBuffer return exactly the written
                // bytes, without any unused tail or an extra copy.
                memStm.Capacity = (int)memStm.Length;
                return memStm.GetBuffer();
            }
        }
    }
}
