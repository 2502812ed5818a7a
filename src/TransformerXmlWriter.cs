using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// TransformerXmlWriter that uses the XmlTextWriter configured with the Utf8 encoding.
    /// If necessary a binary, soap or CustomHandler transformation can be executed.
    /// The XmlKey from the Registry is used as root element.
    /// </summary>
#pragma warning disable 3021
    [CLSCompliant(false)]
    public class TransformerXmlWriter : XmlTextWriter
#pragma warning restore 3021
    {
        /// <summary>
        /// Looked up by the value's GetType().Name first, then by the key. A null table sends every
        /// value to WriteProperty.
        /// </summary>
        private Hashtable translationInfo;

        /// <summary>
        /// Constructor for this class.
        /// <param name="stream">The stream to which you want to write.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <param name="translationInfo">Hashtable reference to the BlobInfoHashtable in the datastore</param>
        /// </summary>
        public TransformerXmlWriter(Stream stream, Encoding encoding, Hashtable translationInfo)
            : base(stream, encoding)
        {
            this.translationInfo = translationInfo;
        }

        /// <summary>
        /// Writes the data table values of the specified key into Xml format to the
        /// underlying stream. 
        /// </summary>
        /// <param name="hashtable">Hashtable or NameValueCollection.</param>
        public virtual void Write(System.Collections.IDictionary hashtable)
        {
            // Must equal the xmlKey TransformerXmlReader stops at, or the reader runs to end of
            // stream.
            string xmlKey = "SI";
            string key = null;
            string typeKey = null;
            object obj = null;
            IBlobTranslationInfo blobTranslationInfo = null;

            this.WriteStartElement(xmlKey);

            IDictionaryEnumerator enumerator = hashtable.GetEnumerator();
            while (enumerator.MoveNext() == true)
            {
                key = enumerator.Key.ToString();
                obj = enumerator.Value;

                // Null values are skipped entirely. After a round trip such a key is absent rather
                // than present with null.
                if (obj != null)
                {
                    bool handled = false;
                    // Opened before the handler runs, so custom output lands inside this element.
                    // The element is closed after either path.
                    this.WriteStartElement(key, null);
                    //Check Hashtable translationInfo for possible Custom CLR handling
                    if (this.translationInfo != null)
                    {
                        //check first for handling of the .NET System type within the transformationInfo Hashtable and ...
                        typeKey = obj.GetType().Name;
                        if (((blobTranslationInfo = this.translationInfo[typeKey] as IBlobTranslationInfo) != null) ||
                        //check second for the Name of a DataTable that should be handled in a specific way within the transformationInfo Hashtable
                        ((blobTranslationInfo = this.translationInfo[key] as IBlobTranslationInfo) != null))
                        {
                            if (blobTranslationInfo.ContainsScrambleHandler == true)
                            {
                                //found Custom CLR handling. Invoke the corresponding event on the BlobTranslationInfo class
                                blobTranslationInfo.DoScrambleBlobTranslation(
                                   this, enumerator);
                                // Prevents WriteProperty from also running, which would add a
                                // second Type attribute to the same element.
                                handled = true;
                            }
                        }
                    }
                    if (!handled)
                    {
                        //did not find custom clr handling, so default to binary transformation
                        WriteProperty(this, enumerator);
                    }
                    //go to the correct end element
                    this.WriteEndElement();
                }
            }

            // Closes the root "SI" element.
            this.WriteEndElement();
            enumerator.Reset();
            // Pushes buffered output into the stream. The stream itself is left open.
            this.Flush();
        }

        /// <summary>
        /// Internal method that writes out the properties.
        /// This method actually does the real abstract class specific work
        /// </summary>
        /// <param name="writer">external XmlTextWriter that is used to write out the Xml representation.</param>
        /// <param name="enumerator">IDictionaryEnumerator</param>
        protected void WriteProperty(XmlTextWriter writer, IDictionaryEnumerator enumerator)
        {
            object obj = null;
            string type = null;

            //some data values are passed as system.object to the internal Hashtable
            //these objects should not be passed to the transformer anyway.
            //but just to make sure.
            if ((obj = enumerator.Value) != null)
            {
                type = obj.GetType().Name;

                // Must be the first attribute, since the reader takes attribute 0 as the type
                // name.
                this.WriteAttributeString("Type", type);
                switch (type)
                {
                    // handling of 4Siemens customized functionality of some .NET FW 1.1 system-Types
                    case "Color":
                        System.Drawing.Color color = (System.Drawing.Color)obj;
                        // Stored as a signed ARGB int, e.g. opaque white is "-1". Color.FromArgb
                        // in the reader restores the same value.
                        writer.WriteAttributeString("Value", color.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Point":
                        System.Drawing.Point point = (System.Drawing.Point)obj;
                        writer.WriteAttributeString("X", point.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Y", point.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Size":
                        System.Drawing.Size size = (System.Drawing.Size)obj;
                        writer.WriteAttributeString("Width", size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Height", size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    // handling of 4Siemens customized functionality of types independent from .NET FW 1.1
                    case "String":
                        writer.WriteAttributeString("Value", (string)obj);
                        break;
                    case "Int32":
                        writer.WriteAttributeString("Value", ((int)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    // handling of functionality of some .NET FW 1.1 system-Types
                    case "Guid":
                        // "D" is the 36-character hyphenated form, which new Guid(string) parses.
                        writer.WriteAttributeString("Value", ((Guid)obj).ToString("D", System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Boolean":
                        // Writes "True" or "False", which bool.Parse reads back.
                        writer.WriteAttributeString("Value", ((Boolean)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Font":
                        System.Drawing.Font font = (System.Drawing.Font)obj;
                        writer.WriteAttributeString("Name", font.Name);
                        writer.WriteAttributeString("Size", font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // Unit and Style go out as enum names, flags comma-separated, for
                        // Enum.Parse in the reader.
                        writer.WriteAttributeString("Unit", font.Unit.ToString());
                        writer.WriteAttributeString("Style", font.Style.ToString());
                        break;
                    case "Byte":
                        writer.WriteAttributeString("Value", ((Byte)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "SByte":
                        writer.WriteAttributeString("Value", ((SByte)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Char":
                        writer.WriteAttributeString("Value", ((Char)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Decimal":
                        writer.WriteAttributeString("Value", ((Decimal)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Double":
                        writer.WriteAttributeString("Value", ((Double)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Single":
                        writer.WriteAttributeString("Value", ((Single)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "UInt32":
                        writer.WriteAttributeString("Value", ((UInt32)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Int64":
                        writer.WriteAttributeString("Value", ((Int64)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "UInt64":
                        writer.WriteAttributeString("Value", ((UInt64)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Int16":
                        writer.WriteAttributeString("Value", ((Int16)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "UInt16":
                        writer.WriteAttributeString("Value", ((UInt16)obj).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Bitmap":

                        // handling of 4Siemens customized functionality of types independent from .NET FW 1.1
                        //
                        // serialize Bitmaps (System.Drawing.Bitmap used in NC GraphicVisus plug-in)
                        // must be serailized in an alternative way to soap or binary format.
                        // Cause at least the eSuite Framework aborts if one uses the soap or binary 
                        // serialization of the Bitmap.
                        // so the workaround is to write the hex representation of each
                        // serialized byte into the xml-string and to reconstruct the simple 
                        // byte array from it.

                        MemoryStream ms = new MemoryStream();
                        BinaryReader br = new BinaryReader(ms);
                        ((System.Drawing.Bitmap)obj).Save(br.BaseStream, System.Drawing.Imaging.ImageFormat.Bmp);
                        br.BaseStream.Position = 0;
                        StringBuilder hexByteBuilder = new StringBuilder();
                        // Each byte becomes two lowercase hex chars, so a 1000-byte BMP gives a
                        // 2000-character attribute.
                        for (int b = 0; b < br.BaseStream.Length; b++)
                        {
                            hexByteBuilder.Append(br.ReadByte().ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                        }
                        // Closing the BinaryReader also closes ms.
                        br.Close();
                        writer.WriteAttributeString("Value", hexByteBuilder.ToString());
                        break;

                    default:
                        MemoryStream dataStream = null;
                        BinaryFormatter binaryFormatter = null;
                        try
                        {
                            dataStream = new MemoryStream();
                            //all other objects are serialized in binary or soap format
                            //ComputerIdentifierClass is a system object. bot binaryformatter.Serialize or soapformatter.Serialize tries to access the "Manufacturer" property of the class and it causes a fatal error.
                            //the generic binary formatter also cannot serialize the system objects. nevertheless we have no good solution at the moment
                            binaryFormatter = new BinaryFormatter();
                            if ((dataStream != null) && (binaryFormatter != null))
                            {
                                // Must match the reader's Simple setting so types resolve without
                                // an exact assembly version.
                                binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                                // Serialize throws for types that cannot be serialized. Only the
                                // finally runs, so the exception leaves Write with elements still
                                // open.
                                binaryFormatter.Serialize(dataStream, obj);
                                dataStream.Position = 0;

                                // The reader checks Value64 before "Value". Base64 turns every 3
                                // bytes into 4 chars.
                                writer.WriteAttributeString("Value64", System.Convert.ToBase64String(dataStream.ToArray()));
                            }
                        }
                        finally
                        {
                            if (dataStream != null)
                            {
                                dataStream.Close();
                            }
                        }
                        break;
                }
            }
        }
    }
}
