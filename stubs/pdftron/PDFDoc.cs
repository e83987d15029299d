// Stand-in for the PDFTron SDK (a PDF engine, renderer and WPF viewer control), which no package
// registry serves: only the members the viewer calls, in plain form. Not the real SDK. A document is
// its pages, their boxes and annotations; page content such as placed images is kept but not drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class PDFDoc : IDisposable
    {
        internal readonly List<Page> Pages = new List<Page>();

        public PDFDoc()
        {
        }

        /// <summary>
        /// Reads a PDF file; a file that is not a PDF throws PDFNetException.
        /// </summary>
        public PDFDoc(string filename) : this(File.ReadAllBytes(filename))
        {
        }

        private PDFDoc(byte[] buffer) : this(buffer, buffer.Length)
        {
        }

        public PDFDoc(byte[] buffer, int size)
        {
            PdfFile.Read(this, buffer, size);
        }

        internal bool Encrypted { get; set; }

        /// <summary>
        /// False for an encrypted document, which the stand-in cannot decrypt.
        /// </summary>
        public bool InitSecurityHandler()
        {
            return !Encrypted;
        }

        public int GetPageCount()
        {
            return Pages.Count;
        }

        /// <summary>
        /// Page numbers start at 1; null when there is no such page.
        /// </summary>
        public Page GetPage(int pageNumber)
        {
            return pageNumber >= 1 && pageNumber <= Pages.Count ? Pages[pageNumber - 1] : null;
        }

        /// <summary>
        /// A new letter-sized page, not yet in the document.
        /// </summary>
        public Page PageCreate()
        {
            return new Page(new Rect(0, 0, 612, 792));
        }

        public void PagePushBack(Page page)
        {
            Pages.Add(page);
        }

        public void Lock()
        {
            Monitor.Enter(Pages);
        }

        public void Unlock()
        {
            Monitor.Exit(Pages);
        }

        public void Save(string filename, SDFDoc.SaveOptions options)
        {
            File.WriteAllBytes(filename, Save(options));
        }

        /// <summary>
        /// The document as a minimal PDF of its pages, their boxes and ink annotations.
        /// </summary>
        public byte[] Save(SDFDoc.SaveOptions options)
        {
            return PdfFile.Write(this);
        }

        public void Dispose()
        {
        }
    }

    public class Page
    {
        internal readonly List<Annot> Annots = new List<Annot>();
        internal readonly List<Element> Elements = new List<Element>();

        internal Page(Rect mediaBox)
        {
            MediaBox = mediaBox;
            CropBox = mediaBox;
        }

        internal Rect MediaBox { get; private set; }
        internal Rect CropBox { get; private set; }

        public void SetCropBox(Rect box)
        {
            CropBox = box;
        }

        public void SetMediaBox(Rect box)
        {
            MediaBox = box;
        }

        public int GetNumAnnots()
        {
            return Annots.Count;
        }

        public Annot GetAnnot(int index)
        {
            return Annots[index];
        }

        public void AnnotPushBack(Annot annot)
        {
            Annots.Add(annot);
        }
    }

    /// <summary>
    /// A rectangle in page points, with the origin at the bottom left.
    /// </summary>
    public class Rect
    {
        public double x1, y1, x2, y2;

        public Rect()
        {
        }

        public Rect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public double Width()
        {
            return Math.Abs(x2 - x1);
        }

        public double Height()
        {
            return Math.Abs(y2 - y1);
        }

        public bool Contains(double x, double y)
        {
            return x >= Math.Min(x1, x2) && x <= Math.Max(x1, x2) && y >= Math.Min(y1, y2) && y <= Math.Max(y1, y2);
        }
    }

    public class Matrix2D
    {
        public Matrix2D(double a, double b, double c, double d, double h, double v)
        {
            Value = new Matrix(a, b, c, d, h, v);
        }

        public Matrix Value { get; private set; }
    }

    public class Image
    {
        private readonly BitmapSource _bitmap;

        private Image(BitmapSource bitmap)
        {
            _bitmap = bitmap;
        }

        /// <summary>
        /// Decodes the image file with WPF's decoder; a file that is no image throws.
        /// </summary>
        public static Image Create(PDFDoc doc, string filename)
        {
            Uri uri = new Uri(Path.GetFullPath(filename));
            return new Image(BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0]);
        }

        public int GetImageWidth()
        {
            return _bitmap.PixelWidth;
        }

        public int GetImageHeight()
        {
            return _bitmap.PixelHeight;
        }
    }

    public class Element
    {
        internal Element(Image image, Matrix2D placement)
        {
            Image = image;
            Placement = placement;
        }

        internal Image Image { get; private set; }
        internal Matrix2D Placement { get; private set; }
    }

    public class ElementBuilder
    {
        public Element CreateImage(Image image, Matrix2D placement)
        {
            return new Element(image, placement);
        }
    }

    public class ElementWriter
    {
        private Page _page;

        public void Begin(Page page)
        {
            _page = page;
        }

        public void WritePlacedElement(Element element)
        {
            _page.Elements.Add(element);
        }

        public void End()
        {
            _page = null;
        }
    }

    public class Annot
    {
        public enum Type
        {
            e_Unknown,
            e_FileAttachment,
            e_Ink
        }

        private readonly Type _type;
        private readonly Rect _rect;

        internal Annot(Type type, Rect rect)
        {
            _type = type;
            _rect = rect;
        }

        internal FileSpec FileSpec { get; set; }

        public new Type GetType()
        {
            return _type;
        }

        /// <summary>
        /// An annotation is valid when it has its rectangle.
        /// </summary>
        public bool IsValid()
        {
            return _rect != null;
        }

        public Rect GetRect()
        {
            return _rect;
        }
    }

    public class FileSpec
    {
        internal FileSpec(string filePath, byte[] data)
        {
            FilePath = filePath;
            Data = data;
        }

        internal string FilePath { get; private set; }
        internal byte[] Data { get; private set; }

        public string GetFilePath()
        {
            return FilePath;
        }
    }
}

namespace pdftron.PDF.Annots
{
    public class FileAttachment
    {
        private readonly Annot _annot;

        public FileAttachment(Annot annot)
        {
            _annot = annot;
        }

        public FileSpec GetFileSpec()
        {
            return _annot.FileSpec;
        }

        /// <summary>
        /// Writes the embedded file; false when the annotation embeds none.
        /// </summary>
        public bool Export(string filename)
        {
            if (_annot.FileSpec == null || _annot.FileSpec.Data == null)
                return false;
            File.WriteAllBytes(filename, _annot.FileSpec.Data);
            return true;
        }
    }

    /// <summary>
    /// Freehand ink: paths of page points, drawn as lines of one colour and width (in page points).
    /// </summary>
    public class Ink : Annot
    {
        public Ink(IEnumerable<IEnumerable<Point>> paths, Color color, double width)
            : base(Type.e_Ink, Bounds(paths, width))
        {
            Paths = paths.Select(path => path.ToList()).ToList();
            Color = color;
            Width = width;
        }

        internal List<List<Point>> Paths { get; private set; }
        internal Color Color { get; private set; }
        internal double Width { get; private set; }

        private static Rect Bounds(IEnumerable<IEnumerable<Point>> paths, double width)
        {
            List<Point> points = paths.SelectMany(path => path).ToList();
            if (points.Count == 0)
                return new Rect();
            return new Rect(points.Min(p => p.X) - width / 2, points.Min(p => p.Y) - width / 2,
                            points.Max(p => p.X) + width / 2, points.Max(p => p.Y) + width / 2);
        }
    }
}
