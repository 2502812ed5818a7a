/*
 * Builds the test environment. A context holds the type info service and a language manager. The
 * given transformer gets that context and then has each meta type added. A DataSet is made from
 * the transformer's database descriptions plus the back-reference description. Save, Meta and Load
 * wrap the transformer's two fill methods around HmiBasic meta objects bound to that one DataSet,
 * so saved rows stay visible to later loads.
 */
using System;
using System.Collections;
using System.Data;

using Host;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Siemens.Welrator.Hmi.Utah.Text;
using Xunit;

namespace Database.Transformer.Tests
{
    /// <summary>
    /// Plays the host: a context with its services, a transformer with the given meta types, and a
    /// DataSet built from the transformer's descriptions and the back-reference table.
    /// </summary>
    internal sealed class TestHost
    {
        public readonly TypeInfoService TypeInfo = new TypeInfoService(typeof(PersistObject));
        /// <summary>
        /// Editing language number 3, which the sort tests expect to see as Language3.
        /// </summary>
        public readonly LanguageManager Languages = new LanguageManager(new ProjectLanguage(3));
        public readonly IContext Context;
        public readonly HmiBasicTransformer Transformer;
        public readonly DataSet Data;

        public TestHost(HmiBasicTransformer transformer, params Type[] metaTypes)
        {
            this.Context = new ProjectContext(this.TypeInfo, new ManagerHost(this.Languages));
            this.Transformer = transformer;
            transformer.HmiContext = this.Context;
            foreach (Type metaType in metaTypes)
            {
                transformer.AddType(metaType);
            }

            // DatabaseDescriptions is copied as it stands after all AddType calls, and the
            // back-reference description is appended so that its table exists too. A type added
            // after this line would get no table.
            this.Data = HostDataSets.Create(new ArrayList(transformer.DatabaseDescriptions) { this.TypeInfo.DbDescriptionBR });
        }

        /// <summary>
        /// Registers HmiBasic alone, which yields the HmiBasicTable used by Table.
        /// </summary>
        public TestHost()
            : this(new HmiBasicTransformer(), typeof(HmiBasic))
        {
        }

        public DataTable Table => this.Data.Tables["HmiBasicTable"];

        public DataTable BackRefs => this.Data.Tables[this.TypeInfo.DbDescriptionBR.DsTableName];

        /// <summary>
        /// Created and Modified are both set, and the times are fixed in UTC so that round trips
        /// can be compared exactly.
        /// </summary>
        public static PersistObject NewObject(string name)
        {
            return new PersistObject(typeof(PersistObject))
            {
                Id = Guid.NewGuid(),
                Name = name,
                Created = true,
                Modified = true,
                CreateTime = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                LastModified = new DateTime(2026, 6, 7, 8, 9, 10, DateTimeKind.Utc),
            };
        }

        /// <summary>
        /// Each save uses a new meta object, but all of them share Data, so rows build up across
        /// saves.
        /// </summary>
        public HmiBasic Save(IHmiPersistObject persistObject)
        {
            HmiBasic meta = new HmiBasic(this.Context, this.Data);
            this.Transformer.FillMetaObjectFromObject(meta, persistObject);
            return meta;
        }

        /// <summary>
        /// Only the id is set, through the explicit interface. Loading then relies on the row
        /// already in Data.
        /// </summary>
        public HmiBasic Meta(Guid id)
        {
            HmiBasic meta = new HmiBasic(this.Context, this.Data);
            ((IHmiBasic)meta).ObjId = id;
            return meta;
        }

        public PersistObject Load(HmiBasic meta)
        {
            PersistObject loaded = new PersistObject(typeof(PersistObject));
            this.Transformer.FillObjectFromMetaObject(loaded, meta);
            return loaded;
        }

        /// <summary>
        /// ContainsKey is checked separately because a missing key and a key holding null both read
        /// as null.
        /// </summary>
        public static void AssertSameBag(Hashtable expected, Hashtable actual)
        {
            Assert.Equal(expected.Count, actual.Count);
            foreach (DictionaryEntry entry in expected)
            {
                Assert.True(actual.ContainsKey(entry.Key));
                Assert.Equal(entry.Value, actual[entry.Key]);
            }
        }

        public static HmiObjectReferences.Reference Reference(Type type)
        {
            // Each call makes new ids for both the reference and the handle it points to.
            return new HmiObjectReferences.Reference(Guid.NewGuid(), true, new HmiObjectHandle(type, Guid.NewGuid()));
        }
    }
}
