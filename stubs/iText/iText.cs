// Stand-in for the iText 7 PDF library (not served): the calls of WatchHistoryWindow.ExportToPdf, drawn with PDFsharp 6.2.4.
using System;
using System.Collections.Generic;
using System.Linq;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;

namespace iText.Kernel.Geom
{
    /// <summary>
    /// A rectangle in points, measured from the bottom left corner of the page.
    /// </summary>
    public class Rectangle
    {
        private readonly float x, y, width, height;

        public Rectangle(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public float GetLeft() => x;
        public float GetBottom() => y;
        public float GetWidth() => width;
        public float GetHeight() => height;
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new PageSize(595, 842);

        public PageSize(float width, float height) : base(0, 0, width, height) { }

        public PageSize Rotate() => new PageSize(GetHeight(), GetWidth());
    }
}

namespace iText.Kernel.Colors
{
    public class DeviceRgb
    {
        internal readonly XColor color;

        public DeviceRgb(int red, int green, int blue) => color = XColor.FromArgb(red, green, blue);
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal readonly bool bold;

        internal PdfFont(bool bold) => this.bold = bold;
    }

    public static class PdfFontFactory
    {
        /// <summary>
        /// Takes the standard font names; Helvetica is drawn with Arial, the "-Bold" names in bold.
        /// </summary>
        public static PdfFont CreateFont(string fontName) => new PdfFont(fontName.EndsWith("-Bold"));
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        internal readonly string fileName;

        /// <summary>
        /// Only the file name is kept and disposing does nothing: the file is first written by
        /// PdfDocument.Close, whereas iText's PdfWriter opens its output file when constructed.
        /// </summary>
        public PdfWriter(string fileName) => this.fileName = fileName;

        public void Dispose() { }
    }

    public class PdfPage
    {
        internal readonly PdfSharp.Pdf.PdfPage page;
        private XGraphics graphics;

        internal PdfPage(PdfSharp.Pdf.PdfPage page) => this.page = page;

        internal XGraphics Graphics => graphics ??= XGraphics.FromPdfPage(page);

        internal void Finish() => graphics?.Dispose();
    }

    /// <summary>
    /// Pages are A4 landscape, as the export asks for; Close writes the file once.
    /// </summary>
    public class PdfDocument
    {
        private readonly PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
        private readonly PdfWriter writer;
        internal readonly List<PdfPage> pages = new List<PdfPage>();
        private bool closed;

        public PdfDocument(PdfWriter writer)
        {
            this.writer = writer;
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        public PdfPage AddNewPage()
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(PageSize.A4.Rotate().GetWidth());
            page.Height = XUnit.FromPoint(PageSize.A4.Rotate().GetHeight());
            pages.Add(new PdfPage(page));
            return pages.Last();
        }

        public void Close()
        {
            if (closed)
                return;
            closed = true;
            pages.ForEach(p => p.Finish());
            document.Save(writer.fileName);
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        private readonly PdfPage page;
        private double lineWidth = 1;

        public PdfCanvas(PdfPage page) => this.page = page;

        public PdfCanvas SetLineWidth(float width)
        {
            lineWidth = width;
            return this;
        }

        /// <summary>
        /// The outline is drawn at once with the current line width, so a later SetLineWidth does
        /// not change it and Stroke adds nothing; in iText, Rectangle only adds a path that Stroke
        /// then paints.
        /// </summary>
        public PdfCanvas Rectangle(double x, double y, double width, double height)
        {
            page.Graphics.DrawRectangle(new XPen(XColors.Black, lineWidth), x, page.page.Height.Point - y - height, width, height);
            return this;
        }

        public PdfCanvas Stroke() => this;
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, CENTER }

    public enum HorizontalAlignment { CENTER }

    public class UnitValue
    {
        internal readonly float percent;

        public UnitValue(UnitValue value) => percent = value.percent;

        private UnitValue(float percent) => this.percent = percent;

        public static UnitValue CreatePercentValue(float percent) => new UnitValue(percent);

        public static UnitValue[] CreatePercentArray(int columns) => Enumerable.Repeat(new UnitValue(100f / columns), columns).ToArray();
    }
}

namespace iText.Layout.Element
{
    public interface IBlockElement { }

    /// <summary>
    /// The styles the export sets; each setter returns the element for chaining.
    /// </summary>
    public abstract class BlockElement<T> : IBlockElement where T : BlockElement<T>
    {
        internal PdfFont font;
        internal float fontSize = 12;
        internal float marginTop;
        internal TextAlignment textAlignment = TextAlignment.LEFT;
        internal bool underline;
        internal DeviceRgb background;
        internal UnitValue width;

        public T SetFont(PdfFont value) { font = value; return (T)this; }
        public T SetFontSize(float value) { fontSize = value; return (T)this; }
        public T SetMarginTop(float value) { marginTop = value; return (T)this; }
        public T SetTextAlignment(TextAlignment value) { textAlignment = value; return (T)this; }
        public T SetUnderline() { underline = true; return (T)this; }
        public T SetBackgroundColor(DeviceRgb value) { background = value; return (T)this; }
        public T SetWidth(UnitValue value) { width = value; return (T)this; }

        internal XFont XFont()
        {
            var style = (font != null && font.bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (underline ? XFontStyleEx.Underline : 0);
            // Every font is Arial here, whatever name CreateFont was given, and only its bold
            // suffix counts, whereas iText uses the named standard font.
            return new XFont("Arial", fontSize, style);
        }
    }

    public class Paragraph : BlockElement<Paragraph>
    {
        internal readonly string text;

        public Paragraph(string text) => this.text = text;
    }

    public class Cell : BlockElement<Cell>
    {
        internal Paragraph paragraph;

        /// <summary>
        /// A later Add replaces the earlier paragraph, whereas an iText cell keeps every element
        /// added to it.
        /// </summary>
        public Cell Add(Paragraph value) { paragraph = value; return this; }
    }

    public class Table : BlockElement<Table>
    {
        internal readonly UnitValue[] columns;
        internal readonly List<Cell> cells = new List<Cell>();

        public Table(UnitValue[] columns) => this.columns = columns;

        public Table AddCell(Cell cell) { cells.Add(cell); return this; }

        // The table always takes the full width, and its rows are not repeated or kept
        // together, so these settings change nothing here.
        public Table UseAllAvailableWidth() => this;
        public Table SetHorizontalAlignment(HorizontalAlignment value) => this;
        public Table SetKeepTogether(bool value) => this;
        public Table SetSkipFirstHeader(bool value) => this;
        public Table SetSkipLastFooter(bool value) => this;
        public Table SetPadding(float value) => this;
    }
}

namespace iText.Layout
{
    /// <summary>
    /// Lays the added paragraphs and tables out from the top of the first page down, 36 points
    /// from each edge, and starts a new page where a line or row does not fit.
    /// </summary>
    public class Document
    {
        private const float Margin = 36, CellPadding = 2;
        private readonly PdfDocument pdfDocument;
        private readonly PageSize pageSize;
        private int pageIndex;
        private double y = Margin;

        public Document(PdfDocument pdfDocument, PageSize pageSize)
        {
            this.pdfDocument = pdfDocument;
            // This size only drives layout width and page breaks; the pages themselves always come
            // out A4 landscape from AddNewPage, unlike iText, where it becomes the size of new
            // pages.
            this.pageSize = pageSize;
        }

        public Rectangle GetPageEffectiveArea(PageSize size) => new Rectangle(Margin, Margin, size.GetWidth() - 2 * Margin, size.GetHeight() - 2 * Margin);

        public Document Add(IBlockElement element)
        {
            if (element is Paragraph paragraph)
            {
                y += paragraph.marginTop;
                double height = paragraph.fontSize * 1.35;
                var format = paragraph.textAlignment == TextAlignment.CENTER ? XStringFormats.TopCenter : XStringFormats.TopLeft;
                // The text is drawn on a single line with no wrapping, where iText would break a
                // long paragraph over several lines.
                Graphics(height).DrawString(paragraph.text, paragraph.XFont(), XBrushes.Black, new XRect(Margin, y, pageSize.GetWidth() - 2 * Margin, height), format);
                y += height;
            }
            else if (element is Table table)
            {
                y += table.marginTop;
                double width = pageSize.GetWidth() - 2 * Margin;
                int count = table.columns.Length;
                // Widths set on the first row's cells win over the table's even columns.
                double[] widths = Enumerable.Range(0, count)
                    .Select(i => width * ((i < table.cells.Count ? table.cells[i].width : null) ?? table.columns[i]).percent / 100).ToArray();
                for (int row = 0; row * count < table.cells.Count; row++)
                {
                    var cells = table.cells.Skip(row * count).Take(count).ToList();
                    double height = cells.Select((c, i) => Lines(c, widths[i]) * c.paragraph.fontSize * 1.2).Max() + 2 * CellPadding;
                    XGraphics graphics = Graphics(height);
                    double x = Margin;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var box = new XRect(x, y, widths[i], height);
                        if (cells[i].background != null)
                            graphics.DrawRectangle(new XSolidBrush(cells[i].background.color), box);
                        graphics.DrawRectangle(new XPen(XColors.Black, 0.5), box);
                        // Only the paragraph's own font and size apply, always left-aligned: font,
                        // size or alignment set on the Cell are ignored and a centred paragraph
                        // still starts at the left, whereas iText passes cell styles down to its
                        // content.
                        new XTextFormatter(graphics).DrawString(cells[i].paragraph.text, cells[i].paragraph.XFont(), XBrushes.Black,
                            new XRect(x + CellPadding, y + CellPadding, widths[i] - 2 * CellPadding, height - 2 * CellPadding));
                        x += widths[i];
                    }
                    y += height;
                }
            }
            return this;
        }

        /// <summary>
        /// The lines the cell's text needs at that width, measured on the current page.
        /// </summary>
        private int Lines(Cell cell, double width)
        {
            double textWidth = Graphics(0).MeasureString(cell.paragraph.text, cell.paragraph.XFont()).Width;
            return Math.Max(1, (int)Math.Ceiling(textWidth / (width - 2 * CellPadding)));
        }

        /// <summary>
        /// The page to draw the next block of this height on.
        /// </summary>
        private XGraphics Graphics(double height)
        {
            if (pdfDocument.pages.Count == 0)
                pdfDocument.AddNewPage();
            if (y + height > pageSize.GetHeight() - Margin && y > Margin)
            {
                pageIndex++;
                y = Margin;
            }
            while (pdfDocument.pages.Count <= pageIndex)
                pdfDocument.AddNewPage();
            return pdfDocument.pages[pageIndex].Graphics;
        }

        public void Close() => pdfDocument.Close();
    }
}
