// Stand-in for the app's backend: the PDF files it serves (policy pages, test result documents),
// written as minimal valid PDF files holding the given text.
using System.Text;

namespace RenlaVik.Server
{
    /// <summary>
    /// Writes text as a PDF file: a bold title, then the paragraphs wrapped to the page width,
    /// on as many A4 pages as they need.
    /// </summary>
    public static class Pdf
    {
        private const int LineWidth = 90;
        private const int LinesPerPage = 50;

        public static byte[] FromText(string title, IEnumerable<string> paragraphs)
        {
            var lines = new List<string>();
            foreach (var paragraph in paragraphs)
            {
                lines.AddRange(Wrap(paragraph));
                lines.Add("");
            }
            var pages = lines.Chunk(LinesPerPage).DefaultIfEmpty(Array.Empty<string>()).ToList();

            // Objects: 1 catalog, 2 page tree, 3 and 4 fonts, then a page and its content per page.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold >>" };
            var kids = new List<string>();
            for (var i = 0; i < pages.Count; i++)
            {
                var content = new StringBuilder("BT\n");
                if (i == 0)
                {
                    content.Append($"/F2 16 Tf 50 790 Td ({Escape(title)}) Tj 0 -28 Td\n");
                }
                else
                {
                    content.Append("50 790 Td\n");
                }
                content.Append("/F1 10 Tf 14 TL\n");
                foreach (var line in pages[i])
                {
                    content.Append($"({Escape(line)}) Tj T*\n");
                }
                content.Append("ET");
                kids.Add($"{objects.Count + 1} 0 R");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {pages.Count} >>";

            var file = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Length);
                file.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = file.Length;
            file.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                file.Append($"{offset:D10} 00000 n \n");
            }
            file.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(file.ToString());
        }

        private static IEnumerable<string> Wrap(string paragraph)
        {
            var line = new StringBuilder();
            foreach (var word in (paragraph ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.Length > 0 && line.Length + word.Length + 1 > LineWidth)
                {
                    yield return line.ToString();
                    line.Clear();
                }
                line.Append(line.Length > 0 ? " " : "").Append(word);
            }
            yield return line.ToString();
        }

        /// <summary>
        /// PDF string text: ASCII only, with parentheses and backslashes escaped.
        /// </summary>
        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (var c in text ?? "")
            {
                escaped.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c < 32 || c > 126 ? "?" : c.ToString());
            }
            return escaped.ToString();
        }
    }
}
