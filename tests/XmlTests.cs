/*
 * Tests the XML property-bag writer and reader by writing a Hashtable to a stream and reading it
 * into a new one. They cover built-in value types, Font and Bitmap, custom per-key and per-type
 * handlers, unreadable entries and null values. RoundTrip does the shared write-then-read step and
 * also returns the XML text for checks on the markup.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Siemens.Welrator.Hmi.Utah.Database.Transformer;
using Xunit;

namespace Database.Transformer.Tests
{
    public class XmlTests
    {
        [Fact]
        public void PropertyBag_WrittenAndRead_KeepsEveryType()
        {
            // Four distinct pixel colours, so a swapped or mirrored bitmap would fail the
            // per-pixel check.
            Bitmap bitmap = new Bitmap(2, 2);
            bitmap.SetPixel(0, 0, Color.Red);
            bitmap.SetPixel(0, 1, Color.White);
            bitmap.SetPixel(1, 0, Color.Black);
            bitmap.SetPixel(1, 1, Color.Blue);
            Font font = new Font(FontFamily.GenericSansSerif, 9.5f, FontStyle.Bold);
            Hashtable bag = new Hashtable
            {
                { "Color", Color.FromArgb(10, 20, 30, 40) }, { "Point", new Point(3, 4) }, { "Size", new Size(5, 6) },
                { "String", "Hello" }, { "Int32", -7 }, { "Guid", Guid.NewGuid() }, { "Boolean", true },
                { "Byte", (byte)200 }, { "SByte", (sbyte)-5 }, { "Char", 'Z' }, { "Decimal", 12.34m },
                { "Double", 1.5e300 }, { "Single", 2.25f }, { "UInt32", 4000000000u }, { "Int64", -9000000000000000L },
                { "UInt64", 18000000000000000000UL }, { "Int16", (short)-300 }, { "UInt16", (ushort)60000 },
                { "List", new ArrayList { 1, "two" } }, { "Font", font }, { "Bitmap", bitmap },
            };

            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as decimal separator. Running under it shows that
            // numbers are written and parsed independently of the current culture, as the
            // Size="9.5" check confirms.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Hashtable read;
            string xml;
            try
            {
                read = RoundTrip(bag, null, out xml);
            }
            finally
            {
                // Restored in finally so a failing round trip can't leave other tests running
                // under the German culture.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(bag.Count, read.Count);
            foreach (DictionaryEntry entry in bag)
            {
                // Font and Bitmap are checked separately below, by name, size and style and pixel
                // by pixel.
                if (!(entry.Value is Font) && !(entry.Value is Bitmap))
                {
                    Assert.Equal(entry.Value, read[entry.Key]);
                }
            }

            Assert.Contains("Size=\"9.5\"", xml);
            Font readFont = (Font)read["Font"];
            Assert.Equal((font.Name, font.Size, font.Style), (readFont.Name, readFont.Size, readFont.Style));
            Bitmap readBitmap = (Bitmap)read["Bitmap"];
            Assert.Equal(bitmap.Size, readBitmap.Size);
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    Assert.Equal(bitmap.GetPixel(x, y).ToArgb(), readBitmap.GetPixel(x, y).ToArgb());
                }
            }
        }

        [Fact]
        public void CustomHandlers_ByKeyAndByTypeName_WriteAndReadTheirEntries()
        {
            Hashtable translations = new Hashtable
            {
                { "Secret", new BlobTranslationInfo(BlobTranslationType.Unspecified, ReadReversed, WriteReversed) },
                { "Version", new BlobTranslationInfo(BlobTranslationType.Sequential, ReadVersion, WriteVersion) },
            };
            Hashtable bag = new Hashtable { { "Secret", "abc" }, { "Release", new Version(1, 2, 3) }, { "Plain", "xyz" } };

            Hashtable read = RoundTrip(bag, translations, out string xml);

            TestHost.AssertSameBag(bag, read);
            Assert.Contains("<Secret Type=\"Reversed\" Value=\"cba\" />", xml);
            Assert.Contains("<Release Type=\"Version\" Text=\"1.2.3\" />", xml);
        }

        [Fact]
        public void CorruptValue64_IsReadAsNullAndReported()
        {
            StringWriter report = new StringWriter();
            // Captures trace output so the test can check that the unreadable entry was reported.
            TextWriterTraceListener listener = new TextWriterTraceListener(report);
            Trace.Listeners.Add(listener);
            Hashtable read = new Hashtable();
            try
            {
                // The first element has an unknown type with a binary value that can't be
                // restored. The second is an ordinary Int32 that must still be read after the
                // failure.
                byte[] xml = Encoding.UTF8.GetBytes("<SI><Broken Type=\"Widget\" Value64=\"AAECAwQFBgc=\" /><Fine Type=\"Int32\" Value=\"1\" /></SI>");
                new TransformerXmlReader(new MemoryStream(xml), null).Read(read);
            }
            finally
            {
                // Removed in finally so the listener doesn't keep collecting output from later
                // tests.
                Trace.Listeners.Remove(listener);
            }

            Assert.True(read.ContainsKey("Broken"));
            // The bad entry keeps its key with a null value, and the report names the reader type.
            Assert.Null(read["Broken"]);
            Assert.Equal(1, read["Fine"]);
            Assert.Contains(typeof(TransformerXmlReader).FullName, report.ToString());
        }

        [Fact]
        public void Write_SkipsNullValues()
        {
            Hashtable read = RoundTrip(new Hashtable { { "Missing", null }, { "Count", 2 } }, null, out string xml);

            // Null values are left out entirely, so the key does not appear in the XML and is
            // missing after reading.
            Assert.DoesNotContain("Missing", xml);
            TestHost.AssertSameBag(new Hashtable { { "Count", 2 } }, read);
        }

        private static Hashtable RoundTrip(Hashtable bag, Hashtable translations, out string xml)
        {
            MemoryStream written = new MemoryStream();
            // UTF8Encoding(false) writes no byte-order mark, so the decoded text starts with the
            // XML itself and the Contains checks see plain markup.
            new TransformerXmlWriter(written, new UTF8Encoding(false), translations).Write(bag);
            xml = Encoding.UTF8.GetString(written.ToArray());
            Hashtable read = new Hashtable();
            // Reads from a new stream over a copy of the bytes, so the reader starts at position
            // zero.
            new TransformerXmlReader(new MemoryStream(written.ToArray()), translations).Read(read);
            return read;
        }

        private static void WriteReversed(IBlobTranslationInfo info, XmlTextWriter writer, IDictionaryEnumerator entry)
        {
            writer.WriteAttributeString("Type", "Reversed");
            // Writes the string reversed, so the XML shows "cba" for "abc" and only ReadReversed
            // restores it.
            writer.WriteAttributeString("Value", new string(((string)entry.Value).Reverse().ToArray()));
        }

        private static void ReadReversed(IBlobTranslationInfo info, XmlTextReader reader, ref IDictionary hashtable)
        {
            // The element name is the entry key, so the reader's Name is used as the Hashtable
            // key.
            hashtable[reader.Name] = new string(reader.GetAttribute("Value").Reverse().ToArray());
        }

        private static void WriteVersion(IBlobTranslationInfo info, XmlTextWriter writer, IDictionaryEnumerator entry)
        {
            writer.WriteAttributeString("Type", "Version");
            // Stores the Version as its dotted text, for example "1.2.3", which ReadVersion parses
            // back with the Version constructor.
            writer.WriteAttributeString("Text", entry.Value.ToString());
        }

        private static void ReadVersion(IBlobTranslationInfo info, XmlTextReader reader, ref IDictionary hashtable)
        {
            hashtable[reader.Name] = new Version(reader.GetAttribute("Text"));
        }
    }
}
