/*
 * Maps an object property name to a database column and applies that mapping to SQL filter leaf
 * expressions and sort primitives. Each instance carries a filter handler and a sort handler. The
 * Do methods call whichever handler is set, passing this instance so the handler can read its
 * names, and leave the input untranslated when the handler is null. The two-name constructor
 * installs default handlers that put DatabaseColumnName in place of the original column.
 */
using Siemens.Welrator.Hmi.Utah.Database.Helpers;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// Implementation of ITranslationInfo
    /// </summary>
    public class TranslationInfo : ITranslationInfo
    {
        #region Fields

        /// <summary>
        /// Key of the mapping, exposed through ObjectPropertyName.
        /// </summary>
        private string objectPropertyName;

        private TranslationTypes translationType;

        /// <summary>
        /// Read by the default handlers through DatabaseColumnName; it stays null for instances
        /// built with the four-argument delegate constructor.
        /// </summary>
        private string databaseColumnName;

        /// <summary>
        /// Either handler may be null, in which case the matching Do method passes its input
        /// through.
        /// </summary>
        private FilterTranslationHandler filterTranslationHandlerDelegate;

        private SortTranslationHandler sortTranslationHandlerDelegate;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TranslationInfo class with default translationHandlerDelegate. default delegate just replace objecrPropertyname to databaseColumnName.
        /// </summary>
        /// <param name="objectPropertyName">objectPropertyName</param>
        /// <param name="databaseColumnName">databaseColumnName</param>
        public TranslationInfo(string objectPropertyName, string databaseColumnName)
        {
            this.objectPropertyName = objectPropertyName;
            this.databaseColumnName = databaseColumnName;
            this.translationType = TranslationTypes.FilterSortTranslation;
            // Both delegates are bound to this instance's private methods, which receive the
            // ITranslationInfo as a parameter rather than reading fields directly.
            this.filterTranslationHandlerDelegate = new FilterTranslationHandler(this.HandleFilterColumnTranslation);
            this.sortTranslationHandlerDelegate = new SortTranslationHandler(this.HandleSortColumnTranslation);
        }

        /// <summary>
        /// Initializes a new instance of the TranslationInfo class.
        /// </summary>
        public TranslationInfo(string objectPropertyName, string databaseColumnName, TranslationTypes translationType, FilterTranslationHandler translationHandlerDelegate)
        {
            this.objectPropertyName = objectPropertyName;
            this.databaseColumnName = databaseColumnName;
            this.translationType = translationType;
            this.filterTranslationHandlerDelegate = translationHandlerDelegate;
            // Only the filter handler is caller-supplied here, while sorting keeps the default
            // column rename; passing null for the filter handler makes DoFilterTranslation return
            // its input unchanged.
            this.sortTranslationHandlerDelegate = new SortTranslationHandler(this.HandleSortColumnTranslation);
        }

        /// <summary>
        /// Initializes a new instance of the TranslationInfo class.
        /// </summary>
        public TranslationInfo(string objectPropertyName, TranslationTypes translationType, FilterTranslationHandler filterTranslationHandlerDelegate, SortTranslationHandler sortTranslationHandlerDelegate)
        {
            this.objectPropertyName = objectPropertyName;
            this.translationType = translationType;
            this.sortTranslationHandlerDelegate = sortTranslationHandlerDelegate;
            // No column name is set, so instances built this way report a null DatabaseColumnName
            // and rely entirely on the supplied handlers.
            this.filterTranslationHandlerDelegate = filterTranslationHandlerDelegate;
        }

        #endregion Constructors

        #region Functions

        /// <summary>
        /// Implementation of filter translation.
        /// </summary>
        public ISqlExpression DoFilterTranslation(ISqlLeafExpression oldExpression)
        {
            // With a null filter handler the very same oldExpression object is returned, not a
            // copy.
            if (null != this.filterTranslationHandlerDelegate)
            {
                return this.filterTranslationHandlerDelegate(this, oldExpression);
            }

            return oldExpression;
        }

        /// <summary>
        /// Implementation of sort translation.
        /// </summary>
        public SqlSortExpression DoSortTranslation(SqlSortPrimitive oldSortPrimitive)
        {
            if (null != this.sortTranslationHandlerDelegate)
            {
                return this.sortTranslationHandlerDelegate(this, oldSortPrimitive);
            }

            // Without a handler the original primitive is wrapped as it is, without cloning.
            return new SqlSortExpression(oldSortPrimitive);
        }

        private ISqlExpression HandleFilterColumnTranslation(ITranslationInfo translation, ISqlLeafExpression oldExpression)
        {
            // Only the column part is replaced; the operator is cloned so that the new expression
            // does not reuse the old operator object.
            SqlIdentifier column = new SqlIdentifier(translation.DatabaseColumnName);
            SqlLeafExpressionOperator operatorPart = (SqlLeafExpressionOperator)oldExpression.OperatorPart.Clone();
            // An identifier on the value side is cloned and kept as an SqlIdentifier; any other
            // non-null value is cloned and cast to SqlValue, and a null value part stays null.
            if (oldExpression.ValuePart is SqlIdentifier)
            {
                SqlIdentifier identifier = (SqlIdentifier)oldExpression.ValuePart.Clone();
                return new SqlLeafExpression(column, operatorPart, identifier);
            }
            else
            {
                SqlValue condition = (null == oldExpression.ValuePart) ? null : (SqlValue)oldExpression.ValuePart.Clone();
                return new SqlLeafExpression(column, operatorPart, condition);
            }
        }

        private SqlSortExpression HandleSortColumnTranslation(ITranslationInfo translation, SqlSortPrimitive oldPrimitive)
        {
            // Works on a clone and overwrites only the identifier's Content with
            // DatabaseColumnName, so the other members of the primitive carry over from the clone.
            SqlSortPrimitive newPrimitive = oldPrimitive.Clone();
            newPrimitive.Identifier.Content = translation.DatabaseColumnName;

            return new SqlSortExpression(newPrimitive);
        }

        #endregion Functions

        #region Properties

        /// <summary>
        /// Gets object propertyname.
        /// </summary>
        public string ObjectPropertyName
        {
            get
            {
                return this.objectPropertyName;
            }
        }

        /// <summary>
        /// Gets database column name.
        /// </summary>
        public string DatabaseColumnName
        {
            get
            {
                return this.databaseColumnName;
            }
        }

        /// <summary>
        /// Gets translation type.
        /// </summary>
        public TranslationTypes TranslationType
        {
            get
            {
                // FilterSortTranslation when built with the two-name constructor, otherwise the
                // value the caller supplied.
                return this.translationType;
            }
        }

        #endregion Properties
    }
}
