// Stand-in for the larger system's database layer (interfaces the transformer implements and uses); not part of the transformer.
using System;
using System.Collections;
using System.Data;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database.Helpers;

namespace Siemens.Welrator.Hmi.Utah.Database
{
    /// <summary>
    /// Fills the item of a child list from the meta object's current child row.
    /// </summary>
    public delegate void DataTableIntoObjectDelegate(object objectList, IHmiBasic metaObject);

    /// <summary>
    /// Writes an item of a child list into the meta object's current child row.
    /// </summary>
    public delegate void ObjectIntoDataTableDelegate(object listItem, IHmiBasic metaObject);

    /// <summary>
    /// Marks a property that a partial save leaves out of the property blob.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DoNotSaveInBlobAttribute : Attribute
    {
    }

    /// <summary>
    /// A meta object: the database rows of one persist object.
    /// </summary>
    public interface IHmiBasic
    {
        /// <summary>Gets or sets the id of the object.</summary>
        Guid ObjId { get; set; }
        /// <summary>Gets or sets the session of the rows.</summary>
        Session SessionId { get; set; }
        /// <summary>Gets or sets a column value.</summary>
        object this[string field] { get; set; }
        /// <summary>Inserts a new row into the first table that holds the column.</summary>
        void InsertNewRow(Guid id, string columnName, bool acceptChanges, bool setAsFocusRow);
        /// <summary>Gets or sets whether values are written to the rows.</summary>
        bool WriteDataToRow { get; set; }
        /// <summary>Gets or sets the DataSet that collects unresolved named references.</summary>
        DataSet MigrationHelper { get; set; }
    }

    /// <summary>
    /// The project's type numbers, handles and back-reference table.
    /// </summary>
    public interface IHmiTypeInfo : IHmiTypeInfoBase
    {
        /// <summary>Gets the number of a type; the same as for its full name.</summary>
        int GetHashCodeForType(Type type);
        /// <summary>Gets a handle from a type number and an id.</summary>
        HmiObjectHandle GetHmiObjectHandle(int typeCode, Guid id);
        /// <summary>Gets a handle from a type's full name and an id; a null id gives the empty handle.</summary>
        HmiObjectHandle GetHmiObjectHandle(string typeFullName, object id);
        /// <summary>Gets the description of the back-reference table.</summary>
        DatabaseDescription DbDescriptionBR { get; }
    }

    /// <summary>
    /// Turns persist objects into meta objects and back.
    /// </summary>
    public interface ITransformer
    {
        /// <summary>Gets the project's type info.</summary>
        IHmiTypeInfo TypeInfo { get; }
        /// <summary>Gets or sets the descriptions of the registered tables.</summary>
        ArrayList DatabaseDescriptions { get; set; }
        /// <summary>Fills a persist object from its meta object.</summary>
        void FillObjectFromMetaObject(object o, object metaObject);
        /// <summary>Fills a meta object from its persist object.</summary>
        void FillMetaObjectFromObject(object metaObject, object o);
        /// <summary>Writes forward or back references.</summary>
        void WriteReferences(object metaObject, IHmiObjectReferencesDatabaseSupport references, bool forward);
        /// <summary>Reads forward or back references.</summary>
        void ReadReferences(object metaObject, IHmiPersistObject persistData, bool forward);
        /// <summary>Gets the registered meta types.</summary>
        ArrayList MetaTypes { get; }
        /// <summary>Fills transformer-specific values into the object's property table.</summary>
        void FillHashtableXmlTransSpecific(IHmiPersistObject persistObject);
        /// <summary>Gets the translation infos by property path.</summary>
        IDictionary TranslationInfos { get; }
        /// <summary>Rewrites a filter on object properties into a filter on columns.</summary>
        void RewriteExpression(ISqlExpression expression);
        /// <summary>Gets the major version of the rows written.</summary>
        short TransformerMajorVersion { get; }
        /// <summary>Gets the minor version of the rows written.</summary>
        short TransformerMinorVersion { get; }
        /// <summary>Gets or sets the project context.</summary>
        IContext HmiContext { get; set; }
        /// <summary>Registers a meta type.</summary>
        void AddType(Type metaType);
        /// <summary>Gets the id of a handle, or null.</summary>
        object GetIdFromHmiObjectHandle(object objHdl);
        /// <summary>Packs a property bag into a blob.</summary>
        byte[] ScrambleBlob(object component, IDictionary ht, bool full);
        /// <summary>Unpacks a blob into a property bag.</summary>
        void DeScrambleBlob(IDictionary ht, byte[] blob);
    }
}
