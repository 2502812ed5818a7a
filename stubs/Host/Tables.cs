// Stand-in for the host program's database side: the back-reference meta type and the DataSets it
// builds from table descriptions; not part of the transformer.
using System;
using System.Collections;
using System.Data;

using Siemens.Welrator.Hmi.Utah.Database;

namespace Host
{
    /// <summary>
    /// Meta type of the back-reference table: one row per reference from ObjSource to ObjDest.
    /// </summary>
    [DatabaseTable("HmiBackRefTable", Version = "1.0")]
    public class BackReference
    {
        /// <summary>The reference's own id.</summary>
        [DatabaseColumn(false, PrimaryKey = true)]
        public Guid BackRefId;
        /// <summary>The referring object.</summary>
        [DatabaseColumn(false, ForeignKey = true)]
        public Guid ObjSource;
        /// <summary>The referenced object.</summary>
        [DatabaseColumn(false)]
        public Guid ObjDest;
        /// <summary>The type number of the referenced object.</summary>
        [DatabaseColumn(false)]
        public int ObjDestTypeCode;
        /// <summary>Whether the row records a removed reference.</summary>
        [DatabaseColumn(false)]
        public bool Deleted;
    }

    /// <summary>
    /// Builds the DataSets that the host hands to meta objects.
    /// </summary>
    public static class HostDataSets
    {
        /// <summary>
        /// Builds a table per description, named DsTableName, with the description in its
        /// "DbDescription" property and a column per described column. The key is the key columns plus the session-id column. The table
        /// of a meta type nested in another gets the column "UtahInternalNDeleted" and a relation from
        /// the outer type's table, whose description must come before it.
        /// </summary>
        public static DataSet Create(IEnumerable descriptions)
        {
            DataSet dataSet = new DataSet();
            foreach (DatabaseDescription description in descriptions)
            {
                DataTable table = dataSet.Tables.Add(description.DsTableName);
                table.ExtendedProperties["DbDescription"] = description;
                ArrayList key = new ArrayList();
                DataColumn sessionColumn = null;
                foreach (DatabaseColumnAttribute column in description.Columns)
                {
                    Type fieldType = description.MetaType.GetField(column.ColumnName).FieldType;
                    DataColumn dataColumn = table.Columns.Add(column.ColumnName, fieldType);
                    dataColumn.AllowDBNull = column.AllowNull;
                    // A column that takes no null has a default, as in the database's schema.
                    dataColumn.DefaultValue = column.DefaultValue ?? (column.AllowNull || !fieldType.IsValueType ? DBNull.Value : Activator.CreateInstance(fieldType));
                    if (column.Length > 0 && fieldType == typeof(string))
                    {
                        dataColumn.MaxLength = column.Length;
                    }
                    else if (column.Length > 0)
                    {
                        dataColumn.ExtendedProperties["BinaryLength"] = column.Length;
                    }

                    if (column.PrimaryKey)
                    {
                        key.Add(dataColumn);
                    }
                    else if (column.SessionId)
                    {
                        sessionColumn = dataColumn;
                    }
                }

                if (sessionColumn != null)
                {
                    key.Add(sessionColumn);
                }

                table.PrimaryKey = (DataColumn[])key.ToArray(typeof(DataColumn));
                Type owner = description.MetaType.DeclaringType;
                if (owner != null)
                {
                    table.Columns.Add("UtahInternalNDeleted", typeof(int));
                    DataColumn[] mainKey = dataSet.Tables[DatabaseAttributesParser.GetParser(owner).GetTableName(false)].PrimaryKey;
                    DatabaseColumnAttribute[] foreignKeys = description.Parser.TableAttribute.ForeignKeys;
                    DataColumn[] parentColumns = new DataColumn[foreignKeys.Length];
                    DataColumn[] childColumns = new DataColumn[foreignKeys.Length];
                    for (int i = 0; i < foreignKeys.Length; i++)
                    {
                        parentColumns[i] = foreignKeys[i].SessionId ? mainKey[mainKey.Length - 1] : mainKey[0];
                        childColumns[i] = table.Columns[foreignKeys[i].ColumnName];
                    }

                    dataSet.Relations.Add(table.TableName, parentColumns, childColumns);
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Builds the DataSet that collects unresolved named references in its first table.
        /// </summary>
        public static DataSet CreateMigrationHelper()
        {
            DataSet dataSet = new DataSet();
            DataTable table = dataSet.Tables.Add("NamedReferences");
            foreach (string name in new[] { "Id", "ObjId" })
            {
                table.Columns.Add(name, typeof(Guid));
            }

            foreach (string name in new[] { "TableName", "KeyColumn", "KeyValue", "ColNameOfRef", "NameOfRef", "NameOfParentRef", "PropertyName", "PropertyTableName", "PropertyPkiColumn", "PropertyDataType" })
            {
                table.Columns.Add(name, typeof(string));
            }

            table.Columns.Add("TypeOfRef", typeof(int));
            table.Columns.Add("TypeOfParentRef", typeof(int));
            table.Columns.Add("AddBackRef", typeof(bool));
            table.Columns.Add("Resolved", typeof(bool));
            return dataSet;
        }
    }
}
