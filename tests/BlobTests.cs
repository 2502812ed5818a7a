/*
 * Packs a property bag into a blob and unpacks it again, through the transformer and through
 * TransformerBlobHandling, and checks what comes back. The boolean argument to ScrambleBlob
 * chooses between a full save and a partial one. The type info argument decides whether a blob can
 * be read by a handler that has no type info. Handles to types that are not loaded are also
 * covered: they keep their full name and id.
 */
using System;
using System.Collections;

using Host;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Xunit;

namespace Database.Transformer.Tests
{
    /// <summary>
    /// Component type for the partial-save test. Only Cache carries DoNotSaveInBlob, so only Cache
    /// should be dropped from a partial blob.
    /// </summary>
    public class Panel
    {
        public string Title { get; set; }

        [DoNotSaveInBlob]
        public string Cache { get; set; }
    }

    public class BlobTests
    {
        [Fact]
        public void Transformer_PacksAndUnpacksPropertyBag_WithTypeInfo()
        {
            // The default host registers HmiBasic and wires the transformer to a context with a
            // TypeInfoService, so its blobs are written with type info.
            TestHost host = new TestHost();
            Hashtable bag = Bag();
            Hashtable unpacked = new Hashtable();
            // With true as the third argument, every entry is expected back, including the null
            // value and HmiObjectHandle.Empty.
            host.Transformer.DeScrambleBlob(unpacked, host.Transformer.ScrambleBlob(new Panel(), bag, true));

            TestHost.AssertSameBag(bag, unpacked);
        }

        [Fact]
        public void BlobHandling_PacksAndUnpacksPropertyBag_WithoutTypeInfo()
        {
            TransformerBlobHandling blobHandling = new TransformerBlobHandling();
            Hashtable bag = Bag();
            Hashtable unpacked = new Hashtable();
            blobHandling.DeScrambleBlob(unpacked, blobHandling.ScrambleBlob(new Panel(), bag, true, null));

            TestHost.AssertSameBag(bag, unpacked);
        }

        [Fact]
        public void PartialSave_LeavesOutDoNotSaveInBlobProperties()
        {
            TransformerBlobHandling blobHandling = new TransformerBlobHandling();
            // "Extra" is not a property of Panel, yet it is expected to survive. Only the marked
            // property is left out, not the unknown ones.
            Hashtable bag = new Hashtable { { "Title", "Main" }, { "Cache", "stale" }, { "Extra", 1 } };
            // The component may be an instance or its Type; both are expected to yield the same
            // filtered bag.
            foreach (object component in new object[] { new Panel(), typeof(Panel) })
            {
                Hashtable unpacked = new Hashtable();
                blobHandling.DeScrambleBlob(unpacked, blobHandling.ScrambleBlob(component, bag, false, null));
                TestHost.AssertSameBag(new Hashtable { { "Title", "Main" }, { "Extra", 1 } }, unpacked);
            }
        }

        [Fact]
        public void Blob_WrittenWithTypeInfo_CannotBeReadWithout()
        {
            TestHost host = new TestHost();
            // A null component is accepted when the full save is requested.
            byte[] blob = host.Transformer.ScrambleBlob(null, Bag(), true);

            // The type-info layout is one-way: a handler built without type info throws on such a
            // blob.
            Assert.Throws<UtahSerializationException>(() => new TransformerBlobHandling().DeScrambleBlob(new Hashtable(), blob));
        }

        [Fact]
        public void Blob_WrittenWithoutTypeInfo_ReadsWithTypeInfo()
        {
            TestHost host = new TestHost();
            Hashtable bag = Bag();
            Hashtable unpacked = new Hashtable();
            // The other direction works: a blob packed with a null type info unpacks through the
            // transformer that has type info.
            host.Transformer.DeScrambleBlob(unpacked, new TransformerBlobHandling().ScrambleBlob(null, bag, true, null));

            TestHost.AssertSameBag(bag, unpacked);
        }

        [Fact]
        public void Handle_ToTypeThatIsNotLoaded_ComesBackByName()
        {
            TestHost host = new TestHost();
            TransformerBlobHandling blobHandling = new TransformerBlobHandling();
            Guid id = Guid.NewGuid();
#pragma warning disable CS0612
            // The constructor that takes only a type name is marked obsolete, so its warning is
            // suppressed around this line.
            Hashtable bag = new Hashtable { { "Target", new HmiObjectHandle("Plant.NotLoaded", id) } };
#pragma warning restore CS0612
            // The round trip is run once with the host's type info and once with none, covering
            // both layouts.
            foreach (IHmiTypeInfoBase typeInfo in new[] { host.TypeInfo, null })
            {
                Hashtable unpacked = new Hashtable();
                blobHandling.DeScrambleBlob(unpacked, blobHandling.ScrambleBlob(null, bag, true, typeInfo), typeInfo);
                HmiObjectHandle handle = (HmiObjectHandle)unpacked["Target"];
                // No loaded type has that name, so HmiType comes back null while the name and id
                // are kept.
                Assert.Equal((null, "Plant.NotLoaded", id), (handle.HmiType, handle.HmiTypeFullName, handle.Id));
            }
        }

        /// <summary>
        /// Builds a bag with one value of several base types, plus a null, plus handles. Two of the
        /// handles share a type and one uses another type, so both repeated and distinct handle
        /// types occur. It also includes the empty handle.
        /// </summary>
        private static Hashtable Bag()
        {
            return new Hashtable
            {
                { "Text", "Hello" },
                { "Width", 640 },
                { "Visible", true },
                { "Id", Guid.NewGuid() },
                { "Stamp", new DateTime(2026, 12, 13, 10, 11, 12, DateTimeKind.Utc) },
                { "Data", new byte[] { 1, 2, 3 } },
                { "Nothing", null },
                { "Target", new HmiObjectHandle(typeof(TextObject), Guid.NewGuid()) },
                { "Label", new HmiObjectHandle(typeof(TextObject), Guid.NewGuid()) },
                { "Owner", new HmiObjectHandle(typeof(PersistObject), Guid.NewGuid()) },
                { "NoTarget", HmiObjectHandle.Empty },
            };
        }
    }
}
