/*
 * Translates between persist objects and the HmiBasic-based meta objects that carry database rows.
 * It also rewrites query filter expressions so that object property paths become database column
 * names. The constructor registers HmiBasic and the base column translations, and AddType then
 * adds meta types and database descriptions and can raise the stored version.
 * FillObjectFromMetaObject and FillMetaObjectFromObject copy the common object columns in each
 * direction. WriteReferences and ReadReferences store forward references as a packed binary column
 * and back references as rows of a separate table. Most members need HmiContext set first, because
 * TypeInfo is fetched lazily from it and supplies every type hash code and object handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.IO;

using Microsoft.Win32;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Helpers;
using Siemens.Welrator.Hmi.Utah.Text;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer {
    /// <summary>
    /// Disposal releases the command objects held by every registered database description, both on
    /// an explicit Dispose and from the finalizer.
    /// </summary>
    public class HmiBasicTransformer
        : ITransformer, IDisposable {
        #region Fields
        /// <summary>
        /// This version pair is written into ObjMajorVersion and ObjMinorVersion of every saved
        /// row. It starts at HmiBasic's table attribute and AddType can raise it.
        /// </summary>
        private short transformerMajorVersion;
        private short transformerMinorVersion;
        private bool isDisposed;
        /// <summary>
        /// Provides TypeInfo and the language manager, so it must be assigned through HmiContext
        /// before any member that reads TypeInfo runs.
        /// </summary>
        private IContext hmiContext;
        /// <summary>
        /// Holds the database descriptions collected by AddType, with at most one per meta type;
        /// Dispose releases their commands.
        /// </summary>
        protected ArrayList dbDescriptions;
        /// <summary>
        /// Caches TypeInfo after the first lookup that returns a service.
        /// </summary>
        private IHmiTypeInfo projectTypeInfo;
        /// <summary>
        /// Dispose casts each entry to SqlCommand and disposes it.
        /// </summary>
        private IList selectCommands;
        /// <summary>
        /// Packs and unpacks the blobs for ScrambleBlob and DeScrambleBlob.
        /// </summary>
        private TransformerBlobHandling blobHandling = new TransformerBlobHandling();

        // dynamic configuration options
        protected ArrayList dbMetaTypes;
        /// <summary>
        /// Maps a SqlIdentifier built from an object property path to the TranslationInfo that
        /// names its database column; RewriteExpression also passes these keys on.
        /// </summary>
        protected Hashtable internalTranslationInfos = new Hashtable();

        #endregion Fields

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public HmiBasicTransformer()
            : base() {
            this.isDisposed = false;
            this.dbDescriptions = new ArrayList();
            this.selectCommands = new ArrayList();
            this.dbMetaTypes = new ArrayList();
            // HmiBasic is registered as a meta type up front, so FindTableName can search it at
            // once and AddType treats it as a special case.
            this.dbMetaTypes.Add(typeof(HmiBasic));

            // The following is a bit tricky:
            //  HmiBasicTransformer does not describe a accual database representation.
            // In other words it is an abstract transformer, so to speak.
            // If nessessary, you have to define HmiBasicTransformer's version in order to
            // use all not-defined inherited database types like HmiWorkSpaceElement or others.
            DatabaseAttributesParser attrParser = DatabaseAttributesParser.GetParser(typeof(HmiBasic));
            this.transformerMajorVersion = attrParser.TableAttribute.MajorVersion;
            this.transformerMinorVersion = attrParser.TableAttribute.MinorVersion;

            // These are plain renames: filters on Parent.Id, Container.Id, Id and Name are
            // rewritten to the ParentId, ContainerId, ObjId and ObjName columns.
            this.AddTranslationInfo("Parent.Id", new TranslationInfo("Parent.Id", "ParentId"));
            this.AddTranslationInfo("Container.Id", new TranslationInfo("Container.Id", "ContainerId"));
            this.AddTranslationInfo("Id", new TranslationInfo("Id", "ObjId"));
            this.AddTranslationInfo("Name", new TranslationInfo("Name", "ObjName"));
            // Type filters carry type names, so they also get HandleTypeTranslation, which swaps
            // each name for the integer type hash stored in the code columns.
            this.AddTranslationInfo("ObjType", new TranslationInfo("ObjType", "ObjTypeCode", TranslationTypes.HmiTypeCode, new FilterTranslationHandler(this.HandleTypeTranslation)));
            this.AddTranslationInfo("Parent.ObjType", new TranslationInfo("Parent.ObjType", "ObjParentTypeCode", TranslationTypes.HmiTypeCode, new FilterTranslationHandler(this.HandleTypeTranslation)));
            // PrevResult.ResultType keeps its own name as the column and only has its values
            // converted to type hash codes.
            this.AddTranslationInfo("PrevResult.ResultType", new TranslationInfo("PrevResult.ResultType", "PrevResult.ResultType", TranslationTypes.HmiTypeCode, new FilterTranslationHandler(this.HandleTypeTranslation)));
        }
        #endregion Constructor

        #region Destructor
        /// <summary>
        /// destructor
        /// </summary>
        ~HmiBasicTransformer() {
            // On the finalizer path the managed collections are left alone, but commands and
            // descriptions are still disposed.
            this.Dispose(false);
        }
        #endregion Destructor

        #region IDisposable
        public void Dispose() {
            this.Dispose(true);
            // Suppressing finalization after a full dispose prevents a second cleanup pass.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable

        #region protected Dispose
        protected virtual void Dispose(bool disposing) {
            // This guard makes every Dispose call after the first do nothing.
            if (!this.isDisposed) {
                // The meta type list and the translation map are cleared only on an explicit
                // Dispose, never from the finalizer.
                if (disposing) {
                    this.dbMetaTypes.Clear();
                    this.internalTranslationInfos.Clear();
                }
                for (int i = 0; i < this.selectCommands.Count; i++) {
                    ((System.Data.SqlClient.SqlCommand)this.selectCommands[i]).Dispose();
                }
                // Each description has its delete, insert and update commands disposed, its
                // optional save command disposed if present, and its column lists cleared.
                for (int i = 0; i < this.dbDescriptions.Count; i++) {
                    DatabaseDescription descr = (DatabaseDescription)this.dbDescriptions[i];
                    DisposeDatabaseDescription(ref descr);
                }
                // Once the context is dropped, TypeInfo can no longer be fetched anew, but a value
                // already cached in projectTypeInfo stays.
                this.hmiContext = null;
            }
            this.isDisposed = true;
        }
        #endregion protected Dispose

        #region ITransformer implementation
        public IHmiTypeInfo TypeInfo {
            get {
                // The lookup is retried on every access until the context returns the service. It
                // throws NullReferenceException if HmiContext was never set.
                if (this.projectTypeInfo == null) {
                    this.projectTypeInfo = this.hmiContext.GetService(typeof(IHmiTypeInfo)) as IHmiTypeInfo;
                }
                return this.projectTypeInfo;
            }
        }

        /// <summary>
        /// The setter replaces the whole list, so Dispose and the duplicate check in AddType work
        /// on whatever list was assigned.
        /// </summary>
        public ArrayList DatabaseDescriptions {
            get { return this.dbDescriptions; } 
            set { this.dbDescriptions = value;}
        }

        /// <summary>
        /// Copies the common columns of the HmiBasic row into the persist object. A missing or
        /// wrongly typed flag becomes false, and a missing CreateTime or LastModified becomes the
        /// current UTC time, so an incomplete row still yields a usable object.
        /// </summary>
        public virtual void FillObjectFromMetaObject(object o, object metaObject) {
            HmiBasic basic = (HmiBasic)metaObject;
            IHmiPersistObject obj = (IHmiPersistObject)o;
            // ObjId must hold a Guid; unboxing null or a value of another type throws.
            obj.Id = (System.Guid)basic["ObjId"];
            // SessionId is stored back on the meta object, not on the persist object, and an
            // absent value becomes Session.Empty.
            object val = basic["SessionId"];
            if(val != null) {
                basic.SessionId = (short)val;
            }
            else {
                basic.SessionId = (short)Session.Empty;
            }
            obj.Name = basic["ObjName"] as string;
            val = basic["Deleted"];
            if(val != null && val is bool)
                obj.Deleted = (bool)val;
            else
                obj.Deleted = false;
            val = basic["Destroyed"];
            if(val != null && val is bool)
                obj.Destroyed = (bool)val;
            else
                obj.Destroyed = false;
            val = basic["Undeletable"];
            if(val != null && val is bool)
                obj.Undeletable = (bool)val;
            else
                obj.Undeletable = false;
            val = basic["Constant"];
            if(val != null && val is bool)
                obj.Constant = (bool)val;
            else
                obj.Constant = false;
            val = basic["Internal"];
            if(val != null && val is bool)
                obj.Internal = (bool)val;
            else
                obj.Internal = false;
            // Loaded objects are never marked as created, whatever the row holds.
            obj.Created = false;
            val = basic["CreateTime"];
            if(val != null && val is DateTime)
                obj.CreateTime = (DateTime)val;
            else
                obj.CreateTime = DateTime.UtcNow;
            val = basic["Modified"];
            if(val != null && val is bool)
                obj.Modified = (bool)val;
            else
                obj.Modified = false;
            val = basic["LastModified"];
            if(val != null && val is DateTime)
                obj.LastModified = (DateTime)val;
            else
                obj.LastModified = DateTime.UtcNow;
            val = basic["Locked"];
            if(val != null && val is bool)
                obj.Locked = (bool)val;
            else
                obj.Locked = false;
            // Container here and Prototype below are cast without checks, so the row must hold
            // values of those types.
            obj.Container = (HmiObjectHandle)basic["Container"];
            val = basic["ParentId"];
            if(val != null && val is System.Guid) {
                // When ParentId is a Guid, ObjParentTypeCode is required and must be an int;
                // TypeInfo combines the two into the parent handle.
                int parentTypeCode = (int)basic["ObjParentTypeCode"];
                obj.Parent = this.TypeInfo.GetHmiObjectHandle(parentTypeCode, (System.Guid)val);
            }
            else
                obj.Parent = HmiObjectHandle.Empty;
            // Any IConvertible value, such as a short or a long, is converted to int, and a null
            // value gives HmiObjectConstants.NoDevice.
            IConvertible deviceNumber = basic["DeviceNumber"] as IConvertible;
            if(deviceNumber != null) {
                obj.DeviceNumber = deviceNumber.ToInt32(null);
            }
            else {
                obj.DeviceNumber = HmiObjectConstants.NoDevice;
            }
            obj.Prototype = (bool)basic["Prototype"];
        }

        /// <summary>
        /// Writes the persist object into the meta object row. ObjId is always set, and a created
        /// object first gets a new row keyed by ObjId. An unmodified object stops there, so its
        /// other columns keep their earlier values.
        /// </summary>
        public virtual void FillMetaObjectFromObject(object metaObject, object o) {
            IHmiBasic basic = (IHmiBasic)metaObject;
            IHmiPersistObject obj = (IHmiPersistObject)o;
            basic.ObjId = obj.Id;
            if(obj.Created)
                basic.InsertNewRow(obj.Id, "ObjId", false, true);
            basic.WriteDataToRow = obj.Modified;
            if(!basic.WriteDataToRow)
                return;
            ((HmiBasic)basic).PrepareRowForWrite("ObjId");
            basic["Created"] = obj.Created;
            basic["CreateTime"] = obj.CreateTime;
            basic["Modified"] = obj.Modified;
            basic["LastModified"] = obj.LastModified;
            basic["Deleted"] = obj.Deleted;
            basic["Destroyed"] = obj.Destroyed;
            basic["Undeletable"] = obj.Undeletable;
            basic["Constant"] = obj.Constant;
            basic["Internal"] = obj.Internal;
            basic["Locked"] = obj.Locked;
            basic["ObjId"] = obj.Id;
            // ObjName holds at most 128 characters: a 200-character name is stored as its first
            // 128 characters, while a null or shorter name passes unchanged.
            if(obj.Name != null && 128 < obj.Name.Length) {
                basic["ObjName"] = obj.Name.Substring(0, 128);
            }
            else {
                basic["ObjName"] = obj.Name;
            }
            // The type is stored as the integer hash code from TypeInfo, the same value
            // HandleTypeTranslation puts into filters on ObjType.
            basic["ObjTypeCode"] = this.TypeInfo.GetHashCodeForType(obj.HmiType);
            // The temporary session column is reset on every write, while SessionId takes the
            // value held on the meta object.
            basic["TmpSessionId"] = (short)Session.Empty;
            basic["SessionId"] = basic.SessionId;
            basic["DeviceNumber"] = obj.DeviceNumber;
            basic["Prototype"] = obj.Prototype;
            // Every written row is stamped with the transformer's current version, which AddType
            // may have raised.
            basic["ObjMajorVersion"] = this.transformerMajorVersion;
            basic["ObjMinorVersion"] = this.transformerMinorVersion;
            basic["Container"] = obj.Container;
            HmiObjectHandle parent = obj.Parent;
            // A parent handle without a type leaves ParentId and ObjParentTypeCode untouched.
            if (parent.HmiType != null) {
              basic["ObjParentTypeCode"] = this.TypeInfo.GetHashCodeForType(parent.HmiType);

              basic["ParentId"] = parent.Id;

              // An empty handle that still carries a name is recorded by name through
              // AddNamedReference, with no back reference and no parent name.
              if (parent.IsEmpty) {
                string name = parent.ObjName;
                if (name != null && name.Length > 0) {
                  AddNamedReference(basic, "ObjId", "ParentId", parent, HmiObjectHandle.Empty, false);
                }
              }
            }
        }

        /// <summary>
        /// Forward references go into the ForwardRefs blob column of the row; back references go
        /// into separate rows of the back reference table.
        /// </summary>
        public void WriteReferences(object metaObject, Siemens.Welrator.Hmi.Utah.Common.Base.IHmiObjectReferencesDatabaseSupport references, bool forward) {
            IHmiBasic basic = (IHmiBasic)metaObject;
            if (forward) {
                this.FillForwardRefsToTable(basic, references);
            }
            else {
                this.FillBackRefsToTable(basic, references);
            }
        }

        /// <summary>
        /// Reads the opposite way: forward references are unpacked from the ForwardRefs blob, and
        /// back references are collected from rows whose ObjSource is this object.
        /// </summary>
        public void ReadReferences(object metaObject, Siemens.Welrator.Hmi.Utah.Common.Base.IHmiPersistObject persistData, bool forward) {
            IHmiBasic basic = (IHmiBasic)metaObject;
            if (forward) {
                persistData.ForwardReferences = ReadForwardRefs(basic);
            }
            else {
                persistData.BackReferences = this.FillRefsFromMetaObject(basic, this.TypeInfo.DbDescriptionBR.DsTableName);
            }
        }

        public ArrayList MetaTypes {
            get {
                return this.dbMetaTypes;
            }
        }

        /// <summary>
        /// Empty virtual hook; nothing is done here for the base columns.
        /// </summary>
        public virtual void FillHashtableXmlTransSpecific(IHmiPersistObject persistObject) {}

        public IDictionary TranslationInfos {
            get {
                return this.internalTranslationInfos;
            }
        }

        /// <summary>
        /// Passes the registered translation keys, with RewriteLeafExpression as the callback that
        /// returns each replacement leaf.
        /// </summary>
        public virtual void RewriteExpression(ISqlExpression expression) {
            expression.ReplaceLeafExpressions(
                new SqlLeafExpressionModifyCallback(this.RewriteLeafExpression),
                this.internalTranslationInfos.Keys);
        }

        public short TransformerMajorVersion {
            get { return this.transformerMajorVersion; }
        }

        public short TransformerMinorVersion {
            get { return this.transformerMinorVersion; }
        }

        public IContext HmiContext {
            get {
                return this.hmiContext;
            }
            set {
                this.hmiContext = value;
            }
        }

        /// <summary>
        /// Registers a meta type, may raise the version and adds the type's database descriptions.
        /// A type already registered is skipped, except HmiBasic, which the constructor registers
        /// but whose descriptions are only generated here.
        /// </summary>
        public void AddType(Type metaType) {
            if (this.dbMetaTypes.Contains(metaType) && metaType != typeof(HmiBasic)) {
                return;
            }
            DatabaseAttributesParser attrParser = DatabaseAttributesParser.GetParser(metaType);

            // For example, a transformer at 2.1 that adds a type at 3.0 becomes 3.0. Adding a type
            // at 2.5 afterwards keeps major 3 but raises minor to 5, giving 3.5, because the minor
            // check below runs whatever the major.
            if (this.transformerMajorVersion < attrParser.TableAttribute.MajorVersion) {
                this.transformerMajorVersion = attrParser.TableAttribute.MajorVersion;
                this.transformerMinorVersion = attrParser.TableAttribute.MinorVersion;
            }
            
            if (this.transformerMinorVersion < attrParser.TableAttribute.MinorVersion) {
                this.transformerMinorVersion = attrParser.TableAttribute.MinorVersion;
            }
            DatabaseDescription[] descriptions = attrParser.GenerateDatabaseDescriptions();
            // A description is dropped if one with the same MetaType is already held, so repeated
            // or overlapping registrations add nothing twice; each new description's MetaType also
            // joins dbMetaTypes.
            foreach (DatabaseDescription descr in descriptions) {
                bool skip = false;
                foreach (DatabaseDescription checkDescr in this.dbDescriptions) {
                    if (checkDescr.MetaType == descr.MetaType) {
                        skip = true;
                        break;
                    }
                }
                if (!skip) {
                    this.dbDescriptions.Add(descr);
                    if (!dbMetaTypes.Contains(descr.MetaType)) {
                        dbMetaTypes.Add(descr.MetaType);
                    }
                }
            }
        }

        /// <summary>Returns Guid from HmiObjectHandle and null else</summary>
        public object GetIdFromHmiObjectHandle(object objHdl) {
            // A handle whose HmiType is null also yields null, the same as an argument that is not
            // a handle.
            if (objHdl is HmiObjectHandle) {
                HmiObjectHandle castedObjHdl = (HmiObjectHandle)objHdl;
                if(null != castedObjHdl.HmiType) {
                    return castedObjHdl.Id;
                }
                else {
                    return null;
                }
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Both blob calls pass TypeInfo, so HmiContext must be set before either is used.
        /// </summary>
        public byte[] ScrambleBlob(object component, IDictionary ht, bool full) {
            return this.blobHandling.ScrambleBlob(component, ht, full, TypeInfo);
        }

        public void DeScrambleBlob(IDictionary ht, byte[] blob) {
            this.blobHandling.DeScrambleBlob(ht, blob, TypeInfo);
        }

        #endregion ITransformer implementation

        #region protected
        /// <summary>
        /// Converts IHmiType to type hashcode
        /// </summary>
        protected ISqlExpression HandleTypeTranslation(
            ITranslationInfo translation,
            ISqlLeafExpression oldExpression) {
            // The new leaf uses the translation's database column, a copy of the old operator and
            // converted values.
            SqlIdentifier newIdentifier = new SqlIdentifier(translation.DatabaseColumnName, true);
            // In a value list each type name is converted; a single value is cast to string and
            // converted alone, so it must be a string.
            if (oldExpression.ValuePart.Type == SqlTokenType.ValueList) {
                SqlValueList newValueList = new SqlValueList();
                foreach (SqlSingleValue singleValue in (SqlValueList)oldExpression.ValuePart) {
                    // The content of singleValue is the string representation
                    // of an IHmiType but must be converted to its hash code first
                    // and to a SqlSingleValue
                    newValueList.Add(
                        new SqlSingleValue(
                            this.TypeInfo.GetHashCodeForType(singleValue.Content as string)));
                }
                return new SqlLeafExpression(
                    newIdentifier,
                    (SqlLeafExpressionOperator)oldExpression.OperatorPart.Clone(),
                    newValueList);
            }
            else {
                return new SqlLeafExpression(
                    newIdentifier,
                    (SqlLeafExpressionOperator)oldExpression.OperatorPart.Clone(),
                    new SqlSingleValue(
                        this.TypeInfo.GetHashCodeForType((string)oldExpression.ValuePart.Content)));
            }
        }

        /// <summary>
        /// Compose string for sort condition and handle language specialities
        /// </summary>
        protected SqlSortExpression HandleSortLanguageTranslation(
            ITranslationInfo translation,
            SqlSortPrimitive oldPrimitive) {
            // Builds a sort clause on the language-specific column of the current editing
            // language. For example, identifier Text with editing language number 3 gives
            // Text.Language3, followed by a space and the sort order text. The context must
            // provide an IManagerHost that holds the language manager.
            IProjectLanguageManager languageManager = null;

            StringBuilder sortClause = new StringBuilder(50);

            languageManager = (this.hmiContext.GetService(typeof(IManagerHost)) as IManagerHost)[Siemens.Welrator.Hmi.Utah.Common.Base.TypeResolver.TextLanguage] as IProjectLanguageManager;

            sortClause.Append(oldPrimitive.Identifier.Content);
            sortClause.Append(".Language");
            sortClause.Append(languageManager.EditingLanguage.LanguageNumber);
            sortClause.Append(" " + oldPrimitive.SortOrder);

            return new SqlSortExpression(sortClause.ToString());
        }

        protected void AddTranslationInfo(string columnName, TranslationInfo info) {
            // Each key is a SqlIdentifier wrapping the property path; Hashtable.Add throws on a
            // key that compares equal to one already present.
            this.internalTranslationInfos.Add(new SqlIdentifier(columnName), info);
        }

        /// <summary>
        /// Adds a row to the first table of the meta object's migration helper DataSet, describing
        /// a reference known only by name and type. Nothing happens if there is no helper, or if no
        /// registered meta type has a field named columnName.
        /// </summary>
        [CLSCompliant(false)]
        protected void AddNamedReference(IHmiBasic basicMeta, string keyColumn, string columnName, HmiObjectHandle objHdl, HmiObjectHandle parentHdl, bool addBackRef) {
          System.Data.DataSet ds = basicMeta.MigrationHelper;
          if (ds != null) {
            string tableName = FindTableName(columnName);
            if (tableName.Length == 0) {
              return;
            }

            // The table is looked up with the name as given, but the stored column name always
            // ends in Id, so Parent is searched as Parent and recorded as ParentId.
            if (!columnName.EndsWith("Id")) {
              columnName = columnName + "Id";
            }
            System.Data.DataRow newRow = ds.Tables[0].NewRow();
            newRow["Id"] = System.Guid.NewGuid();
            newRow["ObjId"] = basicMeta.ObjId;
            newRow["TableName"] = tableName;
            newRow["KeyColumn"] = keyColumn;
            // KeyValue stays empty, the property columns are set to DBNull, and Resolved starts as
            // false.
            newRow["KeyValue"] = "";
            newRow["ColNameOfRef"] = columnName;
            newRow["NameOfRef"] = objHdl.ObjName;
            newRow["TypeOfRef"] = this.TypeInfo.GetHashCodeForType(objHdl.HmiType);
            // The parent name and type are filled only for a non-empty parent handle; otherwise
            // those columns keep their defaults.
            if(parentHdl != HmiObjectHandle.Empty) {
              newRow["NameOfParentRef"] = parentHdl.ObjName;
              newRow["TypeOfParentRef"] = this.TypeInfo.GetHashCodeForType(parentHdl.HmiType);
            }
            newRow["AddBackRef"] = addBackRef;
            newRow["PropertyName"] = DBNull.Value;
            newRow["PropertyTableName"] = DBNull.Value;
            newRow["PropertyPkiColumn"] = DBNull.Value;
            newRow["PropertyDataType"] = DBNull.Value;
            newRow["Resolved"] = false;
            ds.Tables[0].Rows.Add(newRow);
          }
        }

        /// <summary>
        /// Overridable hook for reading back references; the base version just calls GetReferences.
        /// </summary>
        protected virtual IList FillRefsFromMetaObject(object metaObject, string tableName) {
            return GetReferences(metaObject, tableName);
        }

        /// <summary>
        /// Returns the back reference entries whose ObjSource is this object. With an InnerReader
        /// present, rows are streamed through HandleBackRefTableIntoList. Otherwise the named table
        /// in InnerData is filtered by ObjId, and a missing table gives an empty list.
        /// </summary>
        protected virtual IList GetReferences(object metaObject, string tableName) {
            ArrayList backrefEntryList = new ArrayList();
            HmiBasic basicMeta = (HmiBasic)metaObject;
            if(basicMeta.InnerReader != null) {
                basicMeta.DataTableIntoObject(backrefEntryList, "ObjSource", new DataTableIntoObjectDelegate(HandleBackRefTableIntoList));
            }
            else {
                Guid objId = basicMeta.ObjId;
                DataTable backrefTable = basicMeta.InnerData.Tables[tableName];
                if (backrefTable != null) {
                    // Each matching row becomes a Reference that keeps its BackRefId as id and
                    // gets a handle built from ObjDestTypeCode and ObjDest.
                    DataRow[] satzArr = backrefTable.Select("ObjSource = '" + objId.ToString() + "'");
                    backrefEntryList = new ArrayList(satzArr.GetLength(0));
                    for (int i = 0; i < satzArr.GetLength(0); i++) {
                        DataRow satz = satzArr[i];
                        Guid backRefId = (Guid)satz["BackRefId"];
                        Guid objDest = (Guid)satz["ObjDest"];
                        int objDestTypeCode = (int)satz["ObjDestTypeCode"];
                        HmiObjectHandle objHandle = this.TypeInfo.GetHmiObjectHandle(objDestTypeCode, objDest);
                        HmiObjectReferences.Reference backRefEntry = new HmiObjectReferences.Reference(backRefId, false, objHandle);
                        backrefEntryList.Add(backRefEntry);
                    }
                }
            }
            return backrefEntryList;
        }

        #endregion protected

        #region private
        /// <summary>
        /// Releases the commands of one description and empties its column lists. The delete,
        /// insert and update commands must be present; only UpdateForSaveCommand may be null.
        /// </summary>
        private void DisposeDatabaseDescription(ref DatabaseDescription dbDescr) {
            dbDescr.DeleteCommand.Dispose();
            dbDescr.InsertCommand.Dispose();
            dbDescr.UpdateCommand.Dispose();
            if (dbDescr.UpdateForSaveCommand != null) {
                dbDescr.UpdateForSaveCommand.Dispose();
            }
            dbDescr.Columns.Clear();
            dbDescr.SessionColumns.Clear();
            dbDescr.DeleteCommand = null;
            dbDescr.InsertCommand = null;
            dbDescr.UpdateCommand = null;
            dbDescr.UpdateForSaveCommand = null;
            dbDescr.Columns = null;
            dbDescr.SessionColumns = null;
            dbDescr = null;
        }

        /// <summary>
        /// A leaf without a registered translation comes back unchanged, so unknown columns pass
        /// through the filter as written.
        /// </summary>
        private ISqlExpression RewriteLeafExpression(ISqlLeafExpression foundExpression) {
            TranslationInfo translationInfo = this.internalTranslationInfos[foundExpression.IdentifierPart] as TranslationInfo;
            if (translationInfo != null) {
                return translationInfo.DoFilterTranslation(foundExpression);
            }
            return foundExpression;
        }

        /// <summary>
        /// Searches meta types in registration order, starting with HmiBasic, and returns the table
        /// of the first one that declares a public field of that name. Type.GetField with only a
        /// name finds public fields only, and an empty string means no match.
        /// </summary>
        private string FindTableName(string columnName) {
            for(int index = 0; index < this.dbMetaTypes.Count; index++) {
                Type metaType = (Type)this.dbMetaTypes[index];
                if(null != metaType.GetField(columnName)) {
                    DatabaseAttributesParser attrParser = DatabaseAttributesParser.GetParser(metaType);
                    return attrParser.GetTableName(false);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Row callback for the streaming path of GetReferences; it builds the same Reference as
        /// the DataTable path and appends it to the list passed in as object.
        /// </summary>
        private void HandleBackRefTableIntoList(object list, IHmiBasic metaObject) {
            ArrayList backrefEntryList = (ArrayList)list;
            Guid backRefId = (Guid)metaObject["BackRefId"];
            Guid objDest = (Guid)metaObject["ObjDest"];
            int objDestTypeCode = (int)metaObject["ObjDestTypeCode"];
            HmiObjectHandle objHandle = this.TypeInfo.GetHmiObjectHandle(objDestTypeCode, objDest);
            HmiObjectReferences.Reference backRefEntry = new HmiObjectReferences.Reference(backRefId, false, objHandle);
            backrefEntryList.Add(backRefEntry);
        }

        /// <summary>
        /// Fill forward refs to table column of basic meta.
        /// </summary>
        private void FillForwardRefsToTable(IHmiBasic basic, IHmiObjectReferencesDatabaseSupport references) {
            // Null references set the column to null, so no earlier blob remains.
            if(references == null || references.References == null) {
                basic["ForwardRefs"] = null;
                return;
            }

            IList refs = references.References;

            if(refs.Count > 0) {
                // Each entry takes 20 bytes, a 4-byte type hash followed by the 16-byte Guid, so
                // three references make a 60-byte blob that ReadForwardRefs depends on. The
                // Unicode encoding only affects strings, and none are written.
                MemoryStream mem = new MemoryStream(references.References.Count * 20);
                BinaryWriter binWriter = new BinaryWriter(mem, Encoding.Unicode);
                foreach(Siemens.Welrator.Hmi.Utah.Common.Base.HmiObjectReferences.Reference forwardRef in references.References) {
                    int forwardRefTypeHash = this.TypeInfo.GetHashCodeForType(forwardRef.Handle.HmiTypeFullName);
                    binWriter.Write(forwardRefTypeHash);
                    binWriter.Write(forwardRef.Handle.Id.ToByteArray());
                }
                binWriter.Flush();
                mem.Flush();

                // The array is taken after flushing, so every written entry is included; an empty
                // list stores null as well.
                basic["ForwardRefs"] = mem.ToArray();
                binWriter.Close();
                mem.Close();
            }
            else {
                basic["ForwardRefs"] = null;
            }
        }

        /// <summary>
        /// Reverses the blob layout, reading a 4-byte type hash and 16 Guid bytes until the stream
        /// ends and building each handle through TypeInfo. Reference ids are not stored, so every
        /// read creates fresh Guids for them. A null or empty blob gives an empty list.
        /// </summary>
        private IList ReadForwardRefs(IHmiBasic basic) {
            IList refs = null;
            // The column must hold a byte array or null; any other value makes this cast throw.
            byte[] rawRefs = (byte[])basic["ForwardRefs"];

            if(rawRefs == null || rawRefs.Length == 0) {
                refs = new ArrayList(0);
            }
            else {
                MemoryStream mem = new MemoryStream(rawRefs);
                try {
                    // The initial capacity is the entry count, so a 60-byte blob reserves room for
                    // three references.
                    refs = new ArrayList((rawRefs.Length / 20));
                    BinaryReader binReader = new BinaryReader(mem, Encoding.Unicode);
                    try {
                        while(binReader.BaseStream.Position < binReader.BaseStream.Length) {
                            int forwardRefType = binReader.ReadInt32();
                            Guid forwardRefId = new Guid(binReader.ReadBytes(16));
                            HmiObjectHandle forwardRefHandle = this.TypeInfo.GetHmiObjectHandle(forwardRefType, forwardRefId);
                            HmiObjectReferences.Reference tmpRef = new HmiObjectReferences.Reference(System.Guid.NewGuid(), false, forwardRefHandle);
                            refs.Add(tmpRef);
                        }
                    }
                    finally {
                        binReader.Close();
                    }
                }
                finally {
                    mem.Close();
                }
            }

            return refs;
        }

        /// <summary>
        /// Fill backref to table columns of basic meta.
        /// </summary>
        private void FillBackRefsToTable(IHmiBasic basic, IHmiObjectReferencesDatabaseSupport backRefs) {
            // Only modified reference sets are written, and only when the back reference table
            // exists. Rows are always appended, with deletions written before insertions.
            if(backRefs != null && backRefs.Modified) {
                Guid objSourceGuid = basic.ObjId;
                // backref
                // all back refs modified?
                DataTable table = ((HmiBasic)basic).InnerData.Tables[this.TypeInfo.DbDescriptionBR.TableName];
                if(table != null) {
                    // delete?
                    IList delRefs = backRefs.DeletedReferences;
                    if(delRefs != null) {
                        foreach(Siemens.Welrator.Hmi.Utah.Common.Base.HmiObjectReferences.Reference delRef in delRefs) {
                            // If a row with this BackRefId that is not marked deleted already
                            // exists, the deletion is recorded as a new row with a fresh id;
                            // otherwise the deleted reference's own id is used.
                            if(table.Select("BackRefId = '" + delRef.Id.ToString() + "'" + "AND Deleted=0").Length >= 1) {
                                DataRow backRef = table.NewRow();
                                backRef["BackRefId"] = System.Guid.NewGuid();
                                backRef["ObjSource"] = objSourceGuid;
                                // fly by wire, no checks
                                backRef["ObjDest"] = delRef.Handle.Id;
                                backRef["ObjDestTypeCode"] = this.TypeInfo.GetHashCodeForType(delRef.Handle.HmiType);
                                backRef["Deleted"] = true;
                                table.Rows.Add(backRef);
                            }
                            else {
                                DataRow backRef = table.NewRow();
                                backRef["BackRefId"] = delRef.Id;
                                backRef["ObjSource"] = objSourceGuid;
                                // fly by wire, no checks
                                backRef["ObjDest"] = delRef.Handle.Id;
                                backRef["ObjDestTypeCode"] = this.TypeInfo.GetHashCodeForType(delRef.Handle.HmiType);
                                backRef["Deleted"] = true;
                                table.Rows.Add(backRef);
                            }
                        }
                    }
                    // insert
                    IList insRefs = backRefs.InsertedReferences;
                    if(insRefs != null) {
                        foreach(Siemens.Welrator.Hmi.Utah.Common.Base.HmiObjectReferences.Reference ins in insRefs) {
                            // Inserted references keep their own id as BackRefId and are marked as
                            // not deleted.
                            DataRow backRef = table.NewRow();
                            backRef["BackRefId"] = ins.Id;
                            backRef["ObjSource"] = objSourceGuid;
                            // fly by wire, no checks
                            backRef["ObjDest"] = ins.Handle.Id;
                            backRef["ObjDestTypeCode"] = this.TypeInfo.GetHashCodeForType(ins.Handle.HmiType);
                            backRef["Deleted"] = false;
                            table.Rows.Add(backRef);
                        }
                    }
                }
            }
        }
        #endregion private
    }
}
