// Stand-in for the larger system's database layer (table descriptions and their commands); not part of the transformer.
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Text;

namespace Siemens.Welrator.Hmi.Utah.Database
{
    /// <summary>
    /// Describes one table of a meta type: its columns and the commands that write its rows.
    /// Values go into the commands as parameters, taken from the row columns of the same name.
    /// </summary>
    public class DatabaseDescription
    {
        private readonly DatabaseAttributesParser parser;

        /// <summary>
        /// Initializes the description of the parser's table.
        /// </summary>
        internal DatabaseDescription(DatabaseAttributesParser parser)
        {
            this.parser = parser;
            this.Columns = new ArrayList();
            this.SessionColumns = new ArrayList();
            ArrayList keys = new ArrayList();
            ArrayList values = new ArrayList();
            foreach (DatabaseColumnAttribute column in ((DatabaseTableAttribute)parser.TableAttribute).Columns)
            {
                this.Columns.Add(column);
                (column.PrimaryKey || column.SessionId ? keys : values).Add(column);
                if (column.SessionInfo)
                {
                    this.SessionColumns.Add(column);
                }
            }

            string table = parser.GetTableName(true);
            this.InsertCommand = CreateCommand("INSERT INTO " + table + " (" + Join(this.Columns, "[{0}]", ", ") + ") VALUES (" + Join(this.Columns, "@{0}", ", ") + ")", this.Columns);
            this.UpdateCommand = CreateCommand("UPDATE " + table + " SET " + Join(values, "[{0}] = @{0}", ", ") + " WHERE " + Join(keys, "[{0}] = @{0}", " AND "), this.Columns);
            this.DeleteCommand = CreateCommand("DELETE FROM " + table + " WHERE " + Join(keys, "[{0}] = @{0}", " AND "), keys);
        }

        /// <summary>Gets the meta type of the table.</summary>
        public Type MetaType
        {
            get { return this.parser.MetaType; }
        }

        /// <summary>Gets the parser of the meta type.</summary>
        public DatabaseAttributesParser Parser
        {
            get { return this.parser; }
        }

        /// <summary>Gets the name of the database table.</summary>
        public string TableName
        {
            get { return this.parser.GetTableName(false); }
        }

        /// <summary>Gets the name of the table in a DataSet, which is the database table's name.</summary>
        public string DsTableName
        {
            get { return this.parser.GetTableName(false); }
        }

        /// <summary>Gets or sets the columns.</summary>
        public IList Columns { get; set; }

        /// <summary>Gets or sets the columns that hold session state.</summary>
        public IList SessionColumns { get; set; }

        /// <summary>Gets or sets the insert command.</summary>
        public SqlCommand InsertCommand { get; set; }

        /// <summary>Gets or sets the update command.</summary>
        public SqlCommand UpdateCommand { get; set; }

        /// <summary>Gets or sets the delete command.</summary>
        public SqlCommand DeleteCommand { get; set; }

        /// <summary>Gets or sets the command that saves a session's rows, or null when the table has none.</summary>
        public SqlCommand UpdateForSaveCommand { get; set; }

        private static string Join(IList columns, string format, string separator)
        {
            StringBuilder text = new StringBuilder();
            foreach (DatabaseColumnAttribute column in columns)
            {
                text.Append(text.Length == 0 ? string.Empty : separator).AppendFormat(format, column.ColumnName);
            }

            return text.ToString();
        }

        private static SqlCommand CreateCommand(string text, IList parameterColumns)
        {
            SqlCommand command = new SqlCommand(text);
            foreach (DatabaseColumnAttribute column in parameterColumns)
            {
                command.Parameters.Add(new SqlParameter { ParameterName = "@" + column.ColumnName, SourceColumn = column.ColumnName });
            }

            return command;
        }
    }
}
