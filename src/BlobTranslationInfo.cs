using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// Internal class that defines the translation information that will be used by the specific TransformerXmlReaderAndWriter implementation.
    /// </summary>
    public class BlobTranslationInfo : IBlobTranslationInfo
    {
        /// <summary>
        /// Either handler may be null. A null handler means that direction gets no custom handling:
        /// the matching Contains property is then false and the matching Do method does nothing.
        /// </summary>
        private DeScrambleBlobTranslationHandler
            deScrambleBlobTranslationHandlerDelegate;
        private ScrambleBlobTranslationHandler
            scrambleBlobTranslationHandlerDelegate;
        private BlobTranslationType blobTranslationType;

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="deScrambleBlobTranslationHandlerDelegate">Delegate to an external DeScrambleBlobTranslationHandler implementation that is used for custom handling of a translation.</param>
        /// <param name="scrambleBlobTranslationHandlerDelegate">Delegate to an external ScrambleBlobTranslationHandler implementation that is used for custom handling of a translation.</param>
        public BlobTranslationInfo(BlobTranslationType blobTranslationType, DeScrambleBlobTranslationHandler deScrambleBlobTranslationHandlerDelegate, ScrambleBlobTranslationHandler scrambleBlobTranslationHandlerDelegate)
        {
            // The handlers are stored as given, with no null check, so a one-way translation needs
            // only one of them.
            this.deScrambleBlobTranslationHandlerDelegate =
                deScrambleBlobTranslationHandlerDelegate;
            this.scrambleBlobTranslationHandlerDelegate =
                scrambleBlobTranslationHandlerDelegate;
            this.blobTranslationType = blobTranslationType;
        }

        /// <summary>
        /// Calls the external DeScrambleBlobTranslationHandler via delegate to handle the translation specific translation if the external DeScrambleBlobTranslationHandler instance is set to a value != null.
        /// </summary>
        /// <param name="reader">XmlReader that contains all information to reconstruct the blob object.</param>
        /// <param name="hashtable">External hashtable that is used for merging the reconstructed blob object back into.</param>
        public void DoDeScrambleBlobTranslation(XmlTextReader reader,
            ref IDictionary hashtable)
        {
            // With no handler, nothing is read from the reader. TransformerXmlReader checks
            // ContainsDeScrambleHandler first and calls its own ReadProperty when the handler is
            // missing.
            if (this.deScrambleBlobTranslationHandlerDelegate != null)
            {
                // The handler gets this instance as sender, so one handler can serve several
                // entries and inspect TranslationType. The dictionary is passed by ref, so a
                // replacement the handler assigns reaches the caller.
                this.deScrambleBlobTranslationHandlerDelegate(
                    this, reader, ref hashtable);
            }
        }

        /// <summary>
        /// Calls the external ScrambleBlobTranslationHandler via delegate to handle the translation specific translation if the external ScrambleBlobTranslationHandler instance is set to a value != null.
        /// </summary>
        /// <param name="writer">external XmlTextWriter that is used to write out the Xml representation.</param>
        /// <param name="enumerator">IDictionaryEnumerator</param>
        public void DoScrambleBlobTranslation(XmlTextWriter writer,
           IDictionaryEnumerator enumerator)
        {
            // With no handler, nothing is written. TransformerXmlWriter checks
            // ContainsScrambleHandler first and skips its own WriteProperty only when a handler
            // exists.
            if (this.scrambleBlobTranslationHandlerDelegate != null)
            {
                // The caller has already opened the element for enumerator.Key and closes it after
                // this returns. The handler writes only attributes or content inside that element.
                this.scrambleBlobTranslationHandlerDelegate(
                    this, writer, enumerator);
            }
        }

        /// <summary>
        /// Returns the type of the blob translation info instance.
        /// Can be unspecified, alphabetic or sequential.
        /// </summary>
        public BlobTranslationType TranslationType
        {
            get
            {
                return this.blobTranslationType;
            }
        }

        /// <summary>
        /// Returns a bool value indicating whether the DeScrambleBlobTranslationHandler is set to a value != null.
        /// </summary>
        public bool ContainsDeScrambleHandler
        {
            get
            {
                return this.deScrambleBlobTranslationHandlerDelegate != null;
            }
        }
        /// <summary>
        /// Returns a bool value indicating whether the ScrambleBlobTranslationHandler is set to a value != null.
        /// </summary>
        public bool ContainsScrambleHandler
        {
            get
            {
                return this.scrambleBlobTranslationHandlerDelegate != null;
            }
        }
    }
}
