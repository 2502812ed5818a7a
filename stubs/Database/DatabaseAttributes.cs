// Stand-in for the larger system's database layer (table and column attributes); not part of the transformer.
using System;
using System.Collections;
using System.Globalization;

namespace Siemens.Welrator.Hmi.Utah.Database
{
    /// <summary>
    /// What the transformer reads of a table's description.
    /// </summary>
    public interface IDatabaseTableAttribute
    {
        /// <summary>Gets the major version of the table.</summary>
        short MajorVersion { get; }
        /// <summary>Gets the minor version of the table.</summary>
        short MinorVersion { get; }
        /// <summary>Gets a column by name: of this table's own type only, or inherited ones too; null when there is none.</summary>
        DatabaseColumnAttribute GetColumn(string columnName, bool inherited);
        /// <summary>Gets the foreign-key columns in field order.</summary>
        DatabaseColumnAttribute[] ForeignKeys { get; }
        /// <summary>Gets the table of the meta type's base type, or null.</summary>
        IDatabaseTableAttribute BaseTable { get; }
        /// <summary>Gets the lock-session column, or null.</summary>
        DatabaseColumnAttribute LockSessionIdColumn { get; }
    }

    /// <summary>
    /// Marks a meta type: its public [DatabaseColumn] fields, inherited ones too, are the columns of its table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DatabaseTableAttribute : Attribute, IDatabaseTableAttribute
    {
        private readonly string tableName;
        private readonly ArrayList columns = new ArrayList();
        private readonly ArrayList ownColumns = new ArrayList();
        private short majorVersion;
        private short minorVersion;

        /// <summary>
        /// Initializes the attribute with the table's name.
        /// </summary>
        public DatabaseTableAttribute(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>Gets the table's name.</summary>
        public string TableName
        {
            get { return this.tableName; }
        }

        /// <summary>Gets or sets the version as "major.minor".</summary>
        public string Version
        {
            get { return this.majorVersion + "." + this.minorVersion; }
            set
            {
                string[] parts = value.Split('.');
                this.majorVersion = short.Parse(parts[0], CultureInfo.InvariantCulture);
                this.minorVersion = short.Parse(parts[1], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Gets or sets whether the table has rows per session.</summary>
        public bool Session { get; set; }

        /// <summary>Gets or sets whether texts are kept in the row.</summary>
        public bool TextInRow { get; set; }

        /// <inheritdoc/>
        public short MajorVersion
        {
            get { return this.majorVersion; }
        }

        /// <inheritdoc/>
        public short MinorVersion
        {
            get { return this.minorVersion; }
        }

        /// <inheritdoc/>
        public IDatabaseTableAttribute BaseTable { get; internal set; }

        /// <summary>Gets all columns in field order.</summary>
        internal ArrayList Columns
        {
            get { return this.columns; }
        }

        /// <inheritdoc/>
        public DatabaseColumnAttribute GetColumn(string columnName, bool inherited)
        {
            foreach (DatabaseColumnAttribute column in inherited ? this.columns : this.ownColumns)
            {
                if (column.ColumnName == columnName)
                {
                    return column;
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public DatabaseColumnAttribute[] ForeignKeys
        {
            get
            {
                ArrayList keys = new ArrayList();
                foreach (DatabaseColumnAttribute column in this.columns)
                {
                    if (column.ForeignKey)
                    {
                        keys.Add(column);
                    }
                }

                return (DatabaseColumnAttribute[])keys.ToArray(typeof(DatabaseColumnAttribute));
            }
        }

        /// <inheritdoc/>
        public DatabaseColumnAttribute LockSessionIdColumn
        {
            get
            {
                foreach (DatabaseColumnAttribute column in this.columns)
                {
                    if (column.SessionLockId)
                    {
                        return column;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Adds a column of this table.
        /// </summary>
        internal void AddColumn(DatabaseColumnAttribute column, bool own)
        {
            column.Table = this;
            this.columns.Add(column);
            if (own)
            {
                this.ownColumns.Add(column);
            }
        }
    }

    /// <summary>
    /// Marks a public field of a meta type as a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DatabaseColumnAttribute : Attribute
    {
        private readonly bool allowNull;
        private readonly int length;

        /// <summary>
        /// Initializes a column without a length.
        /// </summary>
        public DatabaseColumnAttribute(bool allowNull)
            : this(allowNull, 0)
        {
        }

        /// <summary>
        /// Initializes a column with a length: characters of a string, bytes of a byte array.
        /// </summary>
        public DatabaseColumnAttribute(bool allowNull, int length)
        {
            this.allowNull = allowNull;
            this.length = length;
        }

        /// <summary>Gets whether the column takes null.</summary>
        public bool AllowNull
        {
            get { return this.allowNull; }
        }

        /// <summary>Gets the length, or 0.</summary>
        public int Length
        {
            get { return this.length; }
        }

        /// <summary>Gets or sets whether the column is part of the primary key.</summary>
        public bool PrimaryKey { get; set; }

        /// <summary>Gets or sets the index the column belongs to.</summary>
        public string Index { get; set; }

        /// <summary>Gets or sets whether rows are ordered by the column by default.</summary>
        public bool IsDefaultOrder { get; set; }

        /// <summary>Gets or sets whether the column holds the lock session.</summary>
        public bool SessionLockId { get; set; }

        /// <summary>Gets or sets the default value.</summary>
        public object DefaultValue { get; set; }

        /// <summary>Gets or sets whether the column holds session state.</summary>
        public bool SessionInfo { get; set; }

        /// <summary>Gets or sets whether the column holds the session id.</summary>
        public bool SessionId { get; set; }

        /// <summary>Gets or sets whether the column refers to the owner's row in the main table.</summary>
        public bool ForeignKey { get; set; }

        /// <summary>Gets the column's name, the field's name.</summary>
        public string ColumnName { get; internal set; }

        /// <summary>Gets the table the column belongs to.</summary>
        public IDatabaseTableAttribute Table { get; internal set; }
    }
}
