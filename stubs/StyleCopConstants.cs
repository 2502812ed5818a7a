// Stand-in for the larger system's code-analysis names; not part of the transformer.
namespace Constants.StyleCop
{
    /// <summary>
    /// Category and rule names for suppressed code-analysis messages.
    /// </summary>
    public static class Constants
    {
        /// <summary>The style category.</summary>
        public const string CATEGORY_STYLE_CS = "StyleCop.CSharp.NamingRules";

        /// <summary>The rule on camel-cased names.</summary>
        public const string RULE_VARIABLENAMESCAMELCASED = "SA1306:FieldNamesMustBeginWithLowerCaseLetter";
    }
}
