/*
 * Tests for the database transformer, which maps HmiBasic-derived types to table descriptions,
 * writes persist objects into DataSet rows and reads them back through either a DataSet or a
 * DataTableReader. Each test builds a fresh TestHost, saves a PersistObject to get its meta object
 * and row, and then checks columns or a reloaded object. Forward and back references are written
 * and read with the same boolean, where true selects the forward list and false selects the
 * back-reference table. The helpers at the end build reference lists and reduce them to comparable
 * arrays.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using Host;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Xunit;

namespace Database.Transformer.Tests
{
    /// <summary>
    /// Carries only a table version. The AddType test uses it with the other two versioned types to
    /// watch how the transformer version changes.
    /// </summary>
    [DatabaseTable("V31Table", Version = "3.1")]
    public class MetaV31 : HmiBasic
    {
    }

    [DatabaseTable("V42Table", Version = "4.2")]
    public class MetaV42 : HmiBasic
    {
    }

    [DatabaseTable("V37Table", Version = "3.7")]
    public class MetaV37 : HmiBasic
    {
    }

    [DatabaseTable("ListOwnerTable", Version = "1.0")]
    public class ListOwner : HmiBasic
    {
        /// <summary>
        /// Child table nested in its owner type. The AddType test expects it to be registered along
        /// with ListOwner, and the ChildList test links its rows to the owner through the OwnerId
        /// column.
        /// </summary>
        [DatabaseTable("ListItemTable", Version = "1.0")]
        public class Item
        {
            [DatabaseColumn(false, PrimaryKey = true)]
            public Guid ItemId;
            [DatabaseColumn(false, ForeignKey = true)]
            public Guid OwnerId;
            /// <summary>
            /// Marked as both session column and foreign key, so it takes part in the link to the
            /// owner as well as OwnerId.
            /// </summary>
            [DatabaseColumn(false, SessionId = true, ForeignKey = true)]
            public short SessionId;
            [DatabaseColumn(true, 50)]
            public string Text;
        }
    }

    public class TransformerTests
    {
        [Fact]
        public void AddType_AddsDescriptionsOnceAndRaisesTheVersion()
        {
            HmiBasicTransformer transformer = new HmiBasicTransformer();
            transformer.AddType(typeof(HmiBasic));
            Assert.Equal("HmiBasicTable", ((DatabaseDescription)Assert.Single(transformer.DatabaseDescriptions)).TableName);

            // With these expectations, 3.1 leaves the version at (3,4), 4.2 replaces both parts
            // with (4,2), and 3.7 keeps major 4 but lifts the minor to 7. A higher major therefore
            // brings its own minor, and a lower major can only raise the minor.
            transformer.AddType(typeof(MetaV31));
            Assert.Equal((3, 4), (transformer.TransformerMajorVersion, transformer.TransformerMinorVersion));
            transformer.AddType(typeof(MetaV42));
            Assert.Equal((4, 2), (transformer.TransformerMajorVersion, transformer.TransformerMinorVersion));
            transformer.AddType(typeof(MetaV37));
            Assert.Equal((4, 7), (transformer.TransformerMajorVersion, transformer.TransformerMinorVersion));

            // Adding ListOwner also adds its nested Item description, and the second call adds
            // nothing. That gives 4 + 2 = 6 descriptions, with MetaTypes kept in the order they
            // were added.
            transformer.AddType(typeof(ListOwner));
            transformer.AddType(typeof(ListOwner));
            Assert.Equal(6, transformer.DatabaseDescriptions.Count);
            Assert.Equal(new[] { typeof(HmiBasic), typeof(MetaV31), typeof(MetaV42), typeof(MetaV37), typeof(ListOwner), typeof(ListOwner.Item) }, transformer.MetaTypes.Cast<Type>());
        }

        [Fact]
        public void SaveAndLoad_ThroughDataSet_RestoresTheObject()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Screen_1");
            // The parent handle is typed PersistObject, so the row's parent type code is expected
            // to equal the object's own type code.
            saved.Parent = new HmiObjectHandle(typeof(PersistObject), Guid.NewGuid());
            saved.Container = new HmiObjectHandle(typeof(TextObject), Guid.NewGuid());
            saved.DeviceNumber = 7;
            saved.Locked = true;
            saved.Prototype = true;
            host.Save(saved);

            DataRow row = Assert.Single(host.Table.Rows.Cast<DataRow>());
            Assert.Equal(host.TypeInfo.GetHashCodeForType(typeof(PersistObject)), row["ObjTypeCode"]);
            Assert.Equal(row["ObjTypeCode"], row["ObjParentTypeCode"]);
            // Version columns come back as shorts, so the expected pair is cast to short for Equal
            // to match the boxed values.
            Assert.Equal(((short)3, (short)4), (row["ObjMajorVersion"], row["ObjMinorVersion"]));

            PersistObject loaded = host.Load(host.Meta(saved.Id));
            Assert.Equal((saved.Id, saved.Name, saved.Parent, saved.Container), (loaded.Id, loaded.Name, loaded.Parent, loaded.Container));
            Assert.Equal((saved.CreateTime, saved.LastModified, 7, true, true), (loaded.CreateTime, loaded.LastModified, loaded.DeviceNumber, loaded.Locked, loaded.Prototype));
            // A freshly loaded object must not count as newly created, although the saved one was.
            Assert.False(loaded.Created);
        }

        [Fact]
        public void Load_ThroughDataReader_RestoresTheObject()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Pump");
            saved.Parent = new HmiObjectHandle(typeof(PersistObject), Guid.NewGuid());
            saved.DeviceNumber = 9;
            host.Save(saved);

            using (DataTableReader reader = host.Data.CreateDataReader(host.Table))
            {
                Assert.True(reader.Read());
                // Builds the meta object straight from the reader's current row instead of from
                // the DataSet.
                PersistObject loaded = host.Load(new HmiBasic(host.Context, reader));
                // Container was never set before saving, so it is expected to load as the empty
                // handle.
                Assert.Equal((saved.Id, "Pump", saved.Parent, HmiObjectHandle.Empty), (loaded.Id, loaded.Name, loaded.Parent, loaded.Container));
                Assert.Equal((saved.CreateTime, 9), (loaded.CreateTime, loaded.DeviceNumber));
            }
        }

        [Fact]
        public void Save_UnmodifiedObject_WritesNothing()
        {
            TestHost host = new TestHost();
            PersistObject persistObject = TestHost.NewObject("Old");
            host.Save(persistObject);
            // Clearing both flags marks the object as unchanged. The second Save must then skip
            // it, and the row keeps "Old" even though Name is now "New".
            persistObject.Created = false;
            persistObject.Modified = false;
            persistObject.Name = "New";
            host.Save(persistObject);

            Assert.Equal("Old", Assert.Single(host.Table.Rows.Cast<DataRow>())["ObjName"]);
        }

        [Fact]
        public void Save_LongName_IsCutAt128Characters()
        {
            TestHost host = new TestHost();
            // 129 characters in total: 127 'x' then "yz". Cutting at 128 keeps the 'y' and drops
            // the 'z'.
            PersistObject saved = TestHost.NewObject(new string('x', 127) + "yz");
            host.Save(saved);

            Assert.Equal(new string('x', 127) + "y", host.Load(host.Meta(saved.Id)).Name);
        }

        [Fact]
        public void Save_UnresolvedNamedParent_AddsNamedReferenceRow()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Child");
            // The parent is given by name rather than by Guid, so it can't be written as an id
            // yet.
            saved.Parent = new HmiObjectHandle(typeof(PersistObject), "Screen_2");
            // FillMetaObjectFromObject records unresolved names in MigrationHelper, so the meta
            // object needs one attached before the call.
            HmiBasic meta = new HmiBasic(host.Context, host.Data) { MigrationHelper = HostDataSets.CreateMigrationHelper() };
            host.Transformer.FillMetaObjectFromObject(meta, saved);

            // One named-reference row is expected. It names the table, the key column, the column
            // to patch and the target name, and is neither resolved nor flagged for a back
            // reference.
            DataRow named = Assert.Single(meta.MigrationHelper.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal((saved.Id, "HmiBasicTable", "ObjId", "ParentId", "Screen_2"), (named["ObjId"], named["TableName"], named["KeyColumn"], named["ColNameOfRef"], named["NameOfRef"]));
            Assert.Equal((host.TypeInfo.GetHashCodeForType(typeof(PersistObject)), false, false), (named["TypeOfRef"], named["AddBackRef"], named["Resolved"]));
            // Until the name is resolved, the parent column holds Guid.Empty.
            Assert.Equal(Guid.Empty, host.Table.Rows[0]["ParentId"]);
        }

        [Fact]
        public void ForwardReferences_WrittenAndRead_KeepTheirTargets()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Screen");
            HmiBasic meta = host.Save(saved);
            HmiObjectReferences references = TwoReferences();
            host.Transformer.WriteReferences(meta, references, true);

            PersistObject loaded = new PersistObject(typeof(PersistObject));
            host.Transformer.ReadReferences(host.Meta(saved.Id), loaded, true);
            Assert.Equal(Handles(references.References), Handles(loaded.ForwardReferences));

            // Writing an empty list must clear the column to DBNull, and reading it back must then
            // give an empty list rather than keep the old entries.
            host.Transformer.WriteReferences(meta, new HmiObjectReferences(new ArrayList()), true);
            Assert.Equal(DBNull.Value, host.Table.Rows[0]["ForwardRefs"]);
            host.Transformer.ReadReferences(host.Meta(saved.Id), loaded, true);
            Assert.Empty(loaded.ForwardReferences);
        }

        [Fact]
        public void ForwardReferences_LongerThanTheColumn_Throw()
        {
            TestHost host = new TestHost();
            HmiBasic meta = host.Save(TestHost.NewObject("Screen"));
            HmiObjectReferences references = new HmiObjectReferences(new ArrayList());
            // 501 references are more than the forward-reference column can hold, so
            // WriteReferences is expected to throw ArgumentException instead of cutting the list.
            for (int i = 0; i < 501; i++)
            {
                references.Add(TestHost.Reference(typeof(TextObject)));
            }

            Assert.Throws<ArgumentException>(() => host.Transformer.WriteReferences(meta, references, true));
        }

        [Fact]
        public void BackReferences_WrittenAndReadThroughDataSet()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Source");
            HmiObjectReferences references = WriteBackReferences(host, saved);

            PersistObject loaded = new PersistObject(typeof(PersistObject));
            host.Transformer.ReadReferences(host.Meta(saved.Id), loaded, false);
            // Pairs sorts by Id, so the check ignores the order in which back-reference rows come
            // back.
            Assert.Equal(Pairs(references.References), Pairs(loaded.BackReferences));
        }

        [Fact]
        public void BackReferences_ReadThroughDataReader_TakeOnlyTheObjectsRows()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Source");
            HmiObjectReferences references = WriteBackReferences(host, saved);
            // A second object's back references are added so the test can check that reading takes
            // only the rows of the saved object.
            WriteBackReferences(host, TestHost.NewObject("Other"));

            // The reader yields two result sets: first the object table, then the back-reference
            // table.
            using (DataTableReader reader = host.Data.CreateDataReader(host.Table, host.BackRefs))
            {
                Assert.True(reader.Read());
                HmiBasic meta = new HmiBasic(host.Context, reader);
                ((IHmiBasic)meta).ObjId = saved.Id;
                PersistObject loaded = new PersistObject(typeof(PersistObject));
                host.Transformer.ReadReferences(meta, loaded, false);
                // Through a reader, ReadReferences leaves the list empty at first. The back
                // references arrive in the same loaded instance only when ReadNPart reads the
                // second result set.
                Assert.Empty(loaded.BackReferences);

                Assert.True(reader.NextResult() && reader.Read());
                meta.ReadNPart(null, host.TypeInfo.DbDescriptionBR, null);
                Assert.Equal(Pairs(references.References), Pairs(loaded.BackReferences));
            }
        }

        [Fact]
        public void BackReferences_Deleted_GetANewIdOnlyWhileTheirRowIsLive()
        {
            TestHost host = new TestHost();
            PersistObject saved = TestHost.NewObject("Source");
            HmiObjectReferences written = WriteBackReferences(host, saved);
            HmiObjectReferences.Reference live = (HmiObjectReferences.Reference)written.References[0];
            HmiObjectReferences.Reference notStored = TestHost.Reference(typeof(TextObject));
            // Holds one reference that already has a stored row and one that was never written, so
            // removing both covers each deletion path.
            HmiObjectReferences loaded = new HmiObjectReferences(new[] { live, notStored });
            loaded.Remove(live);
            loaded.Remove(notStored);
            host.Transformer.WriteReferences(host.Meta(saved.Id), loaded, false);

            DataRow[] deletions = host.BackRefs.Rows.Cast<DataRow>().Where(row => (bool)row["Deleted"]).ToArray();
            // The live reference's deletion row gets a new BackRefId, not the reference's own Id,
            // and keeps the saved object as source.
            DataRow liveDeletion = Assert.Single(deletions, row => (Guid)row["ObjDest"] == live.Handle.Id);
            Assert.NotEqual(live.Id, liveDeletion["BackRefId"]);
            Assert.Equal(saved.Id, liveDeletion["ObjSource"]);
            // The reference that was never stored still yields a deletion row, and that row keeps
            // its own Id.
            Assert.Single(deletions, row => (Guid)row["BackRefId"] == notStored.Id);
        }

        [Fact]
        public void ChildList_WrittenTwice_ReadsBackTheLastList()
        {
            TestHost host = new TestHost(new HmiBasicTransformer(), typeof(ListOwner));
            PersistObject owner = TestHost.NewObject("Owner");
            HmiBasic meta = host.Save(owner);
            meta.ObjectIntoDataTable(new[] { "a", "b" }.GetEnumerator(), "OwnerId", WriteItem);
            // Accepting changes makes the first list committed, so the second write has to replace
            // stored rows rather than pending ones.
            host.Data.AcceptChanges();
            meta.ObjectIntoDataTable(new[] { "c", "d" }.GetEnumerator(), "OwnerId", WriteItem);

            ArrayList texts = new ArrayList();
            host.Meta(owner.Id).DataTableIntoObject(texts, "OwnerId", (list, item) => ((ArrayList)list).Add(item["Text"]));
            // Only the second list may remain. It is sorted because the read order of child rows
            // is not asserted.
            Assert.Equal(new[] { "c", "d" }, texts.Cast<string>().OrderBy(text => text));
        }

        [Fact]
        public void Dispose_ReleasesTheDescriptionsCommands()
        {
            TestHost host = new TestHost();
            DatabaseDescription description = (DatabaseDescription)host.Transformer.DatabaseDescriptions[0];
            // The insert command is built up front, so this checks it exists before Dispose.
            Assert.StartsWith("INSERT INTO [HmiBasicTable]", description.InsertCommand.CommandText);

            host.Transformer.Dispose();
            // Calling Dispose twice must not throw. Afterwards the description's command and
            // columns are null and no meta types remain.
            host.Transformer.Dispose();
            Assert.Null(description.InsertCommand);
            Assert.Null(description.Columns);
            Assert.Empty(host.Transformer.MetaTypes);
        }

        /// <summary>
        /// Saves the source, writes two back references for it, and returns them so callers can
        /// compare with what is read.
        /// </summary>
        private static HmiObjectReferences WriteBackReferences(TestHost host, PersistObject source)
        {
            HmiObjectReferences references = TwoReferences();
            host.Transformer.WriteReferences(host.Save(source), references, false);
            return references;
        }

        /// <summary>
        /// One target of each test type, so the reference lists hold different type handles.
        /// </summary>
        private static HmiObjectReferences TwoReferences()
        {
            HmiObjectReferences references = new HmiObjectReferences(new ArrayList());
            references.Add(TestHost.Reference(typeof(TextObject)));
            references.Add(TestHost.Reference(typeof(PersistObject)));
            return references;
        }

        /// <summary>
        /// Called once per enumerated item by ObjectIntoDataTable. Each child row gets a fresh
        /// ItemId and the item as its Text, while the owner link is filled through the "OwnerId"
        /// column name passed there.
        /// </summary>
        private static void WriteItem(object item, IHmiBasic meta)
        {
            meta["ItemId"] = Guid.NewGuid();
            meta["Text"] = item;
        }

        /// <summary>
        /// Keeps list order, since forward references are compared in the order they were written.
        /// </summary>
        private static HmiObjectHandle[] Handles(IList references)
        {
            return references.Cast<HmiObjectReferences.Reference>().Select(r => r.Handle).ToArray();
        }

        /// <summary>
        /// Sorts by Id so that lists read in a different row order still compare equal.
        /// </summary>
        private static (Guid, HmiObjectHandle)[] Pairs(IList references)
        {
            return references.Cast<HmiObjectReferences.Reference>().Select(r => (r.Id, r.Handle)).OrderBy(pair => pair.Id).ToArray();
        }
    }
}
