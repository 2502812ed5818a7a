// Stand-in for the larger system's SQL expression model; not part of the transformer.
// Values stay values in this model: nothing here pastes them into SQL text.
using System;
using System.Collections;

namespace Siemens.Welrator.Hmi.Utah.Database.Helpers
{
    /// <summary>
    /// Kind of a token.
    /// </summary>
    public enum SqlTokenType
    {
        /// <summary>A column or property name.</summary>
        Identifier,
        /// <summary>A comparison operator.</summary>
        Operator,
        /// <summary>A single value.</summary>
        Value,
        /// <summary>A list of values.</summary>
        ValueList
    }

    /// <summary>
    /// Gives the expression that replaces a leaf.
    /// </summary>
    public delegate ISqlExpression SqlLeafExpressionModifyCallback(ISqlLeafExpression leafExpression);

    /// <summary>
    /// A filter expression.
    /// </summary>
    public interface ISqlExpression
    {
        /// <summary>
        /// Replaces every leaf below this expression whose identifier is in the collection by the callback's result.
        /// </summary>
        void ReplaceLeafExpressions(SqlLeafExpressionModifyCallback callback, ICollection identifiers);
    }

    /// <summary>
    /// A comparison of an identifier with a value: identifier, operator, value.
    /// </summary>
    public interface ISqlLeafExpression : ISqlExpression
    {
        /// <summary>Gets the identifier.</summary>
        SqlIdentifier IdentifierPart { get; }
        /// <summary>Gets the operator.</summary>
        SqlLeafExpressionOperator OperatorPart { get; }
        /// <summary>Gets the value: a SqlValue, or a SqlIdentifier to compare with another column.</summary>
        SqlToken ValuePart { get; }
    }

    /// <summary>
    /// A part of an expression.
    /// </summary>
    public abstract class SqlToken : ICloneable
    {
        private readonly SqlTokenType type;

        /// <summary>
        /// Initializes a token of the given kind and content.
        /// </summary>
        protected SqlToken(SqlTokenType type, object content)
        {
            this.type = type;
            this.Content = content;
        }

        /// <summary>Gets or sets the content: a name, an operator or a value.</summary>
        public object Content { get; set; }

        /// <summary>Gets the kind.</summary>
        public SqlTokenType Type
        {
            get { return this.type; }
        }

        /// <summary>Copies the token.</summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// A column or property name; identifiers with the same name are equal.
    /// </summary>
    public class SqlIdentifier : SqlToken
    {
        /// <summary>Initializes an identifier.</summary>
        public SqlIdentifier(string name)
            : this(name, false)
        {
        }

        /// <summary>Initializes an identifier, quoted when it names a database column to be bracketed in SQL text.</summary>
        public SqlIdentifier(string name, bool quoted)
            : base(SqlTokenType.Identifier, name)
        {
            this.Quoted = quoted;
        }

        /// <summary>Gets whether the identifier is bracketed in SQL text.</summary>
        public bool Quoted { get; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is SqlIdentifier other && Equals(this.Content, other.Content);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.Content == null ? 0 : this.Content.GetHashCode();
        }
    }

    /// <summary>
    /// A comparison operator such as "=" or "IN".
    /// </summary>
    public class SqlLeafExpressionOperator : SqlToken
    {
        /// <summary>Initializes an operator.</summary>
        public SqlLeafExpressionOperator(string op)
            : base(SqlTokenType.Operator, op)
        {
        }
    }

    /// <summary>
    /// A value of a comparison.
    /// </summary>
    public abstract class SqlValue : SqlToken
    {
        /// <summary>Initializes a value token.</summary>
        protected SqlValue(SqlTokenType type, object content)
            : base(type, content)
        {
        }
    }

    /// <summary>
    /// A single value.
    /// </summary>
    public class SqlSingleValue : SqlValue
    {
        /// <summary>Initializes a single value.</summary>
        public SqlSingleValue(object value)
            : base(SqlTokenType.Value, value)
        {
        }
    }

    /// <summary>
    /// A list of single values, as for "IN".
    /// </summary>
    public class SqlValueList : SqlValue, IEnumerable
    {
        /// <summary>Initializes an empty list.</summary>
        public SqlValueList()
            : base(SqlTokenType.ValueList, new ArrayList())
        {
        }

        /// <summary>Adds a value.</summary>
        public void Add(SqlSingleValue value)
        {
            ((ArrayList)this.Content).Add(value);
        }

        /// <inheritdoc/>
        public IEnumerator GetEnumerator()
        {
            return ((ArrayList)this.Content).GetEnumerator();
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            SqlValueList copy = new SqlValueList();
            foreach (SqlSingleValue value in this)
            {
                copy.Add((SqlSingleValue)value.Clone());
            }

            return copy;
        }
    }

    /// <summary>
    /// A comparison of an identifier with a value.
    /// </summary>
    public class SqlLeafExpression : ISqlLeafExpression
    {
        /// <summary>Initializes a comparison.</summary>
        public SqlLeafExpression(SqlIdentifier identifier, SqlLeafExpressionOperator op, SqlToken value)
        {
            this.IdentifierPart = identifier;
            this.OperatorPart = op;
            this.ValuePart = value;
        }

        /// <inheritdoc/>
        public SqlIdentifier IdentifierPart { get; }

        /// <inheritdoc/>
        public SqlLeafExpressionOperator OperatorPart { get; }

        /// <inheritdoc/>
        public SqlToken ValuePart { get; }

        /// <summary>A leaf has no leaves below it; its parent replaces it.</summary>
        public void ReplaceLeafExpressions(SqlLeafExpressionModifyCallback callback, ICollection identifiers)
        {
        }
    }

    /// <summary>
    /// Parts joined by AND or OR.
    /// </summary>
    public class SqlLogicalExpression : ISqlExpression
    {
        private readonly ArrayList parts;

        /// <summary>Initializes the expression with its operator and parts.</summary>
        public SqlLogicalExpression(string logicalOperator, params ISqlExpression[] parts)
        {
            this.LogicalOperator = logicalOperator;
            this.parts = new ArrayList(parts);
        }

        /// <summary>Gets the operator, AND or OR.</summary>
        public string LogicalOperator { get; }

        /// <summary>Gets the parts.</summary>
        public IList Parts
        {
            get { return this.parts; }
        }

        /// <inheritdoc/>
        public void ReplaceLeafExpressions(SqlLeafExpressionModifyCallback callback, ICollection identifiers)
        {
            ArrayList replaced = new ArrayList(identifiers);
            for (int i = 0; i < this.parts.Count; i++)
            {
                ISqlLeafExpression leaf = this.parts[i] as ISqlLeafExpression;
                if (leaf != null && replaced.Contains(leaf.IdentifierPart))
                {
                    this.parts[i] = callback(leaf);
                }
                else
                {
                    ((ISqlExpression)this.parts[i]).ReplaceLeafExpressions(callback, identifiers);
                }
            }
        }
    }

    /// <summary>
    /// A sort on one identifier, in an order that may be null for the database's default.
    /// </summary>
    public class SqlSortPrimitive
    {
        /// <summary>Initializes a sort primitive.</summary>
        public SqlSortPrimitive(SqlIdentifier identifier, string sortOrder)
        {
            this.Identifier = identifier;
            this.SortOrder = sortOrder;
        }

        /// <summary>Gets the identifier.</summary>
        public SqlIdentifier Identifier { get; private set; }

        /// <summary>Gets the order, "ASC" or "DESC", or null.</summary>
        public string SortOrder { get; }

        /// <summary>Copies the primitive with its identifier.</summary>
        public SqlSortPrimitive Clone()
        {
            SqlSortPrimitive copy = (SqlSortPrimitive)this.MemberwiseClone();
            copy.Identifier = (SqlIdentifier)this.Identifier.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A sort, given as a primitive or as its text.
    /// </summary>
    public class SqlSortExpression
    {
        private readonly string text;

        /// <summary>Initializes a sort from a primitive.</summary>
        public SqlSortExpression(SqlSortPrimitive primitive)
        {
            this.Primitive = primitive;
        }

        /// <summary>Initializes a sort from its text.</summary>
        public SqlSortExpression(string text)
        {
            this.text = text;
        }

        /// <summary>Gets the primitive, or null for a sort given as text.</summary>
        public SqlSortPrimitive Primitive { get; }

        /// <summary>Gets the sort's text.</summary>
        public override string ToString()
        {
            return this.Primitive == null ? this.text : (this.Primitive.Identifier.Content + " " + this.Primitive.SortOrder).TrimEnd();
        }
    }
}
