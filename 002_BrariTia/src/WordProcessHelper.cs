/*
 * Reads a template document and finds the {…} parameters written in it, and checks whether the
 * document contains a given picture. A .docx file is read with NPOI; any other file is read as
 * plain text. Nested classes describe the template parameters sent to the server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.XWPF.UserModel;

namespace BrariTia
{
    /// <summary>
    /// 模板文档（.docx 或文本）中的参数 {表-字段}、{字段} 与图片
    /// </summary>
    public class WordProcessHelper
    {
        /// <summary>
        /// Matches braces holding no other braces and no line breaks. For example, "{a{b}" yields
        /// only "{b}", and a parameter broken across two lines is not found.
        /// </summary>
        private static readonly Regex paramRegex = new Regex(@"\{[^{}\r\n]+\}");

        /// <summary>
        /// 文档中写的参数（含大括号，不重复，按出现顺序）；pageText 为文档全文
        /// </summary>
        public List<string> GetContentParamList(string path, out string pageText)
        {
            pageText = ReadText(path);
            return paramRegex.Matches(pageText).Select(m => m.Value).Distinct().ToList();
        }

        /// <summary>
        /// 文档中是否有这张图片（如电子签名）
        /// </summary>
        public bool IsExistsImage(string path, byte[] image)
        {
            // Files other than .docx return false without being opened.
            if (!IsDocx(path))
                return false;
            using (FileStream stream = File.OpenRead(path))
            using (XWPFDocument doc = new XWPFDocument(stream))
            {
                // Compares raw bytes, so only an identical image file matches; the same picture
                // saved again differently does not.
                return doc.AllPictures.Any(p => p.Data.SequenceEqual(image));
            }
        }

        private static bool IsDocx(string path)
        {
            // The extension check ignores case; ".doc" and every other extension go down the
            // plain-text path.
            return Path.GetExtension(path).ToLower() == ".docx";
        }

        /// <summary>
        /// 页眉、正文段落与表格单元格、页脚的文字（一段一行）
        /// </summary>
        private static string ReadText(string path)
        {
            if (!IsDocx(path))
                return File.ReadAllText(path);
            StringBuilder text = new StringBuilder();
            using (FileStream stream = File.OpenRead(path))
            using (XWPFDocument doc = new XWPFDocument(stream))
            {
                foreach (XWPFHeader header in doc.HeaderList)
                    text.AppendLine(header.Text);
                foreach (IBodyElement element in doc.BodyElements)
                {
                    // Body elements that are neither paragraphs nor tables add no text.
                    if (element is XWPFParagraph paragraph)
                    {
                        text.AppendLine(paragraph.Text);
                    }
                    else if (element is XWPFTable table)
                    {
                        foreach (XWPFTableRow row in table.Rows)
                            foreach (XWPFTableCell cell in row.GetTableCells())
                                text.AppendLine(cell.GetText());
                    }
                }
                foreach (XWPFFooter footer in doc.FooterList)
                    text.AppendLine(footer.Text);
            }
            return text.ToString();
        }

        /// <summary>
        /// 模板参数（发给服务器）
        /// </summary>
        public class FileTemplateParamInfo
        {
            /// <summary>
            /// Both lists start empty rather than null.
            /// </summary>
            public PrintModelRequestInfo printModel { get; set; } = new PrintModelRequestInfo();
            public List<PrintModelRequestFieldInfo> customParamList { get; set; } = new List<PrintModelRequestFieldInfo>();
        }

        public class PrintModelRequestInfo
        {
            public bool IsShortTableText { get; set; }
            public List<PrintModelRequestFieldInfo> Fields { get; set; } = new List<PrintModelRequestFieldInfo>();
            public List<PrintModelSubTableInfo> SubTables { get; set; } = new List<PrintModelSubTableInfo>();
        }

        public class PrintModelRequestFieldInfo
        {
            public string FieldName { get; set; } = string.Empty;
            public string FieldText { get; set; } = string.Empty;
        }

        public class PrintModelSubTableInfo
        {
            public int TableID { get; set; }
            public string TableText { get; set; } = string.Empty;
            public List<PrintModelRequestFieldInfo> Fields { get; set; } = new List<PrintModelRequestFieldInfo>();
        }
    }
}
