using Siemens.Welrator.Hmi.Utah.Database.Helpers;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// What a translation info rewrites.
    /// </summary>
    public enum TranslationTypes
    {
        /// <summary>
        /// An object property is filtered and sorted by a database column.
        /// </summary>
        FilterSortTranslation,
        /// <summary>
        /// Type names in a filter become the type numbers of the database.
        /// </summary>
        HmiTypeCode
    }

    /// <summary>
    /// Rewrites a filter leaf on an object property into a filter on the database.
    /// </summary>
    public delegate ISqlExpression FilterTranslationHandler(ITranslationInfo translation, ISqlLeafExpression oldExpression);

    /// <summary>
    /// Rewrites a sort on an object property into a sort on the database.
    /// </summary>
    public delegate SqlSortExpression SortTranslationHandler(ITranslationInfo translation, SqlSortPrimitive oldSortPrimitive);

    /// <summary>
    /// Maps an object property used in filters and sorts to a database column.
    /// </summary>
    public interface ITranslationInfo
    {
        /// <summary>
        /// Gets the object property name.
        /// </summary>
        string ObjectPropertyName { get; }

        /// <summary>
        /// Gets the database column name.
        /// </summary>
        string DatabaseColumnName { get; }

        /// <summary>
        /// Gets the translation type.
        /// </summary>
        TranslationTypes TranslationType { get; }

        /// <summary>
        /// Rewrites a filter leaf.
        /// </summary>
        ISqlExpression DoFilterTranslation(ISqlLeafExpression oldExpression);

        /// <summary>
        /// Rewrites a sort primitive.
        /// </summary>
        SqlSortExpression DoSortTranslation(SqlSortPrimitive oldSortPrimitive);
    }
}
