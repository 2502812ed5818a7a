using System.Collections;
using System.Xml;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// Kind of a blob translation: unspecified, alphabetic or sequential.
    /// </summary>
    public enum BlobTranslationType
    {
        /// <summary>
        /// No particular kind.
        /// </summary>
        Unspecified,
        /// <summary>
        /// Entries are handled in alphabetic order.
        /// </summary>
        Alphabetic,
        /// <summary>
        /// Entries are handled in the order in which they come.
        /// </summary>
        Sequential
    }

    /// <summary>
    /// Custom reading of one entry of a property bag from its Xml representation.
    /// </summary>
    /// <param name="translationInfo">The translation info that calls the handler.</param>
    /// <param name="reader">The reader positioned on the entry's element.</param>
    /// <param name="hashtable">The property bag that receives the entry.</param>
    public delegate void DeScrambleBlobTranslationHandler(IBlobTranslationInfo translationInfo, XmlTextReader reader, ref IDictionary hashtable);

    /// <summary>
    /// Custom writing of one entry of a property bag into its Xml representation.
    /// </summary>
    /// <param name="translationInfo">The translation info that calls the handler.</param>
    /// <param name="writer">The writer, inside the entry's element.</param>
    /// <param name="enumerator">The enumerator positioned on the entry.</param>
    public delegate void ScrambleBlobTranslationHandler(IBlobTranslationInfo translationInfo, XmlTextWriter writer, IDictionaryEnumerator enumerator);

    /// <summary>
    /// Translation information used by TransformerXmlReader and TransformerXmlWriter to hand chosen
    /// entries to custom handlers.
    /// </summary>
    public interface IBlobTranslationInfo
    {
        /// <summary>
        /// Reads an entry through the custom descramble handler, if there is one.
        /// </summary>
        void DoDeScrambleBlobTranslation(XmlTextReader reader, ref IDictionary hashtable);

        /// <summary>
        /// Writes an entry through the custom scramble handler, if there is one.
        /// </summary>
        void DoScrambleBlobTranslation(XmlTextWriter writer, IDictionaryEnumerator enumerator);

        /// <summary>
        /// Gets the kind of the translation.
        /// </summary>
        BlobTranslationType TranslationType { get; }

        /// <summary>
        /// Gets whether a descramble handler is set.
        /// </summary>
        bool ContainsDeScrambleHandler { get; }

        /// <summary>
        /// Gets whether a scramble handler is set.
        /// </summary>
        bool ContainsScrambleHandler { get; }
    }
}
