// Stand-in for the larger system's database layer (reads a meta type's attributes); not part of the transformer.
using System;
using System.Collections;
using System.Reflection;

namespace Siemens.Welrator.Hmi.Utah.Database
{
    /// <summary>
    /// Reads the table and column attributes of a meta type and describes its tables.
    /// </summary>
    public class DatabaseAttributesParser
    {
        private static readonly Hashtable parsers = new Hashtable();

        private readonly Type metaType;
        private readonly DatabaseTableAttribute tableAttribute;

        private DatabaseAttributesParser(Type metaType)
        {
            this.metaType = metaType;
            this.tableAttribute = (DatabaseTableAttribute)Attribute.GetCustomAttribute(metaType, typeof(DatabaseTableAttribute), false);
            if (this.tableAttribute == null)
            {
                throw new ArgumentException("The type has no DatabaseTable attribute.", nameof(metaType));
            }

            foreach (FieldInfo field in metaType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                DatabaseColumnAttribute column = (DatabaseColumnAttribute)Attribute.GetCustomAttribute(field, typeof(DatabaseColumnAttribute));
                if (column != null)
                {
                    column.ColumnName = field.Name;
                    this.tableAttribute.AddColumn(column, field.DeclaringType == metaType);
                }
            }

            for (Type baseType = metaType.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (Attribute.IsDefined(baseType, typeof(DatabaseTableAttribute), false))
                {
                    this.tableAttribute.BaseTable = GetParser(baseType).TableAttribute;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the parser of a meta type.
        /// </summary>
        /// <exception cref="ArgumentException">The type has no DatabaseTable attribute.</exception>
        public static DatabaseAttributesParser GetParser(Type metaType)
        {
            lock (parsers)
            {
                DatabaseAttributesParser parser = (DatabaseAttributesParser)parsers[metaType];
                if (parser == null)
                {
                    parser = new DatabaseAttributesParser(metaType);
                    parsers[metaType] = parser;
                }

                return parser;
            }
        }

        /// <summary>Gets the meta type.</summary>
        public Type MetaType
        {
            get { return this.metaType; }
        }

        /// <summary>Gets the table attribute with its columns.</summary>
        public IDatabaseTableAttribute TableAttribute
        {
            get { return this.tableAttribute; }
        }

        /// <summary>
        /// Gets the table's name, in brackets for SQL text when quoted.
        /// </summary>
        public string GetTableName(bool quoted)
        {
            return quoted ? "[" + this.tableAttribute.TableName + "]" : this.tableAttribute.TableName;
        }

        /// <summary>
        /// Describes the meta type's table and the child tables of the meta types nested in it.
        /// </summary>
        public DatabaseDescription[] GenerateDatabaseDescriptions()
        {
            ArrayList descriptions = new ArrayList();
            descriptions.Add(new DatabaseDescription(this));
            foreach (Type nested in this.metaType.GetNestedTypes())
            {
                if (Attribute.IsDefined(nested, typeof(DatabaseTableAttribute), false))
                {
                    descriptions.AddRange(GetParser(nested).GenerateDatabaseDescriptions());
                }
            }

            return (DatabaseDescription[])descriptions.ToArray(typeof(DatabaseDescription));
        }
    }
}
