// Stand-in for the PDFTron SDK: reads the pages, boxes and annotations of a PDF file and writes a
// minimal PDF of pages, boxes and ink annotations. Not the real SDK's engine: no content stream is
// read or drawn, and encrypted files are not decrypted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using pdftron.Common;
using pdftron.PDF.Annots;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace pdftron.PDF
{
    internal static class PdfFile
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private static readonly Regex ObjectHeader = new Regex(@"(\d+)\s+\d+\s+obj\b");
        private static readonly Regex Token = new Regex(@"\G(?:(\d+)\s+\d+\s+R\b|([+\-]?(?:\d+\.?\d*|\.\d+))|(true|false|null))");

        private sealed class Reference
        {
            public int Number;
        }

        private sealed class Stream
        {
            public Dict Dict;
            public byte[] Data;
        }

        internal static void Read(PDFDoc doc, byte[] buffer, int size)
        {
            string text = Latin1.GetString(buffer, 0, size);
            if (!text.StartsWith("%PDF"))
                throw new PDFNetException("Not a PDF file");
            // Once "/Encrypt" appears anywhere in the text, nothing more is read and the document
            // keeps no pages; the PDFTron SDK reads such files and decrypts them.
            doc.Encrypted = text.Contains("/Encrypt");
            if (doc.Encrypted)
                return;
            Dictionary<int, object> objects = ReadObjects(text);
            Match root = Regex.Matches(text, @"/Root\s+(\d+)\s+\d+\s+R").Cast<Match>().LastOrDefault();
            Dict catalog = root == null ? null : Resolve(objects, new Reference { Number = int.Parse(root.Groups[1].Value) }) as Dict;
            if (catalog == null || !catalog.ContainsKey("Pages"))
                throw new PDFNetException("No page tree");
            AddPages(doc, objects, (Dict)Resolve(objects, catalog["Pages"]), null, null);
        }

        /// <summary>
        /// All numbered objects of the file, those packed in object streams included; a later
        /// definition of a number takes the place of an earlier one.
        /// </summary>
        private static Dictionary<int, object> ReadObjects(string text)
        {
            Dictionary<int, object> objects = new Dictionary<int, object>();
            int at = 0;
            // Objects are found by scanning the text for "N G obj" headers, and the generation
            // number is ignored; the cross-reference table, which the PDFTron SDK reads, is not
            // used here.
            for (Match header = ObjectHeader.Match(text, at); header.Success; header = ObjectHeader.Match(text, at))
            {
                int pos = header.Index + header.Length;
                at = pos;
                try
                {
                    object value = ReadValue(text, ref pos);
                    Dict dict = value as Dict;
                    SkipSpace(text, ref pos);
                    if (dict != null && string.CompareOrdinal(text, pos, "stream", 0, 6) == 0)
                    {
                        pos += text[pos + 6] == '\r' ? 8 : 7;
                        object length;
                        int end = dict.TryGetValue("Length", out length) && length is double ? pos + (int)(double)length : text.IndexOf("endstream", pos);
                        value = new Stream { Dict = dict, Data = Latin1.GetBytes(text.Substring(pos, end - pos)) };
                        pos = end;
                    }
                    objects[int.Parse(header.Groups[1].Value)] = value;
                    at = pos;
                }
                catch (Exception)
                {
                    // A damaged object is passed over.
                }
            }
            foreach (Stream packed in objects.Values.OfType<Stream>().Where(s => Equals(Get(s.Dict, "Type"), "ObjStm")).ToList())
            {
                string data = Latin1.GetString(Decode(packed));
                int pos = 0;
                List<int> pairs = Enumerable.Range(0, 2 * (int)(double)packed.Dict["N"]).Select(i => (int)(double)ReadValue(data, ref pos)).ToList();
                for (int i = 0; i < pairs.Count; i += 2)
                {
                    pos = (int)(double)packed.Dict["First"] + pairs[i + 1];
                    if (!objects.ContainsKey(pairs[i]))
                        objects[pairs[i]] = ReadValue(data, ref pos);
                }
            }
            return objects;
        }

        private static object Resolve(Dictionary<int, object> objects, object value)
        {
            Reference reference = value as Reference;
            object target = null;
            return reference == null ? value : objects.TryGetValue(reference.Number, out target) ? target : null;
        }

        private static object Get(Dict dict, string key)
        {
            object value;
            return dict != null && dict.TryGetValue(key, out value) ? value : null;
        }

        private static byte[] Decode(Stream stream)
        {
            // Any filter at all is inflated as FlateDecode here, and decode parameters such as
            // predictors are ignored; the PDFTron SDK decodes each of the standard PDF filters.
            object filter = Get(stream.Dict, "Filter");
            List<object> filters = filter as List<object>;
            if ((filters != null ? filters.FirstOrDefault() : filter) == null)
                return stream.Data;
            using (MemoryStream input = new MemoryStream(stream.Data, 2, stream.Data.Length - 2))
            using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // The two bytes skipped are the zlib header of FlateDecode.
                inflater.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Walks the page tree; MediaBox and CropBox are inherited from the nodes above a page.
        /// </summary>
        private static void AddPages(PDFDoc doc, Dictionary<int, object> objects, Dict node, Rect mediaBox, Rect cropBox)
        {
            // /Rotate is neither read nor inherited, so rotated pages keep their unrotated size;
            // the PDFTron SDK applies a page's rotation.
            mediaBox = ReadRect(Resolve(objects, Get(node, "MediaBox"))) ?? mediaBox;
            cropBox = ReadRect(Resolve(objects, Get(node, "CropBox"))) ?? cropBox;
            List<object> kids = Resolve(objects, Get(node, "Kids")) as List<object>;
            if (kids != null)
            {
                foreach (object kid in kids)
                    AddPages(doc, objects, (Dict)Resolve(objects, kid), mediaBox, cropBox);
                return;
            }
            Page page = doc.PageCreate();
            if (mediaBox != null)
                page.SetMediaBox(mediaBox);
            page.SetCropBox(cropBox ?? page.MediaBox);
            List<object> annots = Resolve(objects, Get(node, "Annots")) as List<object> ?? new List<object>();
            foreach (Dict annot in annots.Select(a => Resolve(objects, a)).OfType<Dict>())
                page.AnnotPushBack(ReadAnnot(objects, annot));
            doc.PagePushBack(page);
        }

        private static Annot ReadAnnot(Dictionary<int, object> objects, Dict dict)
        {
            Rect rect = ReadRect(Resolve(objects, Get(dict, "Rect")));
            switch (Get(dict, "Subtype") as string)
            {
                case "Ink":
                    List<object> inkList = Resolve(objects, Get(dict, "InkList")) as List<object> ?? new List<object>();
                    IEnumerable<IEnumerable<Point>> paths = inkList.Select(path => Numbers(Resolve(objects, path)))
                        .Select(n => Enumerable.Range(0, n.Count / 2).Select(i => new Point(n[2 * i], n[2 * i + 1])));
                    List<double> rgb = Numbers(Resolve(objects, Get(dict, "C")));
                    // A colour with one or four components (gray or CMYK) becomes black here; the
                    // PDFTron SDK converts such colours to RGB.
                    Color color = rgb.Count == 3 ? Color.FromRgb((byte)(rgb[0] * 255), (byte)(rgb[1] * 255), (byte)(rgb[2] * 255)) : Colors.Black;
                    object width = Get(Resolve(objects, Get(dict, "BS")) as Dict, "W");
                    return new Ink(paths, color, width is double ? (double)width : 1);
                case "FileAttachment":
                    Dict fileSpec = Resolve(objects, Get(dict, "FS")) as Dict;
                    byte[] name = (Get(fileSpec, "UF") ?? Get(fileSpec, "F")) as byte[];
                    Stream embedded = Resolve(objects, Get(Resolve(objects, Get(fileSpec, "EF")) as Dict, "F")) as Stream;
                    Annot attachment = new Annot(Annot.Type.e_FileAttachment, rect);
                    if (name != null)
                        attachment.FileSpec = new FileSpec(DecodeText(name), embedded == null ? null : Decode(embedded));
                    return attachment;
                // Every other subtype, such as Link or Highlight, becomes e_Unknown here; the
                // PDFTron SDK gives each subtype its own Annot.Type value.
                default:
                    return new Annot(Annot.Type.e_Unknown, rect);
            }
        }

        private static List<double> Numbers(object array)
        {
            return (array as List<object> ?? new List<object>()).OfType<double>().ToList();
        }

        private static Rect ReadRect(object array)
        {
            List<double> n = Numbers(array);
            if (n.Count != 4)
                return null;
            return new Rect(Math.Min(n[0], n[2]), Math.Min(n[1], n[3]), Math.Max(n[0], n[2]), Math.Max(n[1], n[3]));
        }

        /// <summary>
        /// A PDF text string: UTF-16 behind a byte order mark, else one byte a character.
        /// </summary>
        private static string DecodeText(byte[] bytes)
        {
            // Bytes without the byte order mark are read as Latin-1 here; PDF text strings use
            // PDFDocEncoding, which the PDFTron SDK decodes and which differs from Latin-1 for
            // some bytes.
            if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);
            return Latin1.GetString(bytes);
        }

        private static void SkipSpace(string text, ref int pos)
        {
            while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '\0' || text[pos] == '%'))
            {
                if (text[pos] == '%')
                    while (pos < text.Length && text[pos] != '\n' && text[pos] != '\r')
                        pos++;
                else
                    pos++;
            }
        }

        /// <summary>
        /// One value: a dictionary (Dict), array (List), name (string), string (byte[]), number
        /// (double), boolean, null or reference.
        /// </summary>
        private static object ReadValue(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            char c = text[pos];
            if (c == '<' && text[pos + 1] == '<')
            {
                Dict dict = new Dict();
                for (pos += 2, SkipSpace(text, ref pos); text[pos] != '>'; SkipSpace(text, ref pos))
                {
                    string key = (string)ReadValue(text, ref pos);
                    dict[key] = ReadValue(text, ref pos);
                }
                pos += 2;
                return dict;
            }
            if (c == '[')
            {
                List<object> list = new List<object>();
                for (pos++, SkipSpace(text, ref pos); text[pos] != ']'; SkipSpace(text, ref pos))
                    list.Add(ReadValue(text, ref pos));
                pos++;
                return list;
            }
            if (c == '/')
            {
                int start = ++pos;
                while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && "()<>[]{}/%".IndexOf(text[pos]) < 0)
                    pos++;
                return text.Substring(start, pos - start);
            }
            if (c == '(')
                return ReadLiteralString(text, ref pos);
            if (c == '<')
            {
                int end = text.IndexOf('>', pos);
                string hex = Regex.Replace(text.Substring(pos + 1, end - pos - 1), @"\s", "");
                pos = end + 1;
                hex += hex.Length % 2 == 1 ? "0" : "";
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            }
            Match token = Token.Match(text, pos);
            if (!token.Success)
                throw new PDFNetException("Unreadable value at " + pos);
            pos += token.Length;
            if (token.Groups[1].Success)
                return new Reference { Number = int.Parse(token.Groups[1].Value) };
            if (token.Groups[2].Success)
                return double.Parse(token.Value, CultureInfo.InvariantCulture);
            return token.Value == "null" ? null : (object)(token.Value == "true");
        }

        private static byte[] ReadLiteralString(string text, ref int pos)
        {
            List<byte> bytes = new List<byte>();
            int depth = 1;
            for (pos++; ; )
            {
                char c = text[pos++];
                if (c == '\\')
                {
                    char escaped = text[pos++];
                    if (escaped >= '0' && escaped <= '7')
                    {
                        int value = escaped - '0';
                        for (int i = 0; i < 2 && text[pos] >= '0' && text[pos] <= '7'; i++)
                            value = value * 8 + (text[pos++] - '0');
                        bytes.Add((byte)value);
                    }
                    else if (escaped == '\r' || escaped == '\n')
                    {
                        if (escaped == '\r' && text[pos] == '\n')
                            pos++;
                    }
                    else
                    {
                        int index = "nrtbf".IndexOf(escaped);
                        bytes.Add((byte)(index >= 0 ? "\n\r\t\b\f"[index] : escaped));
                    }
                    continue;
                }
                if (c == '(')
                    depth++;
                else if (c == ')' && --depth == 0)
                    return bytes.ToArray();
                bytes.Add((byte)c);
            }
        }

        /// <summary>
        /// A PDF of the document's pages, their boxes and ink annotations: the catalog is object 1,
        /// the page tree 2, the pages follow, then the annotations.
        /// </summary>
        internal static byte[] Write(PDFDoc doc)
        {
            int pageCount = doc.Pages.Count;
            List<string> bodies = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(3, pageCount).Select(n => n + " 0 R")) + "] /Count " + pageCount + " >>"
            };
            List<string> annotBodies = new List<string>();
            foreach (Page page in doc.Pages)
            {
                List<string> annotRefs = new List<string>();
                foreach (Ink ink in page.Annots.OfType<Ink>())
                {
                    annotBodies.Add("<< /Type /Annot /Subtype /Ink /Rect " + Array(RectNumbers(ink.GetRect())) +
                        " /InkList [" + string.Join(" ", ink.Paths.Select(path => Array(path.SelectMany(p => new[] { p.X, p.Y })))) + "]" +
                        " /C " + Array(new[] { ink.Color.R / 255.0, ink.Color.G / 255.0, ink.Color.B / 255.0 }) +
                        " /BS << /W " + Number(ink.Width) + " >> >>");
                    annotRefs.Add((2 + pageCount + annotBodies.Count) + " 0 R");
                }
                bodies.Add("<< /Type /Page /Parent 2 0 R /MediaBox " + Array(RectNumbers(page.MediaBox)) +
                    " /CropBox " + Array(RectNumbers(page.CropBox)) + " /Annots [" + string.Join(" ", annotRefs) + "] >>");
            }
            bodies.AddRange(annotBodies);

            StringBuilder output = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < bodies.Count; i++)
            {
                offsets.Add(output.Length);
                output.Append(i + 1).Append(" 0 obj\n").Append(bodies[i]).Append("\nendobj\n");
            }
            int xref = output.Length;
            output.Append("xref\n0 ").Append(bodies.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                output.Append(offset.ToString("D10")).Append(" 00000 n \n");
            output.Append("trailer\n<< /Size ").Append(bodies.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Latin1.GetBytes(output.ToString());
        }

        private static double[] RectNumbers(Rect rect)
        {
            return new[] { rect.x1, rect.y1, rect.x2, rect.y2 };
        }

        private static string Array(IEnumerable<double> numbers)
        {
            return "[" + string.Join(" ", numbers.Select(Number)) + "]";
        }

        private static string Number(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
