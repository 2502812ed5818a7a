/*
 * Exposes a persisted object's columns as a name-addressed property table, backed either by the
 * current record of an IDataReader or by rows of a DataSet. In DataSet mode, one "focus row" holds
 * the values. It is found by the object's key (ObjId plus SessionId), or it is inserted on demand
 * by PrepareRowForWrite. A reference property is stored as a pair of columns, the field name plus
 * "Type" (int) and plus "Id" (Guid), and is returned as an HmiObjectHandle built by the type info
 * service. Child lists are read through DataTableIntoObject: in DataSet mode it fills them at
 * once, while in reader mode it only registers them, and ReadNPart fills them later while stepping
 * through another result set. ObjectIntoDataTable writes child objects back by pointing the focus
 * row at each new row and calling a delegate that uses the indexer.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.ComponentModel;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Helpers;
using Siemens.Welrator.Hmi.Utah.Text;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    [DatabaseTable("HmiBasicTable", Version = "3.4", Session = true, TextInRow = true)]
    public class HmiBasic : IHmiBasic, IPropertyTable
    {
        #region private members
        /// <summary>
        /// DataSet that supplies rows in DataSet mode; it stays null when the object is built over
        /// a reader.
        /// </summary>
        private DataSet innerData;
        private DataSet helperData;
        /// <summary>
        /// Row that the indexer reads and writes in DataSet mode; ObjectIntoDataTable and
        /// DataTableIntoObject move it temporarily and restore it afterwards.
        /// </summary>
        private DataRow focusRow;
        /// <summary>
        /// When not null, the indexer and Contains read from this reader's current record instead
        /// of the DataSet.
        /// </summary>
        private IDataReader dataReader;
        /// <summary>
        /// Maps a key column name to the HandlerStore of child lists that are waiting for
        /// ReadNPart.
        /// </summary>
        private Hashtable colNameToHandlerList;
        /// <summary>
        /// Lazily built map from reader column name to ordinal; ReadNPart clears it so it is
        /// rebuilt for the reader's new columns.
        /// </summary>
        private Hashtable colNameToOrdinalList;
        /// <summary>
        /// Cached values of the reader's current record, filled on first access; it is set to null
        /// whenever the record or ObjId changes.
        /// </summary>
        private object[] colValues;
        /// <summary>
        /// Gate for every write: the indexer setter and ObjectIntoDataTable do nothing while this
        /// is false.
        /// </summary>
        private bool writeDataToRow;
        private IHmiTypeInfo hmiTypeInfo;
        private bool isMigrationData;
        #endregion

        Guid IHmiBasic.ObjId
        {
            get { return this.ObjId;  }
            set
            {
                // Changing the id drops the cached record values, so the next reader access
                // re-reads the current record instead of returning values that belong to another
                // object.
                if (this.ObjId != value)
                {
                    this.colValues = null;
                    this.ObjId = value;
                }
            }
        }

        #region data members
        /// <summary>
        /// Every non-session primary key column in SetFocusRow, InsertNewRow and the child-row
        /// filters is matched against this value.
        /// </summary>
        [DatabaseColumn(false, PrimaryKey=true)] 
        public Guid ObjId;
        [DatabaseColumn(true, 150, Index="1", IsDefaultOrder=true)]
		public string ObjName;
        [DatabaseColumn(true, Index="2")]
        public Guid ParentId;
        [DatabaseColumn(true)]
        public int ObjParentTypeCode;
        [DatabaseColumn(true)]
        public int ObjTypeCode;
        [DatabaseColumn(false, IsDefaultOrder=true)]
        public DateTime CreateTime;
        [DatabaseColumn(false)]
        public DateTime LastModified;
        [DatabaseColumn(true)]
        public bool Deleted;
        [DatabaseColumn(false)]
        public bool Destroyed;
        [DatabaseColumn(false)]
        public bool Undeletable;
        [DatabaseColumn(false)]
        public bool Constant;
        [DatabaseColumn(false)]
        public bool Internal;
        [DatabaseColumn(false, SessionLockId=true, DefaultValue=(Int16)Session.Empty)]
        public Int16 TmpSessionId;
        [DatabaseColumn(false)]
        public Int16 ObjMajorVersion;
        [DatabaseColumn(false)]
        public Int16 ObjMinorVersion;
        [DatabaseColumn(true, SessionInfo=true)]
        public bool Created;
        [DatabaseColumn(true, SessionInfo=true)]
        public bool Modified;
        [DatabaseColumn(true, SessionInfo=true)]
		public bool Locked;
        /// <summary>
        /// Fills the session primary key column and the session part of the child-row filters.
        /// </summary>
        [DatabaseColumn(false, SessionId=true, DefaultValue=(Int16)Session.Empty)]
        public Int16 SessionId;
        [DatabaseColumn(true, 10000)]
		public byte[] ForwardRefs;

		[DatabaseColumn(true)]
		public byte DeviceNumber;

		[DatabaseColumn(true)]
		public Guid ContainerId;

		[DatabaseColumn(true)]
		public int ContainerType;

		[DatabaseColumn(false, DefaultValue = false)]
		public bool Prototype;
		#endregion

        // Protected standard constructor
		protected HmiBasic()
		{
		}

		// Constructor for DataSet reader with Mapping...
		public HmiBasic(IContext projectContext, DataSet innerData)
		{			
			// The service converts stored type codes and ids into HmiObjectHandle values and back
			// into type codes.
			this.hmiTypeInfo = (IHmiTypeInfo)projectContext.GetService(typeof(IHmiTypeInfo));
			this.innerData = innerData;
		}

		// Constructor for DataReader 
		public HmiBasic(IContext projectContext, IDataReader dataReader)
		{
			this.hmiTypeInfo = (IHmiTypeInfo)projectContext.GetService(typeof(IHmiTypeInfo));
			this.dataReader = dataReader;
		}

		#region public properties
		/// <summary>
		/// Gets the session this table is bound to.
		/// </summary>
        Session IHmiBasic.SessionId 
        {
            // Converts between the Session type and the stored Int16 column by casting in both
            // directions.
            get { return (Session) this.SessionId;}
            set { this.SessionId = (short)value;}
        }

		/// <summary>
		/// Gets the underlying DataSet
		/// </summary>
		public DataSet InnerData
		{
			get { return this.innerData; }
		}

		public IDataReader InnerReader
		{
			get { return this.dataReader; }
		}

        public DataSet MigrationHelper
        {
            get { return this.helperData; }
            set { this.helperData = value; }
        }
		/// <summary>
		/// Gets and sets If the Object is from Migration
		/// </summary>
		public bool IsMigrationData
		{
			get { return this.isMigrationData; }
			set { isMigrationData = value; }
		}

		/// <summary>
		/// Gets the type info service
		/// </summary>
		public IHmiTypeInfo HmiTypeInfo
		{
			get { return this.hmiTypeInfo; }
		}

		/// <summary>
		/// Gets or sets if the data should be written from the metaobjects to the rows ?
		/// </summary>
		public bool WriteDataToRow
		{
			get { return this.writeDataToRow; }
			set { this.writeDataToRow = value; }
		}

		public DataRow FocusRow
		{
			get { return this.focusRow; }
			set { this.focusRow = value; }
		}
		#endregion

		#region IPropertyTable Members

        public ICollection Names
        {
            get { throw new NotImplementedException("IPropertyTable.Keys is not implemented."); }
        }

        public ICollection Values
        {
            get { throw new NotImplementedException("IPropertyTable.Values is not implemented."); }
        }

		/// <summary>
		/// Reading a name that is neither a column nor a "Type"/"Id" pair returns null. DBNull is
		/// turned into null, and a stored type code that is not an int gives HmiObjectHandle.Empty.
		/// </summary>
		public object this[string field]
		{
            get
            {
                if (dataReader != null)
                {
                    int ordinal = this.GetOrdinal(field);

                    if (ordinal > -1)
                    {
                        object rv = GetValue(ordinal);

                        if (rv == DBNull.Value)
                        {
                            // Convert DBNull to null for our code.
                            // The rest is the responsibility of the caller.
                            // Check Core.Services.IPropertyHelper.GetProperty.
                            return null;
                        }

                        return rv;
                    }
                    else
                    {
                        // No plain column exists, so the name is tried as a reference: for a field
                        // "Screen", the code looks up "ScreenType", and if that holds an int, it
                        // looks up "ScreenId" for the Guid.
                        ordinal = GetOrdinal(field + "Type");
                        if (ordinal > -1)
                        {
                            object type = GetValue(ordinal);
                            if (type is int)
                            {
                                int ordinalId = GetOrdinal(field + "Id");
                                return hmiTypeInfo.GetHmiObjectHandle((int)type, (Guid)GetValue(ordinalId));
                            }
                            else
                                return HmiObjectHandle.Empty;
                        } //if -1, no value found == null property
                        return null;
                    }
                }
                else
                {
                    // In DataSet mode the first read locates the focus row by key; if no table
                    // holds a row for this object, the read yields null.
                    if (focusRow == null)
                        this.SetFocusRow(field);
                    if (focusRow == null)
                        return null;

                    if (focusRow.Table.Columns.Contains(field))
                    {
                        object o = focusRow[field];

                        if (o is DBNull)
                        {
                            return null;
                        }

                        return o;
                    }
                    else if (focusRow.Table.Columns.Contains(field + "Type"))
                    {
                        object type = focusRow[field + "Type"];
                        if (type is int)
                            return hmiTypeInfo.GetHmiObjectHandle((int)type, (Guid) focusRow[field + "Id"]);
                        else
                            return HmiObjectHandle.Empty;
                    }

                    return null;
                }
            }
			set
			{
                // Writes require a focus row, for example one set by PrepareRowForWrite or
                // ObjectIntoDataTable; without one, the column lookup below dereferences null.
                if (!writeDataToRow)
                    return;
				if (focusRow.Table.Columns.Contains(field))
				{
                    // A string bound for a non-string column is converted to the column type, so
                    // "42" written to an Int32 column is stored as 42.
                    if (value is string)
                    {
                        DataColumn column = focusRow.Table.Columns[field];
                        if (column.DataType != typeof(string)
                          && column.DataType != value.GetType())
                        {
                            focusRow[field] = Convert.ChangeType(value, column.DataType);
                            return;                    
                        }
                    }

					if ((value == null) || (System.DBNull.Value == value))
					{
						focusRow[field] = System.DBNull.Value;
					}
					else if (value is byte[])
					{
                        // A rather big limitation of .NET:
                        // Having set a maximum length for a DataColumn
                        // with type byte[], any assignment to a DataRow
                        // concerning this column just silently does not
                        // work (nothing happens) if you just try to assign
                        // a byte array longer than the max length.
                        // Therefor, we integrate a check for this length here.
                        object o = focusRow.Table.Columns[field].ExtendedProperties["BinaryLength"];

                        if (o != null)
                        {
                            int maxByteLengthForColumn = 0;

                            if (o is string)
                            {
                                // Somehow the property through SQLite is read as a string
                                // Therefor the check below that it takes int doesn't work for sqlite
                                maxByteLengthForColumn = int.Parse((string)o,CultureInfo.InvariantCulture);
                                // Replaces the string with the parsed int, so later writes take
                                // the cast branch; a non-numeric string makes int.Parse throw.
                                focusRow.Table.Columns[field].ExtendedProperties["BinaryLength"] = maxByteLengthForColumn;

                            }
                            else
                            {
                                maxByteLengthForColumn = (int)o;
                            }
                            // For example, with BinaryLength 10000, an array of 10000 bytes is
                            // stored, but one of 10001 bytes throws ArgumentException naming the
                            // field.
                            if (((Array)value).Length <= maxByteLengthForColumn)
                            {
                                focusRow[field] = value;
                            }
                            else
							{
                                throw new ArgumentException("The given value is too long for the DatabaseColumn!", field);
							}
                        }
                        else
						{
                            focusRow[field] = value;
						}
					}
                    else
					{
                        focusRow[field] = value;
					}
				}
                else
				{
					// The field is not a plain column, so it is written as a reference pair; null,
					// DBNull or a handle without a type clears both the Id and the Type column.
					if ((value == null) || (System.DBNull.Value == value))
                    {
						focusRow[field + "Id"] = System.DBNull.Value;
						focusRow[field + "Type"] = System.DBNull.Value;
					}
					else
					{
						// Any other value must be an HmiObjectHandle, or the cast throws
						// InvalidCastException.
						HmiObjectHandle handle = (HmiObjectHandle) value;

						if (null != handle.HmiType)
						{
							focusRow[field + "Id"] = handle.Id;
							// Stores the type as the service's hash code, which the getter later
							// passes back to GetHmiObjectHandle together with the Id.
							focusRow[field + "Type"] = hmiTypeInfo.GetHashCodeForType(handle.HmiType);
						}
						else
						{
							focusRow[field + "Id"] = System.DBNull.Value;
							focusRow[field + "Type"] = System.DBNull.Value;
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Returns the reader ordinal for a column name, or -1 when the current result has no such
        /// column; the map is built from the reader's columns on the first call.
        /// </summary>
        private int GetOrdinal(string fieldName)
        {
            if (colNameToOrdinalList == null)
            {
                colNameToOrdinalList = new Hashtable();

                for(int i=0,count=dataReader.FieldCount;i<count;i++)
                {
                    colNameToOrdinalList[dataReader.GetName(i)] = i;
                }
            }

            object rv = colNameToOrdinalList[fieldName];

            return (null == rv) ? -1 : (int)rv;
        }

        /// <summary>
        /// Reads the whole current record once with GetValues and serves later ordinals from that
        /// copy until colValues is reset.
        /// </summary>
        private object GetValue(int ordinal)
        {
            if (colValues == null)
            {
                colValues = new object[dataReader.FieldCount];
                dataReader.GetValues(colValues);
            }

            return colValues[ordinal];
        }
		   
    
        // Prepare the focus row to be changed. If the focus row is null, attempt to find
        // a row that contains the given columnName.  Otherwise insert a new row.
        internal void PrepareRowForWrite(string columnName)
        {
            // First looks for an existing row for this object. Only when none exists is a row
            // inserted, with changes accepted, and made the focus row. BeginEdit then opens the
            // edit on whichever row was chosen.
            if (focusRow == null)
                this.SetFocusRow(columnName);

            if (focusRow == null)
            {                
                InsertNewRow(ObjId, columnName, true, true);
            }

            focusRow.BeginEdit();
        }

		/// <summary>
		/// Keys that are not strings give false. A name counts as present when either the column
		/// itself or its "Type" column exists. In DataSet mode this may set the focus row as a side
		/// effect.
		/// </summary>
		public bool Contains(object key)
		{
            bool foundColumn = false;
            string keyString = key as string;
            if(null != keyString)
            {
			    if (dataReader != null)
			    {
				    if (GetOrdinal(keyString) >= 0)
				    {
					    foundColumn = true;
				    }
				    else
				    {
					    foundColumn = GetOrdinal(keyString + "Type") >= 0;
				    }
			    }
			    else
			    {
				    if (focusRow == null)
					    this.SetFocusRow(keyString);

				    foundColumn =
					    focusRow != null && (focusRow.Table.Columns.Contains(keyString) ||
					    focusRow.Table.Columns.Contains(keyString + "Type"));
			    }
            }
            return foundColumn;
		}

		// Copy the list of sorted meta childs into the table. Take the keyColumn as the where
        // clause and clear the table before and restore the focus row afterwards.
		public void ObjectIntoDataTable(IEnumerator objectList, string keyColumn, ObjectIntoDataTableDelegate intoDataTableDelegate)
		{
            // Replaces all child rows of this object in the first table that has keyColumn with
            // one row per object from objectList; the focus row is restored at the end.
            if (!writeDataToRow)
                return;

			DataRow previousFocusRow = this.focusRow;
			DataTable dataTable = null;

			foreach (DataTable table in innerData.Tables)
			{
                if (null != table.Columns[keyColumn])
				{
					dataTable = table;
					break;
				}
			}

			if (dataTable != null)
			{
				StringBuilder queryText = new StringBuilder(1000);

				bool first = false;
                DataColumn idColumn = null;
				DataColumn sessionColumn = null;

                // Builds a filter from the parent relation's child columns: the session column is
                // compared with SessionId unquoted, and every other column with ObjId in quotes,
                // so two columns give "A='<ObjId>' AND B=<SessionId>".
                foreach (DataColumn column in dataTable.ParentRelations[0].ChildColumns)
				{
					if (first == false)
						first = true;
					else
					{
						queryText.Append(" AND ");
					}

					queryText.Append(column.ColumnName + "=");

                    // The table's "DbDescription" extended property must hold a
                    // DatabaseDescription that knows every relation column; this is also how
                    // idColumn and sessionColumn are picked.
                    if (((DatabaseDescription)dataTable.ExtendedProperties["DbDescription"]).Parser.TableAttribute.GetColumn(column.ColumnName, true).SessionId)
                    {
                        queryText.Append(this.SessionId.ToString());
						sessionColumn = column;
					}
                    else
                    {
                        queryText.Append("'");
                        queryText.Append(this.ObjId.ToString());
                        queryText.Append("'");
                        idColumn = column;
					}
				}

				// Select returns only current rows, so rows already marked deleted are not matched
				// again.
				DataRow[] drcArr = dataTable.Select(queryText.ToString());

				// Are there any rows left ?
				if (drcArr.Length > 0)
				{
					// The first match is deleted but left pending, so one Deleted row stays in the
					// table. The other matches are deleted and accepted, which removes them from
					// the table completely.
					drcArr[0].Delete();
					for (int i = drcArr.Length - 1;i > 0;i--)
					{
						drcArr[i].Delete();
						drcArr[i].AcceptChanges();
					}
				}
				else
				{
					// First create a row with the right structure for the new rows
					DataRow dRow = dataTable.NewRow();

					// Set the primary keys
					for(int i = 0; i < dRow.ItemArray.Length; i++)
					{
						// When there are no existing children, a placeholder row is built with a
						// default for each column type, so that non-null columns can be added.
						// Guid columns get fresh values, and the key columns are overwritten
						// below.
						switch (dataTable.Columns[i].DataType.FullName)
						{
                            case "System.Boolean":
								dRow[i] = false;
                                break;
							case "System.Decimal":
							case "System.Byte":
							case "System.Single":
							case "System.Double":
							case "System.Int16":
							case "System.Int32":
							case "System.Int64":
								dRow[i] = 0;
								break;
							case "System.String":
								dRow[i] = string.Empty;
								break;
							case "System.Byte[]":
								dRow[i] = new byte[0];
								break;
							case "System.Guid":
								dRow[i] = Guid.NewGuid();
								break;
						}
					}

					// Set the ObjID and the other PK field
					dRow[idColumn.ColumnName] = this.ObjId;
					dRow[sessionColumn.ColumnName] = this.SessionId;

					// NDeleted, is the xml "undefined", but we know it is not set
					dRow["UtahInternalNDeleted"] = 1;

					// Add the row to the table
					dataTable.Rows.Add(dRow);
					// Accepting the row and then deleting it leaves the same single pending
					// Deleted row as in the branch above, here flagged with UtahInternalNDeleted
					// 1.
					dRow.AcceptChanges();

					// Finally set it to deleted
					dRow.Delete();
				}


				// Go throu the list of children objects and write theme to the Table
				while (objectList.MoveNext())
				{
					// Each child gets a new row that becomes the focus row, so the delegate's
					// indexer writes land in it. The row is added to the table before EndEdit
					// closes the edit.
					DataRow dRow = dataTable.NewRow();
					dRow.BeginEdit();

					this.focusRow = dRow;

					// Set the ObjID and the other PK field
					dRow[idColumn.ColumnName] = this.ObjId;
					dRow[sessionColumn.ColumnName] = this.SessionId;

					// NDeleted, is the xml "undefined", but we know it is not set
					dRow["UtahInternalNDeleted"] = 0;

					// The delegate receives the current child and this table, and it fills the
					// remaining columns through the indexer.
					intoDataTableDelegate(objectList.Current, this);

					dataTable.Rows.Add(dRow);
					dRow.EndEdit();
				}
            }

			// Restores the caller's focus row even when no table has keyColumn.
			this.focusRow = previousFocusRow;
		}

        // Handler Class for ReadNPart(...)
        //
        // The responsibility of this private class is :
        //
        // - stores the IDataReader delegate (method to map data to instance of IHmiObject).
        // - stores the objects for which data has to be read (object list).
        private class HandlerStore
        {
            /// <summary>
            /// Maps an owner ObjId to the list object that should receive its child rows; AddEntry
            /// for the same id replaces the earlier list.
            /// </summary>
            private IDictionary objectsById;
            private DataTableIntoObjectDelegate tableIntoObjectDelegate;

            public HandlerStore(DataTableIntoObjectDelegate tableIntoObjectDelegate)
            {
                this.objectsById = new Hashtable();
                this.tableIntoObjectDelegate = tableIntoObjectDelegate;
            }

            public DataTableIntoObjectDelegate TableIntoObjectDelegate
            {
                get { return this.tableIntoObjectDelegate; }
            }

            public void AddEntry(Guid objId, Object listObject)
            {
                objectsById[objId] = listObject;
            }

            public void RemoveEntry(Guid objId)
            {
                objectsById.Remove(objId);
            }

            public Object this[Guid id]
            {
                get { return objectsById[id]; }
            }

            public bool Contains(Guid id)
            {
                return objectsById.Contains(id);
            }
        }
			

		// Read the child objects into the given list
		public void DataTableIntoObject(object innerObjectList, string keyColumn, DataTableIntoObjectDelegate intoObjectDelegate)
		{
            // In reader mode nothing is read here: the list is registered under keyColumn for this
            // ObjId, and ReadNPart fills it later. The first delegate registered for a keyColumn
            // stays in use for every later owner.
            if (this.dataReader != null)
            {
                if (innerObjectList == null)
                    throw new System.ArgumentNullException("innerObjectList");

                if (this.colNameToHandlerList == null)
                {
                    this.colNameToHandlerList = new Hashtable();
                }

                HandlerStore handlerStore = this.colNameToHandlerList[keyColumn] as HandlerStore;
                if (handlerStore == null)
                {
                    handlerStore = new HandlerStore(intoObjectDelegate);
                    this.colNameToHandlerList[keyColumn] = handlerStore;
                }

                handlerStore.AddEntry(ObjId, innerObjectList);
            }
            else
            {
                DataRow previousFocusRow = this.focusRow;
                DataTable dataTable = null;
                // DataSet mode takes the first table containing keyColumn and uses the same key
                // filter as ObjectIntoDataTable, then calls the delegate once for each matching
                // row, with that row as the focus row.
                foreach (DataTable table in innerData.Tables)
                {
                    if (null != table.Columns[keyColumn])
                    {
                        dataTable = table;
                        break;
                    }
                }

                if (dataTable != null)
                {
                    StringBuilder queryText = new StringBuilder(1000);

                    bool first = false;
                    foreach (DataColumn column in dataTable.ParentRelations[0].ChildColumns)
                    {
                        if (first == false)
                            first = true;
                        else
                        {
                            queryText.Append(" AND ");
                        }

                        queryText.Append(column.ColumnName + "=");

                        if (((DatabaseDescription)dataTable.ExtendedProperties["DbDescription"]).Parser.TableAttribute.GetColumn(column.ColumnName, true).SessionId)
                        {
                            queryText.Append(this.SessionId.ToString());
                        }
                        else
                        {
                            queryText.Append("'");
                            queryText.Append(this.ObjId.ToString());
                            queryText.Append("'");
                        }
                    }

                    DataRow[] drcArr = dataTable.Select(queryText.ToString());

                    if (drcArr != null)
                    {
                        foreach (DataRow dRow in drcArr)
                        {
                            this.focusRow = dRow;

                            intoObjectDelegate(innerObjectList, this);
                        }
                    }
                }

                // Restores the previous focus row, so a child read does not redirect later
                // property access on the owner.
                this.focusRow = previousFocusRow;
            }
        }

		// Read the next table rows into a child list created for the object from the given list (of type DataRowView)
		public void ReadNPart(IList resultList, DatabaseDescription description, string fkColName)
        {
			// Expects the reader to be positioned on the first row of a child result set, because
			// the do-while handles the current row before calling Read. The cached ordinals and
			// values are dropped because the columns differ from the previous result.
			if(colNameToHandlerList != null && colNameToHandlerList.Keys != null)
			{
				// Reset internal data state.
				this.colNameToOrdinalList = null;
				this.colValues = null;

				HandlerStore handlerStore = null;
				IDatabaseTableAttribute tableAttribute = description.Parser.TableAttribute;
				// Uses the first registered key column that the description's table defines; if
				// none matches, the reader is not advanced.
				foreach (string columnName in colNameToHandlerList.Keys)
				{
					if (tableAttribute.GetColumn(columnName, false) != null)
					{
						handlerStore = colNameToHandlerList[columnName] as HandlerStore;
						break;
					}
				}

				if (handlerStore != null)
				{
					if (fkColName == null)
						fkColName = tableAttribute.ForeignKeys[0].ColumnName;

					int ordinal = GetOrdinal(fkColName);

					do
					{
						// Clears the cached record on each pass, so GetValue reads the row the
						// reader has just moved to.
						colValues = null;
						Guid objId = (Guid) GetValue(ordinal);

						// Rows whose owner id has no registered list are skipped. For a registered
						// owner, the delegate reads the row through this object's indexer.
						if (handlerStore.Contains(objId))
						{
							object objectList = handlerStore[objId];

							handlerStore.TableIntoObjectDelegate(objectList, this);
						}
					}
					while(dataReader.Read());
				}
			}
		}

		/// <summary>
		/// Looks at each table that has the column or its "Id"/"Type" pair. It builds the key from
		/// ObjId and SessionId in primary key order, takes the first table where Rows.Find returns
		/// a row, and leaves focusRow unchanged if no table has one.
		/// </summary>
		private void SetFocusRow(string columnName)
		{
			foreach (DataTable dataTable in innerData.Tables)
			{
                if (dataTable.Columns.Contains(columnName) ||
                   (dataTable.Columns.Contains(columnName + "Id") &&
                    dataTable.Columns.Contains(columnName + "Type")))
				{
                    DataColumn[] primaryKeyColumns = dataTable.PrimaryKey;
					object[] values = new object[primaryKeyColumns.Length];

					for (int i = 0; i < values.Length; i++)
					{
                        DataColumn pkColumn = primaryKeyColumns[i];
                        if (!((DatabaseDescription)dataTable.ExtendedProperties["DbDescription"]).Parser.TableAttribute.GetColumn(pkColumn.ColumnName, true).SessionId)
						{
							values[i] = ObjId;
						}
						else
						{
							values[i] = this.SessionId;
						}
					}

					DataRow row = dataTable.Rows.Find(values);

					if (row != null)
					{
						this.focusRow = row;
						break;
					}
				}
			}

		}

		/// <summary>
		/// Insert a new row into this HmiBasic.
		/// </summary>
		public void InsertNewRow(Guid id, string columnName, bool acceptChanges, bool setAsFocusRow)
		{
			// Using "Nachlader" and caching meta data instances, it may happen
			// that the language row doesn't exist yet and will be loaded later
			// using IHmiBasic.InsertNewRow(...)
			foreach (DataTable dataTable in innerData.Tables)
			{
                // Only the first table holding the column, or its "Id"/"Type" pair, gets a row;
                // the break below stops after that table.
                if (dataTable.Columns.Contains(columnName) ||
                   (dataTable.Columns.Contains(columnName + "Id")) &&
                    dataTable.Columns.Contains(columnName + "Type"))
				{
					DataRow row = dataTable.NewRow();

					IDatabaseTableAttribute curTableAttribute = ((DatabaseDescription)dataTable.ExtendedProperties["DbDescription"]).Parser.TableAttribute;
					// Primary key columns are filled like the SetFocusRow lookup, so the new row
					// can later be found by key. Here the id comes from the argument rather than
					// ObjId.
					foreach(DataColumn dataColumn in dataTable.PrimaryKey)
					{
                        if (!((DatabaseDescription)dataTable.ExtendedProperties["DbDescription"]).Parser.TableAttribute.GetColumn(dataColumn.ColumnName, true).SessionId)
						{
							row[dataColumn.ColumnName] = id;
						}
						else
						{
							row[dataColumn.ColumnName] = this.SessionId;
						}
					}

					// 
                    // See Siemens.Welrator.Hmi.Utah.Core.Services.TextReferenceServices
                    // which needs to access "Prototype" in all cases.
					//
					row["Prototype"] = false;

					// lock session id is introduced to circumvent problems with sql
					// concerning NULL values with nullable columns in combination with
					// unique constraints.
					curTableAttribute = curTableAttribute.BaseTable;
                    // The lock session column of the base table is set to its declared default
                    // only when that column belongs to the base table itself and exists in this
                    // DataTable.
                    if (curTableAttribute != null && curTableAttribute.LockSessionIdColumn != null
                       && curTableAttribute.LockSessionIdColumn.Table == curTableAttribute
                       && dataTable.Columns.Contains(curTableAttribute.LockSessionIdColumn.ColumnName))
                    {
                        row[curTableAttribute.LockSessionIdColumn.ColumnName] = curTableAttribute.LockSessionIdColumn.DefaultValue;
                    }

					dataTable.Rows.Add(row);
					// Accepting changes leaves the row Unchanged rather than Added, which
					// PrepareRowForWrite requests when it creates a focus row.
					if (acceptChanges)
					{
                        row.AcceptChanges();
					}

					if (setAsFocusRow)
					{
						this.focusRow = row;
					}
					break;
				}
			}
		}
		#endregion
    }
}
