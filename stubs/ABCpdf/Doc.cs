// Stand-in for ABCpdf 7's Doc (a commercial HTML-to-PDF renderer, not rebuilt here): the members
// that OblaTro.Util.GeneratePDF calls. It fetches the page, takes its text and writes a simple,
// valid PDF of that text, one page per link of the chain, in Helvetica.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WebSupergoo.ABCpdf7
{
    /// <summary>
    /// The drawing rectangle, in points from the page's lower left corner.
    /// </summary>
    public class XRect
    {
        public double Left = 0, Bottom = 0, Width = 612, Height = 792;

        public void Inset(double x, double y)
        {
            Left += x; Bottom += y; Width -= 2 * x; Height -= 2 * y;
        }
    }

    public class Doc
    {
        private const double LineHeight = 12;
        private readonly List<StringBuilder> pages = new List<StringBuilder>();
        private readonly List<Queue<string>> chains = new List<Queue<string>>();

        public Doc()
        {
            Clear();
        }

        public XRect Rect { get; private set; }

        /// <summary>The current page, counted from 1.</summary>
        public int Page { get; set; }

        public int PageNumber { get { return Page; } set { Page = value; } }

        public int PageCount { get { return pages.Count; } }

        /// <summary>
        /// Fetches the page and places as much of its text as fits on the current page; returns the
        /// chain's id for AddImageToChain.
        /// </summary>
        public int AddImageUrl(string url, bool paged, int width, bool disableCache)
        {
            string html;
            using (WebClient client = new WebClient())
            {
                if (disableCache) client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                client.Encoding = Encoding.UTF8;
                html = client.DownloadString(url);
            }
            html = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<(br|p|div|tr|li|h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));

            int charsPerLine = Math.Max(10, (int)(Rect.Width / 5.5));
            Queue<string> lines = new Queue<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = Regex.Replace(paragraph, @"\s+", " ").Trim();
                while (line.Length > charsPerLine)
                {
                    int cut = line.LastIndexOf(' ', charsPerLine);
                    if (cut <= 0) cut = charsPerLine;
                    lines.Enqueue(line.Substring(0, cut));
                    line = line.Substring(cut).Trim();
                }
                if (line.Length > 0) lines.Enqueue(line);
            }
            chains.Add(lines);
            return AddImageToChain(chains.Count);
        }

        /// <summary>
        /// Places the chain's next lines on the current page.
        /// </summary>
        public int AddImageToChain(int id)
        {
            Queue<string> lines = chains[id - 1];
            double y = Rect.Bottom + Rect.Height - LineHeight;
            StringBuilder content = pages[Page - 1];
            while (lines.Count > 0 && y >= Rect.Bottom)
            {
                content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 10 Tf {0:0.##} {1:0.##} Td ({2}) Tj ET\n", Rect.Left + 2, y, Escape(lines.Dequeue()));
                y -= LineHeight;
            }
            return id;
        }

        /// <summary>True while the chain has text that no page holds yet.</summary>
        public bool Chainable(int id)
        {
            return chains[id - 1].Count > 0;
        }

        /// <summary>Draws the rectangle's border on the current page.</summary>
        public void FrameRect()
        {
            pages[Page - 1].AppendFormat(CultureInfo.InvariantCulture, "{0:0.##} {1:0.##} {2:0.##} {3:0.##} re S\n", Rect.Left, Rect.Bottom, Rect.Width, Rect.Height);
        }

        /// <summary>Adds a page at the end and returns its number.</summary>
        public int AddPage()
        {
            pages.Add(new StringBuilder());
            return pages.Count;
        }

        /// <summary>The text is drawn straight onto the page, so there are no layers to flatten.</summary>
        public void Flatten()
        {
        }

        public void Save(string path)
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            List<string> objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++) kids.AppendFormat("{0} 0 R ", 4 + 2 * i);
            objects.Add(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids, pages.Count));
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            foreach (StringBuilder page in pages)
            {
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", objects.Count + 2));
                string stream = page.ToString();
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}endstream", latin1.GetByteCount(stream), stream));
            }

            using (MemoryStream pdf = new MemoryStream())
            {
                List<long> offsets = new List<long>();
                Action<string> write = s => { byte[] b = latin1.GetBytes(s); pdf.Write(b, 0, b.Length); };
                write("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    write(string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
                }
                long xref = pdf.Position;
                write(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (long offset in offsets) write(string.Format("{0:D10} 00000 n \n", offset));
                write(string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref));
                File.WriteAllBytes(path, pdf.ToArray());
            }
        }

        /// <summary>Starts again with one empty page and the full-page rectangle.</summary>
        public void Clear()
        {
            pages.Clear();
            chains.Clear();
            Rect = new XRect();
            Page = AddPage();
        }

        private static string Escape(string text)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')') escaped.Append('\\').Append(c);
                else escaped.Append(c < 256 ? c : '?');
            }
            return escaped.ToString();
        }
    }
}
