// Stand-in for the larger system's text services (project languages); not part of the transformer.
namespace Siemens.Welrator.Hmi.Utah.Text
{
    /// <summary>
    /// A language of the project.
    /// </summary>
    public class ProjectLanguage
    {
        private readonly int languageNumber;

        /// <summary>
        /// Initializes a language with its number.
        /// </summary>
        public ProjectLanguage(int languageNumber)
        {
            this.languageNumber = languageNumber;
        }

        /// <summary>
        /// Gets the number of the language, which names its text columns.
        /// </summary>
        public int LanguageNumber
        {
            get { return this.languageNumber; }
        }
    }

    /// <summary>
    /// Manages the languages of the project.
    /// </summary>
    public interface IProjectLanguageManager
    {
        /// <summary>
        /// Gets the language in which texts are edited.
        /// </summary>
        ProjectLanguage EditingLanguage { get; }
    }
}
