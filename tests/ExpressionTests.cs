/*
 * Checks how the transformer rewrites filter and sort expressions, turning object property names
 * into table columns and type names into stored type codes. It also checks how
 * HmiBasicMessageTransformer stores text handles as text-id columns and sorts them by a
 * per-language column. MessageMeta and AlarmMeta are meta types that differ only in whether an
 * InfoTextId column exists.
 */
using System;
using System.Data;
using System.Linq;

using Host;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Helpers;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Siemens.Welrator.Hmi.Utah.Text;
using Xunit;

namespace Database.Transformer.Tests
{
    /// <summary>
    /// Table with both text id columns, so both DefaultText and InfoText can be stored.
    /// </summary>
    [DatabaseTable("MessageTable", Version = "1.0")]
    public class MessageMeta : HmiBasic
    {
        [DatabaseColumn(true)]
        public Guid DefaultTextId;
        [DatabaseColumn(true)]
        public Guid InfoTextId;
    }

    /// <summary>
    /// Has no InfoTextId column, so InfoText has nowhere to be stored.
    /// </summary>
    [DatabaseTable("AlarmTable", Version = "1.0")]
    public class AlarmMeta : HmiBasic
    {
        [DatabaseColumn(true)]
        public Guid DefaultTextId;
    }

    public class ExpressionTests
    {
        [Fact]
        public void RewriteExpression_TurnsPropertyFiltersIntoColumnFilters()
        {
            TestHost host = new TestHost();
            // The object is saved first so that the row holds the type codes the rewritten filter
            // is expected to contain.
            PersistObject saved = TestHost.NewObject("Screen_1");
            saved.Parent = new HmiObjectHandle(typeof(PersistObject), Guid.NewGuid());
            host.Save(saved);
            DataRow row = host.Table.Rows[0];
            SqlValueList typeNames = new SqlValueList();
            typeNames.Add(new SqlSingleValue(typeof(PersistObject).FullName));
            typeNames.Add(new SqlSingleValue(typeof(TextObject).FullName));
            // Width has no translation; the very same leaf object is expected to remain in place.
            ISqlLeafExpression untranslated = Leaf("Width", ">", new SqlSingleValue(100));
            // This OR sits inside the AND, so the rewrite must reach nested logical expressions
            // too.
            SqlLogicalExpression either = new SqlLogicalExpression("OR", Leaf("Parent.Id", "=", new SqlSingleValue(saved.Parent.Id)), Leaf("Container.Id", "=", new SqlSingleValue(Guid.Empty)));
            SqlLogicalExpression filter = new SqlLogicalExpression(
                "AND",
                Leaf("Id", "=", new SqlSingleValue(saved.Id)),
                Leaf("Name", "=", new SqlSingleValue("Screen_1")),
                either,
                Leaf("ObjType", "=", new SqlSingleValue(typeof(PersistObject).FullName)),
                Leaf("Parent.ObjType", "IN", typeNames),
                untranslated);

            // The rewrite works in place: leaves in filter.Parts and either.Parts are replaced,
            // and the outer objects are kept.
            host.Transformer.RewriteExpression(filter);

            // The order is the five leaves of the AND (Id, Name, ObjType, Parent.ObjType, Width),
            // then the two of the OR (Parent.Id, Container.Id).
            ISqlLeafExpression[] leaves = filter.Parts.OfType<ISqlLeafExpression>().Concat(either.Parts.OfType<ISqlLeafExpression>()).ToArray();
            Assert.Equal(new[] { "ObjId", "ObjName", "ObjTypeCode", "ObjParentTypeCode", "Width", "ParentId", "ContainerId" }, leaves.Select(leaf => leaf.IdentifierPart.Content));
            // The type name value is replaced by the numeric code stored in the row's ObjTypeCode,
            // while ids and names pass through unchanged.
            Assert.Equal(new object[] { saved.Id, "Screen_1", row["ObjTypeCode"] }, leaves.Take(3).Select(leaf => leaf.ValuePart.Content));
            SqlValueList codes = Assert.IsType<SqlValueList>(leaves[3].ValuePart);
            // Each name in the IN list is turned into a code. The code for TextObject must equal
            // TypeInfo.GetHashCodeForType, even though no TextObject was saved.
            Assert.Equal(new[] { row["ObjParentTypeCode"], host.TypeInfo.GetHashCodeForType(typeof(TextObject)) }, codes.Cast<SqlSingleValue>().Select(value => value.Content));
            Assert.Same(untranslated, leaves[4]);
        }

        [Fact]
        public void RewriteExpression_IdentifierValue_StaysAnIdentifier()
        {
            TestHost host = new TestHost();
            // The value here is a column identifier, not a constant, so it must not be converted
            // like a value.
            ISqlLeafExpression leaf = Leaf("Parent.Id", "=", new SqlIdentifier("Container.Id"));
            SqlLogicalExpression filter = new SqlLogicalExpression("AND", leaf);

            host.Transformer.RewriteExpression(filter);

            ISqlLeafExpression rewritten = (ISqlLeafExpression)filter.Parts[0];
            Assert.Equal("Container.Id", Assert.IsType<SqlIdentifier>(rewritten.ValuePart).Content);
            // The rewritten leaf has new value and operator objects, so the original leaf is not
            // shared with the rewritten one.
            Assert.NotSame(leaf.ValuePart, rewritten.ValuePart);
            Assert.NotSame(leaf.OperatorPart, rewritten.OperatorPart);
        }

        [Fact]
        public void SortTranslation_RenamesThePropertyAndKeepsTheOrder()
        {
            TestHost host = new TestHost();
            SqlSortPrimitive primitive = new SqlSortPrimitive(new SqlIdentifier("Name"), "DESC");

            SqlSortExpression sort = Translation(host, "Name").DoSortTranslation(primitive);

            // The translated sort names the column and keeps the direction, while the original
            // primitive keeps its property name.
            Assert.Equal("ObjName DESC", sort.ToString());
            Assert.Equal("Name", primitive.Identifier.Content);
        }

        [Fact]
        public void MessageTexts_SavedAsTextIds_LoadAsTextHandles()
        {
            // Uses the message transformer over a table that has both text id columns.
            TestHost host = new TestHost(new HmiBasicMessageTransformer(), typeof(MessageMeta));
            PersistObject saved = TestHost.NewObject("Message_1");
            HmiObjectHandle text = new HmiObjectHandle(typeof(TextObject), Guid.NewGuid());
            HmiObjectHandle info = new HmiObjectHandle(typeof(TextObject), Guid.NewGuid());
            saved["DefaultText"] = text;
            saved["InfoText"] = info;
            host.Save(saved);

            DataRow row = host.Data.Tables["MessageTable"].Rows[0];
            // Only the ids of the handles are stored in the row.
            Assert.Equal((text.Id, info.Id), (row["DefaultTextId"], row["InfoTextId"]));
            PersistObject loaded = host.Load(host.Meta(saved.Id));
            // Loading rebuilds full handles from those ids, with HmiType set to TextObject, so the
            // handles compare equal to the originals.
            Assert.Equal((text, info), (loaded["DefaultText"], loaded["InfoText"]));
            Assert.Equal(typeof(TextObject), ((HmiObjectHandle)loaded["DefaultText"]).HmiType);

            // With Created cleared, saving a null InfoText is expected to load back as
            // HmiObjectHandle.Empty, not as null.
            saved.Created = false;
            saved["InfoText"] = null;
            host.Save(saved);
            Assert.Equal(HmiObjectHandle.Empty, host.Load(host.Meta(saved.Id))["InfoText"]);
        }

        [Fact]
        public void MessageTexts_WithoutInfoTextColumn_KeepTheDefaultTextOnly()
        {
            TestHost host = new TestHost(new HmiBasicMessageTransformer(), typeof(AlarmMeta));
            PersistObject saved = TestHost.NewObject("Alarm_1");
            HmiObjectHandle text = new HmiObjectHandle(typeof(TextObject), Guid.NewGuid());
            saved["DefaultText"] = text;
            host.Save(saved);

            PersistObject loaded = host.Load(host.Meta(saved.Id));
            Assert.Equal(text, loaded["DefaultText"]);
            // Without a column, InfoText is not set at all and reads as null. Compare the Empty
            // handle returned when a column exists.
            Assert.Null(loaded["InfoText"]);
        }

        [Fact]
        public void MessageSort_ByText_UsesTheEditingLanguage()
        {
            TestHost host = new TestHost(new HmiBasicMessageTransformer(), typeof(MessageMeta));

            // The host's editing language has number 3, so the sort column is
            // DefaultTextId.Language3, followed by the direction.
            Assert.Equal("DefaultTextId.Language3 ASC", Translation(host, "DefaultText").DoSortTranslation(new SqlSortPrimitive(new SqlIdentifier("DefaultText"), "ASC")).ToString());
            // A null direction still leaves the separating space after the column name.
            Assert.Equal("DefaultTextId.Language3 ", Translation(host, "DefaultText").DoSortTranslation(new SqlSortPrimitive(new SqlIdentifier("DefaultText"), null)).ToString());
            // After the editing language changes to number 5, the next translated sort is expected
            // to use Language5.
            host.Languages.EditingLanguage = new ProjectLanguage(5);
            Assert.Equal("InfoTextId.Language5 DESC", Translation(host, "InfoText").DoSortTranslation(new SqlSortPrimitive(new SqlIdentifier("InfoText"), "DESC")).ToString());
        }

        /// <summary>
        /// Builds a leaf comparing a property identifier with a value token using the given
        /// operator text.
        /// </summary>
        private static ISqlLeafExpression Leaf(string property, string op, SqlToken value)
        {
            return new SqlLeafExpression(new SqlIdentifier(property), new SqlLeafExpressionOperator(op), value);
        }

        /// <summary>
        /// The key is a new identifier, so the lookup relies on identifiers with the same name
        /// matching the stored key.
        /// </summary>
        private static ITranslationInfo Translation(TestHost host, string property)
        {
            return (ITranslationInfo)host.Transformer.TranslationInfos[new SqlIdentifier(property)];
        }
    }
}
