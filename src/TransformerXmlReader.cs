using System;
using System.Collections;
using System.Collections.Generic;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Database;
using Siemens.Welrator.Hmi.Utah.SystemDiagnosis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// TransformerXmlReader that uses the XmlTextReader configured with the Utf8 encoding and reads the XmlKey from the Registry as root element.
    /// If necessary a binary, soap or CustomHandler transformation can be executed.
    /// </summary>
#pragma warning disable 3021
    [CLSCompliant(false)]
    public class TransformerXmlReader : XmlTextReader
#pragma warning restore 3021
    {
        /// <summary>
        /// Keys are type names (first attribute) or element names. Entries that are not
        /// IBlobTranslationInfo are ignored. A null table sends every element to ReadProperty.
        /// </summary>
        private Hashtable translationInfo;

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        public TransformerXmlReader(Stream stream, Hashtable translationInfo)
            : base(stream)
        {
            this.translationInfo = translationInfo;
        }

        /// <summary>
        /// Reads the data table values of the specified key from Xml format to the
        /// underlying data column. 
        /// </summary>
        /// <param name="hashtable">Hashtable or NameValueCollection.</param>
        public virtual void Read(IDictionary hashtable)
        {
            bool doRead = true;
            // Must equal the root element name TransformerXmlWriter starts. Reading stops at this
            // end tag, or at end of stream if it never comes.
            string xmlKey = "SI";
            IBlobTranslationInfo blobTranslationInfo = null;

            // doRead is tested before Read, so no node after the root end tag is consumed.
            while (doRead == true && this.Read())
            {
                switch (this.NodeType)
                {
                    case XmlNodeType.Element:
                        // Elements with fewer than two attributes, such as the root, are skipped.
                        // Only property elements carry a type plus a value.
                        if (this.AttributeCount > 1)
                        {
                            //Check Hashtable translationInfo for Custom CLR handling of this object/table
                            //Only if custom handling is required and the corresponding
                            //translation within the Hashtable, which acts as container
                            //for the translation information, is set and the specific
                            //translation is prepared for custom handling, the call to the
                            //ReadProperty method is not executed.
                            //Instead the translation info is invoked via the
                            //DeScrambleBlobTranslationHandler event.
                            if (this.translationInfo != null)
                            {
                                //check first for handling of the .NET System type within the transformationInfo Hashtable and ...
                                if (((blobTranslationInfo = this.translationInfo[this.GetAttribute(0)] as IBlobTranslationInfo) != null) ||
                                //check second for the Name of a DataTable that should be handled in a specific way within the transformationInfo Hashtable
                                   ((blobTranslationInfo = this.translationInfo[this.Name] as IBlobTranslationInfo) != null))
                                {
                                    // The type-name entry wins over the element-name entry. An
                                    // entry without a descramble handler falls through to
                                    // ReadProperty. The break below leaves only the switch, so the
                                    // loop goes on with the next node.
                                    if (blobTranslationInfo.ContainsDeScrambleHandler == true)
                                    {
                                        //found Custom CLR handling. Invoke the corresponding event on the BlobTranslationInfo class
                                        blobTranslationInfo.DoDeScrambleBlobTranslation(
                                            this, ref hashtable);
                                        //the break to the bottom of the while loop allows the correct/normal transformation run.
                                        //so continue looping through the datastore.dat file
                                        break;
                                    }
                                }
                            }
                            //did not find custom clr handling, so default to binary transformation
                            ReadProperty(this, hashtable);
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Property elements written without content are self-closing and produce
                        // no EndElement node, so normally only the root end tag matches here.
                        if (this.Name == xmlKey)
                        {
                            doRead = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Internal method that reads the properties.
        /// This method actually does the real abstract class specific work
        /// </summary>
        protected void ReadProperty(XmlTextReader reader, IDictionary hashtable)
        {
            // At a minimum there should be two attributes... Type & Value or Type & Value64
            if (reader.AttributeCount > 1)
            {
                // Attribute 0 is taken as the type name. The writer emits "Type" first on every
                // element, so that attribute order must be kept.
                string type = reader.GetAttribute(0);
                // Interning lets repeated keys across many records share one string instance.
                string name = string.Intern(reader.Name);
                // Labels are short Type.Name values without namespace, matching what the writer
                // got from GetType().Name. Any type with the same short name lands in the same
                // case.
                switch (type)
                {
                    // handling of 4Siemens customized functionality of some .NET FW 1.1 system-Types
                    case "Color":
                        // Color travels as a signed ARGB int; opaque white is -1. A named color
                        // comes back as a plain ARGB color without its name.
                        System.Drawing.Color colorValue = System.Drawing.Color.FromArgb(int.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture));
                        hashtable[name] = colorValue;

                        break;
                    case "Point":
                        System.Drawing.Point pointValue = new System.Drawing.Point(int.Parse(reader.GetAttribute("X"), System.Globalization.CultureInfo.InvariantCulture), int.Parse(reader.GetAttribute("Y"), System.Globalization.CultureInfo.InvariantCulture));
                        hashtable[name] = pointValue;

                        break;
                    case "Size":
                        System.Drawing.Size sizeValue = new System.Drawing.Size(int.Parse(reader.GetAttribute("Width"), System.Globalization.CultureInfo.InvariantCulture), int.Parse(reader.GetAttribute("Height"), System.Globalization.CultureInfo.InvariantCulture));
                        hashtable[name] = sizeValue;

                        break;
                    // handling of 4Siemens customized functionality of types independent from .NET FW 1.1
                    case "String":
                        string stringValue = reader.GetAttribute("Value");
                        // A String element without a "Value" attribute stores null under the key
                        // instead of throwing.
                        hashtable[name] = stringValue != null ? String.Intern(stringValue) : null;

                        break;
                    case "Int32":
                        // Parse throws on a missing or malformed attribute. Nothing in Read
                        // catches it, so one bad element ends the whole read. The same holds for
                        // the other value types here.
                        hashtable[name] = int.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    // handling of functionality of some .NET FW 1.1 system-Types
                    case "Guid":
                        // Accepts the hyphenated "D" form the writer produces.
                        hashtable[name] = new Guid(reader.GetAttribute("Value"));

                        break;
                    case "Boolean":
                        hashtable[name] = bool.Parse(reader.GetAttribute("Value"));

                        break;
                    case "Font":
                        // Enum.Parse also accepts the comma-separated flag names
                        // FontStyle.ToString writes, e.g. "Bold, Italic".
                        System.Drawing.FontStyle style = (System.Drawing.FontStyle)Enum.Parse(typeof(System.Drawing.FontStyle), reader.GetAttribute("Style"));
                        System.Drawing.GraphicsUnit unit = (System.Drawing.GraphicsUnit)Enum.Parse(typeof(System.Drawing.GraphicsUnit), reader.GetAttribute("Unit"));
                        System.Drawing.Font fontValue = new System.Drawing.Font(reader.GetAttribute("Name"), float.Parse(reader.GetAttribute("Size"), System.Globalization.CultureInfo.InvariantCulture), style, unit);
                        hashtable[name] = fontValue;

                        break;
                    case "Byte":
                        hashtable[name] = Byte.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "SByte":
                        hashtable[name] = SByte.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "Char":
                        // Char.Parse requires exactly one character.
                        hashtable[name] = Char.Parse(reader.GetAttribute("Value"));

                        break;
                    case "Decimal":
                        hashtable[name] = Decimal.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "Double":
                        hashtable[name] = Double.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "Single":
                        hashtable[name] = Single.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "UInt32":
                        hashtable[name] = UInt32.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "Int64":
                        hashtable[name] = Int64.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "UInt64":
                        hashtable[name] = UInt64.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "Int16":
                        hashtable[name] = Int16.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    case "UInt16":
                        hashtable[name] = UInt16.Parse(reader.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture);

                        break;
                    
                    case "Bitmap":

                        // handling of 4Siemens customized functionality of types independent from .NET FW 1.1
                        //
                        // deserialize Bitmaps (System.Drawing.Bitmap used in NC GraphicVisus plug-in)
                        // must be deserialized in an alternative way to soap or binary format.
                        // Cause at least the eSuite Framework aborts if one uses the soap or binary 
                        // deserialization of the Bitmap.
                        // so the workaround is to read the hex representation of each
                        // serialized byte from the xml-string and to reconstruct the simple 
                        // byte array in the inverse way to the ScrambleBlobTranslation 
                        // transformation.

                        MemoryStream inStream = new MemoryStream();
                        BinaryWriter bw = new BinaryWriter(inStream);
                        StringBuilder hexByteBuilder = new StringBuilder(reader.GetAttribute("Value"));
                        // Two hex digits make one byte: "ff00" gives 255 then 0. The writer emits
                        // lowercase, and HexNumber accepts either case.
                        for (int i = 0; i < hexByteBuilder.Length; i += 2)
                        {
                            Char firstDigit = hexByteBuilder[i];
                            Char secondDigit = hexByteBuilder[i + 1];
                            String twoDigitHexString = firstDigit.ToString(CultureInfo.InvariantCulture);
                            twoDigitHexString += secondDigit.ToString(CultureInfo.InvariantCulture);
                            Byte decodedByte = Byte.Parse(twoDigitHexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            bw.Write(decodedByte);
                        }

                        bw.Flush();
                        // Rewind, or Bitmap would start reading at the end of the decoded data.
                        bw.BaseStream.Position = 0;
                        // The stream stays open: a bitmap reads its stream again when it is
                        // drawn or saved.
                        Bitmap bmp = new Bitmap(bw.BaseStream);

                        hashtable[name] = bmp;
                        break;
                    
                    // all other objects are deserialized from base64 encoded data in binary or soap format
                    default:
                        MemoryStream dataStream = null;
                        BinaryFormatter binaryFormatter = null;

                        object obj = null;

                        try
                        {
                            // First try to find value chunked in "Value64", if not read from "Value" as a streamed binary blob and convert that into dataStream for Deserialize to binaryFormatter 
                            string value64 = reader.GetAttribute("Value64");
                            // An empty Value64 counts as absent and falls back to the "Value"
                            // form.
                            if (value64 != null && value64.Length > 0)
                            {
                                dataStream = new MemoryStream(Convert.FromBase64String(value64));
                            }
                            else
                            {
                                string value = reader.GetAttribute("Value");
                                // In the "Value" form, each char becomes one byte.
                                // Convert.ToByte(char) throws OverflowException for chars above
                                // 255.
                                byte[] buf = new byte[value.Length];
                                for (int i = 0; i < value.Length; ++i)
                                {
                                    buf[i] = Convert.ToByte(value[i]);
                                }
                                dataStream = new MemoryStream(buf);
                            }

                            binaryFormatter = new BinaryFormatter();
                            if ((dataStream != null) && (binaryFormatter != null))
                            {
                                dataStream.Position = 0;
                                // Simple ignores assembly version when resolving types, so blobs
                                // written by other builds of the same assembly still load.
                                binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                                try
                                {
                                    obj = binaryFormatter.Deserialize(dataStream);
                                }
                                catch (System.OutOfMemoryException)
                                {
                                    throw;
                                }
                                catch (System.StackOverflowException)
                                {
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    // Out-of-memory and stack overflow propagate. Any other
                                    // failure is logged to the debug channel, and obj stays null.
                                    ErrorService.AddMessage(this, OutputChannels.Debug, e);
                                }

                                // Assigned even when deserialization failed, so the key is then
                                // present with a null value.
                                hashtable[name] = obj;
                            }
                        }
                        finally
                        {
                            // The deserialized object does not keep this stream, so closing it
                            // here is independent of the stored value.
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
