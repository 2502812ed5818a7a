using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;

using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.Database.Helpers;
using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Siemens.Welrator.Hmi.Utah.Text;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// Transformer for objects with a default text and an optional info text.
    /// </summary>
    public class HmiBasicMessageTransformer :
        HmiBasicTransformer
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the HmiBasicMessageTransformer class.
        /// </summary>
        public HmiBasicMessageTransformer()
        {
            this.AddTranslationInfo("DefaultText", new TranslationInfo("DefaultText", TranslationTypes.FilterSortTranslation, null, new SortTranslationHandler(this.HandleSortLanguageTranslation)));
            this.AddTranslationInfo("InfoText", new TranslationInfo("InfoText", TranslationTypes.FilterSortTranslation, null, new SortTranslationHandler(this.HandleSortLanguageTranslation)));
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Fills an object from a meta object
        /// </summary>
        /// <param name="o">An object</param>
        /// <param name="metaObject">An meta object</param>
        public override void FillObjectFromMetaObject(object o, object metaObject)
        {
            base.FillObjectFromMetaObject(o, metaObject);
            IHmiBasic basic = (IHmiBasic)metaObject;
            IHmiPersistObject obj = (IHmiPersistObject)o;

            // The default text is always mapped; the info text only when the table has an
            // "InfoTextId" column.
            obj["DefaultText"] =
              TypeInfo.GetHmiObjectHandle(TypeResolver.TextObject, basic["DefaultTextId"]);

            if (((IPropertyTable)basic).Contains("InfoTextId"))
            {
              obj["InfoText"] =
                TypeInfo.GetHmiObjectHandle(TypeResolver.TextObject, basic["InfoTextId"]);
            }
        } //FillObjectFromMetaObject

        /// <summary>
        /// Fills a meta object from an object
        /// </summary>
        /// <param name="metaObject">A meta object</param>
        /// <param name="o">An object</param>
        public override void FillMetaObjectFromObject(object metaObject, object o)
        {
            base.FillMetaObjectFromObject(metaObject, o);
            HmiBasic basic = (HmiBasic)metaObject;
            IHmiPersistObject persistObject = (IHmiPersistObject)o;

            basic["DefaultTextId"] = GetIdFromHmiObjectHandle(persistObject["DefaultText"]);
            // A null info text clears the stored InfoTextId where the table has that column.
            if (persistObject["InfoText"] != null || ((IPropertyTable)basic).Contains("InfoTextId"))
            {
              basic["InfoTextId"] = GetIdFromHmiObjectHandle(persistObject["InfoText"]);
            }

        } //FillMetaObjectFromObject
        #endregion

        /// <summary>
        ///    This method builds the sort expression for sorting by the text in the editing language.
        /// </summary>
        /// <param name="translation">translation info</param>
        /// <param name="oldPrimitive">old primitive</param>
        /// <returns>the newly constructed primitive</returns>
        protected SqlSortExpression HandleSortLanguageTranslation
        (
          ITranslationInfo translation,
          SqlSortPrimitive oldPrimitive
        )
        {
          IProjectLanguageManager projectLanguageManager = null;
          StringBuilder sortClause = new StringBuilder(50);

          projectLanguageManager = (HmiContext.GetService(typeof(IManagerHost)) as IManagerHost)[TypeResolver.TextLanguage] as
              IProjectLanguageManager;

          // The sort column is "<identifier>Id.Language<n> <order>", for example
          // "DefaultTextId.Language3 ASC" when the editing language number is 3.
          sortClause.Append
              (
                  oldPrimitive.Identifier.Content + "Id"
              );
          sortClause.Append(".Language");
          sortClause.Append(projectLanguageManager.EditingLanguage.LanguageNumber);
          // A null sort order leaves a trailing space and no direction, so the database default
          // order applies.
          sortClause.Append(" " + oldPrimitive.SortOrder);

          return new SqlSortExpression(sortClause.ToString());
        }
    }
}
