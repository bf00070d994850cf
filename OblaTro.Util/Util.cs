/*
 * Static helpers for a web site. They make image thumbnails, send mail over SMTP, convert values
 * by a type name, render a web page to PDF, do GST arithmetic, read settings from an XML module
 * config file, import an Excel sheet into a DataTable, scrape product data from HTML pages, and
 * append to a text log. The config file path is built from the ModuleConfigFileName app setting
 * under the bin folder, and the file is loaded again on every lookup. LoadSiteConfigValue feeds
 * SendEmail, the two GST methods and WriteToLog, so that file must be present for them to get real
 * values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Data;
using System.Net.Mail;

using WebSupergoo.ABCpdf7;
using System.Xml;
using System.Configuration;

using ExcelLibrary.SpreadSheet;
using Winista.Text.HtmlParser;
using Winista.Text.HtmlParser.Util;
using Winista.Text.HtmlParser.Filters;
using Winista.Text.HtmlParser.Tags;
using System.Reflection;
using System.Net;

namespace OblaTro.Util
{
    /// <summary>
    /// All members are static and the class holds no fields, so each call stands alone. Because
    /// config lookups reread the XML file on each call, edits to it are seen on the next call.
    /// </summary>
    public class Util
    {
        #region vic

        /// <summary>
        /// create thumbnail for an image
        /// </summary>
        /// <param name="originalImagePath">physical path of an original image</param>
        /// <param name="thumbnailPath">physical path of a thumbnail to be generated</param>
        /// <param name="width">desired width</param>
        /// <param name="height">desired height</param>
        /// <param name="mode">
        /// Auto   - fit image in given size then rescale to fit exactly the given size with maintained original ration
        ///          by this mode, image will be up/down scaled to fit the given size 
        ///          
        /// HW     - honor width and height
        /// 
        /// W      - honor width and auto calculate height
        /// 
        /// H      - honor height and auto calculate width
        /// 
        /// Cut    - get the biggest fit image and cut it and set its size accordingly
        /// 
        /// Cut2   - crop the orginal image by the center line
        /// </param>
        public static void MakeThumbnail(string originalImagePath, string thumbnailPath, int width, int height, string mode)
        {
            try
            {
                // Image.FromFile keeps the source file locked until the image is disposed in the
                // finally block below, so thumbnailPath has to differ from originalImagePath.
                Image originalImg = Image.FromFile(originalImagePath);

                // w and h start as the requested box and end as the size of the new canvas. x, y,
                // ow and oh describe the source rectangle drawn into it, which by default is the
                // whole original.
                int w = width;
                int h = height;

                int x = 0;
                int y = 0;
                int ow = originalImg.Width;
                int oh = originalImg.Height;

                // Mode names are matched case-sensitively. An unknown mode falls to default and
                // behaves like "HW", stretching the whole source to exactly width x height.
                switch (mode)
                {
                    case "Auto":
                        // A source narrower than the box caps the width first. For example,
                        // 100x400 in a 200x200 box gives w=100 here; then 1 < 2, so
                        // w=100*200/400=50 and the result is 50x200.
                        if (ow < w) w = ow;
                        if (oh < height) h = height;

                        // The side that overflows the box more sets the scale: a 450x500 source in
                        // a 200x200 box gives 2.25 < 2.5, so w becomes 450*200/500=180.
                        if ((double)ow / w < (double)oh / h)
                        {
                            w = originalImg.Width * h / originalImg.Height;
                        }
                        else
                        {
                            h = originalImg.Height * w / originalImg.Width;
                        }
                        break;
                    case "HW":
                        break;
                    // "W" keeps the requested width and derives the height from the source ratio
                    // with integer division. A 400x300 source at width 200 gives
                    // h=300*200/400=150, and the height argument is ignored.
                    case "W":
                        h = originalImg.Height * width / originalImg.Width;
                        break;
                    // "H" is the mirror case: a 300x400 source at height 200 gives
                    // w=300*200/400=150.
                    case "H":
                        w = originalImg.Width * height / originalImg.Height;
                        break;
                    // "Cut" keeps the output at exactly w x h and crops the source to that ratio
                    // around its centre rather than distorting it. An 800x400 source into 200x200
                    // has ratio 2 > 1, so the full height is kept, ow=400*200/200=400 and
                    // x=(800-400)/2=200.
                    case "Cut":
                        if ((double)originalImg.Width / originalImg.Height > (double)w / h)
                        {
                            oh = originalImg.Height;
                            ow = originalImg.Height * w / h;
                            y = 0;
                            x = (originalImg.Width - ow) / 2;
                        }
                        else
                        {
                            // For a source taller than the box ratio, the full width is kept and
                            // the crop height follows the box ratio. A 400x800 source into 200x200
                            // gives oh=400 and y=(800-400)/2=200.
                            ow = originalImg.Width;
                            oh = originalImg.Width * height / w;
                            x = 0;
                            y = (originalImg.Height - oh) / 2;
                        }
                        break;
                    // "Cut2" takes an unscaled w x h window from the centre, but only when half of
                    // each source side still exceeds the box. For 1000x800 with 200x200,
                    // x=500-100=400 and y=400-100=300. Any smaller source keeps the full source
                    // rectangle and is scaled to w x h like "HW".
                    case "Cut2":
                        if (oh > h && ow > w)
                        {
                            if (ow / 2 > w && oh / 2 > h)
                            {
                                x = ow / 2 - w / 2;
                                y = oh / 2 - h / 2;
                                ow = w;
                                oh = h;
                            }
                        }
                        break;
                    default:
                        break;
                }

                //create new canvas
                Image bitmap = new Bitmap(w, h);

                //create canvas drawing graph
                Graphics graphic = Graphics.FromImage(bitmap);
                // These settings and the transparent clear apply to the scaled copy. JPEG stores
                // no transparency, so transparent areas only survive in PNG or GIF output.
                graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                //clear canvas
                graphic.Clear(Color.Transparent);
                //draw into canvas
                graphic.DrawImage(originalImg,
                    new Rectangle(0, 0, w, h),
                    new Rectangle(x, y, ow, oh),
                    GraphicsUnit.Pixel);

                //save to file
                //attention：file extention will influence image format
                //3 common formats of thumbnail: JPEG、PNG、GIF
                try
                {
                    // The format is chosen from the original's path, not from thumbnailPath, by a
                    // case-sensitive substring test. An original named "a.PNG" is saved as JPEG
                    // whatever extension thumbnailPath has.
                    if (originalImagePath.Contains(".png"))
                        bitmap.Save(thumbnailPath, ImageFormat.Png);
                    else if (originalImagePath.Contains(".gif"))
                        bitmap.Save(thumbnailPath, ImageFormat.Gif);
                    else
                        bitmap.Save(thumbnailPath, ImageFormat.Jpeg);
                }
                catch (System.Exception ex)
                {
                    // Rethrown to run the finally block first; the outer catch then writes the
                    // message to the console and hands the failure on to the caller.
                    throw ex;
                }
                finally
                {
                    //release recources
                    originalImg.Dispose();
                    // Disposal runs whether or not the save succeeded, releasing the GDI+ handles
                    // and the lock on the original file.
                    bitmap.Dispose();
                    graphic.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // All failures, including a missing file or zero sizes, end here: no thumbnail is
                // written and the caller is told.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        #endregion

        #region Email Sending
        /// <summary>
        /// Send Email Method
        /// </summary>
        /// <param name="ToEmailAddress">Email address to be sent</param>
        /// <param name="fromEmail">Email address from</param>
        /// <param name="fromTitle">Email owner from</param>
        /// <param name="subject">Email subject</param>
        /// <param name="body">Email body</param>
        /// <param name="attachment">Email attachments</param>
        /// <param name="IsHtml">IsHtml</param>
        /// <returns>Whether e-mail can be sent or not</returns>
        public static bool SendEmail(string ToEmailAddress, string fromEmail, string fromTitle, string subject, string body, System.Net.Mail.Attachment attachment, bool IsHtml)
        {
            // This stays true unless Send throws, so the result reports acceptance by the SMTP
            // server, not delivery to the recipient.
            bool result = true;

            MailMessage message = new MailMessage();

            // The recipient's display name is the address itself. An invalid address throws from
            // the MailAddress constructor, outside the try, so it reaches the caller instead of
            // producing false.
            MailAddress to = new MailAddress(ToEmailAddress, ToEmailAddress);
            message.To.Add(to);
            message.From = new MailAddress(fromEmail, fromTitle);
            message.Subject = subject;
            if (attachment != null) { message.Attachments.Add(attachment); }
            message.IsBodyHtml = IsHtml;
            message.Body = body;

            // Each of these four calls reloads the site config XML. A missing key comes back as an
            // empty string, so SSL is enabled only for the exact value "1", and the credentials
            // may end up as empty strings.
            string smtpServer = LoadSiteConfigValue("SMTP");
            bool enableSSL = LoadSiteConfigValue("SMTP_EnableSSL").Equals("1");
            string email = LoadSiteConfigValue("SysEmailUsername");
            string password = LoadSiteConfigValue("SysEmailPassword");

            SmtpClient client = new SmtpClient(smtpServer);
            client.EnableSsl = enableSSL;
            client.Credentials = new System.Net.NetworkCredential(email, password);

            // Any exception from Send, such as a connection or authentication failure, is
            // swallowed and becomes false; its details are not returned.
            try
            {
                client.Send(message);
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }
        #endregion

        #region Type Conversion
        /// <summary>
        /// To convert datatype basic on type
        /// </summary>
        /// <param name="type">"Hint: Type has to fit .net supported type"</param>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static object Convert(string type, object sourceValue)
        {
            object result = null;
            // type names the target. "ToDateTime" and "ToGUID" are handled directly; every other
            // value must be the exact name of a System.Convert method, such as "ToInt32".
            switch (type)
            {
                case "ToDateTime":
                    // Parses the text form using the current culture's date rules, so the same
                    // string can give different dates on differently configured servers.
                    result = DateTime.Parse(sourceValue.ToString());
                    break;
                case "ToGUID":
                    // Accepts any text the Guid(string) constructor understands; anything else
                    // throws FormatException to the caller.
                    result = new Guid(sourceValue.ToString());
                    break;
                default:
                    // First returns the first method reflection lists under that name, whatever
                    // its parameter type, and throws InvalidOperationException if none exists.
                    // Invoke then passes sourceValue as that overload's only argument, ignoring
                    // the target because the method is static. It throws ArgumentException when
                    // sourceValue cannot be passed as that parameter's type.
                    var convertMethod = Type.GetType("System.Convert").GetMethods().First(m => m.Name == type);
                    result = convertMethod.Invoke(Type.GetType("System.Convert"), new object[] { sourceValue });
                    break;
            }
            return result;
        }
        #endregion

        #region Website to PDF
        /// <summary>
        /// Convert a webpage to PDF file
        /// </summary>
        /// <param name="url">Webpage URL which needs to be converted to PDF</param>
        /// <param name="Width">gets or sets the width of the uploaded canvas in points. Points are typographical units of measurement equal to 1/72 inch or 20 twips.</param>
        /// <param name="IsDisableCache">disables or enables caching of objects such as external images and style sheets</param>
        /// <param name="SavedToPath">Path to save the PDF file</param>
        public static void GeneratePDF(string url, bool IsPaged, int Width, bool IsDisableCache, string SavedToPath)
        {
            try
            {
                Doc oDoc = new Doc();

                // A url not starting with "http" is treated as site-relative and prefixed with the
                // WebSiteURL app setting, so "/page.aspx" becomes that base followed by
                // "/page.aspx".
                url = url.StartsWith("http") ? url : ConfigurationManager.AppSettings["WebSiteURL"] + url;

                // Shrinks the drawing rectangle by 10 points on each side, leaving a margin around
                // each page's content and border.
                oDoc.Rect.Inset(10, 10);
                // The returned ID identifies the rendered page content; the loop below uses it to
                // continue the same rendering across further pages.
                int theCount = oDoc.AddImageUrl(url, IsPaged, Width, IsDisableCache);

                // Each pass frames the current page, then asks whether content remains. If so, it
                // adds a page, places the next part of the chain on it, and moves theCount to the
                // new ID.
                while (true)
                {
                    oDoc.FrameRect();   // add a black border
                    if (!oDoc.Chainable(theCount))
                        break;
                    oDoc.Page = oDoc.AddPage();
                    theCount = oDoc.AddImageToChain(theCount);
                }
                // Page numbers start at 1. Each page is made current before Flatten is called,
                // because Flatten works on the current page.
                for (int i = 1; i <= oDoc.PageCount; i++)
                {
                    oDoc.PageNumber = i;
                    oDoc.Flatten();
                }
                // Save writes the file before Clear empties the document; any error along the way
                // is passed on to the caller.
                oDoc.Save(SavedToPath);
                oDoc.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Math calculation
        /// <summary>
        /// True for any text decimal.TryParse accepts in the current culture.
        /// </summary>
        public static bool ValidIsNumeric(string input)
        {
            decimal result;
            return decimal.TryParse(input, out result);
        }

        public static decimal ValueInclGST(decimal ExclGSTValue)
        {
            double GSTRate = System.Convert.ToDouble(LoadSiteConfigValue("GSTRate"));

            // The sum is computed in double, then rounded to 2 places away from zero: 19.99 at
            // 0.15 gives 19.99+2.9985=22.9885, which rounds to 22.99.
            return decimal.Round(System.Convert.ToDecimal(System.Convert.ToDouble(ExclGSTValue) + (System.Convert.ToDouble(ExclGSTValue) * GSTRate)), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal GetGSTValue(decimal ExclGSTValue)
        {
            double GSTRate = System.Convert.ToDouble(LoadSiteConfigValue("GSTRate"));

            // This stays in decimal but uses decimal.Round's default mode, which rounds midpoints
            // to even. An amount of 0.25 at a rate of 0.5 gives 0.125 and rounds to 0.12, whereas
            // ValueInclGST rounds its midpoints away from zero.
            return decimal.Round(ExclGSTValue * System.Convert.ToDecimal(GSTRate), 2);
        }

        #endregion

        #region Site Config Loading - SiteConfig.xml

        /// <summary>
        /// Collects every site setting in one pass, whereas LoadSiteConfigValue loads the file once
        /// per key it looks up.
        /// </summary>
        public static IDictionary<string, string> AddAllSiteConfigValues()
        {
            try
            {
                IDictionary<string, string> Configs = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the file are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                // BaseDirectory and "bin\\" are joined directly, so this expects BaseDirectory to
                // end with a separator.
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "bin\\" + ConfigurationManager.AppSettings["ModuleConfigFileName"]);
                // Only the first SiteConfig element is read; any later ones are ignored.
                XmlNodeList nodeLs = xmlDoc.SelectNodes("ModuleConfig/SiteConfig");

                if (nodeLs != null && nodeLs.Count > 0)
                {
                    foreach (XmlNode node in nodeLs[0].ChildNodes)
                    {
                        // Every child must carry a key attribute. A comment node has null
                        // Attributes and throws, and the rethrow passes that on. For duplicate
                        // keys, the first entry wins.
                        if (!Configs.ContainsKey(node.Attributes["key"].Value))
                        {
                            Configs.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                        }
                    }
                }

                return Configs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Load site config value from site config xml file.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value</returns>
        public static string LoadSiteConfigValue(string key)
        {
            // Returns "" both for a missing key and for any failure, such as a missing file, bad
            // XML or a missing attribute, so callers cannot tell these cases apart.
            string result = "";

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // Trailing backslashes are trimmed before "\\bin\\" is added, so a BaseDirectory
                // ending in a backslash does not produce a doubled separator.
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory.Trim(new char[] { '\\' }) + "\\bin\\" + ConfigurationManager.AppSettings["ModuleConfigFileName"]);
                XmlNodeList nodeLs = xmlDoc.SelectNodes("ModuleConfig/SiteConfig");

                if (nodeLs != null && nodeLs.Count > 0)
                {
                    // The first child whose key attribute equals key wins; the comparison is
                    // case-sensitive.
                    foreach (XmlNode node in nodeLs[0].ChildNodes)
                    {
                        if (node.Attributes["key"].Value == key)
                        {
                            result = node.Attributes["value"].Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }

            return result;
        }

        #endregion

        #region ROR Plugin Configurations - ModuleConfig.xml

        /// <summary>
        /// Reads a per-module section addressed as ModuleConfig/module/section. These entries use
        /// Name and Value attributes, not the key and value used by SiteConfig.
        /// </summary>
        public static IDictionary<string, string> LoadConfigValues(string module, string section)
        {
            IDictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "bin\\" + ConfigurationManager.AppSettings["ModuleConfigFileName"]);
                // module and section are placed into the XPath unchanged, so each must be a plain
                // element name for the path to select anything.
                XmlNodeList nodeLs = xmlDoc.SelectNodes("ModuleConfig/" + module + "/" + section);

                if (nodeLs != null && nodeLs.Count > 0)
                {
                    foreach (XmlNode node in nodeLs[0].ChildNodes)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated Name, and that is
                        // rethrown. A section with duplicate names therefore fails as a whole
                        // instead of keeping one entry.
                        result.Add(node.Attributes["Name"].Value, node.Attributes["Value"].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Single-value form of LoadConfigValues: it returns the first matching Name in the first
        /// matching section, and "" for a missing key or any error instead of an exception.
        /// </summary>
        public static string LoadConfigValue(string module, string section, string key)
        {
            string result = "";

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "bin\\" + ConfigurationManager.AppSettings["ModuleConfigFileName"]);
                XmlNodeList nodeLs = xmlDoc.SelectNodes("ModuleConfig/" + module + "/" + section);

                if (nodeLs != null && nodeLs.Count > 0)
                {
                    foreach (XmlNode node in nodeLs[0].ChildNodes)
                    {
                        if (node.Attributes["Name"].Value == key)
                        {
                            result = node.Attributes["Value"].Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Like the three-argument form, but a module may have several sections with the same name,
        /// told apart by a PageModuleGUID attribute.
        /// </summary>
        public static string LoadConfigValue(string module, string section, string key, Guid PageModuleGUID)
        {
            string result = "";

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "bin\\" + ConfigurationManager.AppSettings["ModuleConfigFileName"]);
                XmlNodeList nodeLs = xmlDoc.SelectNodes("ModuleConfig/" + module + "/" + section);

                if (nodeLs != null && nodeLs.Count > 0)
                {
                    // The first section is the fallback, used when PageModuleGUID is Guid.Empty or
                    // when no section carries a matching attribute.
                    XmlNode SelectedNode = nodeLs[0]; //For inherit

                    if (PageModuleGUID != Guid.Empty)
                    {
                        foreach (XmlNode node in nodeLs)
                        {
                            if (node.Attributes.Count > 0 && node.Attributes["PageModuleGUID"] != null)
                            {
                                // The comparison is textual against Guid.ToString(), which gives
                                // the lowercase hyphenated form, so the attribute must be written
                                // that way to match.
                                if (node.Attributes["PageModuleGUID"].Value == PageModuleGUID.ToString())
                                {
                                    SelectedNode = node;
                                    break;
                                }
                            }
                        }
                    }

                    // The key is searched only in the selected section. If it is missing there,
                    // the result is "" even when the fallback section defines it.
                    foreach (XmlNode node in SelectedNode.ChildNodes)
                    {
                        if (node.Attributes["Name"].Value == key)
                        {
                            result = node.Attributes["Value"].Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }

            return result;
        }

        #endregion

        #region Excel Converter
        /// <summary>
        /// Takes row 0 of the first worksheet as column names and each later row as data, storing
        /// every value as a string.
        /// </summary>
        public static DataTable ImportFromExcel(string filename)
        {
            DataTable resultTable = null;

            try
            {
                resultTable = new DataTable();

                Workbook workbook;
                // The stream is closed as soon as the workbook is loaded; FileMode.Open throws if
                // the file does not exist.
                using (FileStream stream = new FileStream(filename, FileMode.Open)) workbook = Workbook.Load(stream);
                Worksheet worksheet = workbook.Worksheets[0];

                for (int colIndex = 0; colIndex <= worksheet.Cells.LastColIndex; colIndex++)
                {
                    // Adds one column per header cell from 0 to LastColIndex. DataTable throws
                    // DuplicateNameException if two headers have the same text.
                    resultTable.Columns.Add(worksheet.Cells.GetRow(0).GetCell(colIndex).Value.ToString());
                }

                // Data starts one row after FirstRowIndex, while the header was read from row 0;
                // the two agree when the sheet's first used row is row 0.
                for (int rowIndex = worksheet.Cells.FirstRowIndex + 1; rowIndex <= worksheet.Cells.LastRowIndex; rowIndex++)
                {
                    Row row = worksheet.Cells.GetRow(rowIndex);

                    DataRow NewRow = resultTable.NewRow();

                    // Cells are placed by their sheet column index, so a data cell beyond the last
                    // header column throws IndexOutOfRangeException. A null cell value becomes "".
                    for (int colIndex = row.FirstColIndex; colIndex <= row.LastColIndex; colIndex++)
                    {
                        Cell cell = row.GetCell(colIndex);

                        NewRow[colIndex] = cell.Value != null ? cell.Value.ToString() : string.Empty;
                    }

                    resultTable.Rows.Add(NewRow);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultTable;
        }

        #endregion

        #region HtmlParser
        /// <summary>
        /// Downloads the page and returns the HTML of the first element whose class attribute
        /// equals ListWrapperTagClass exactly. A failure and a page with no match both return "".
        /// </summary>
        public static string GetListHtml(string URL, string ListWrapperTag, string ListWrapperTagID, string ListWrapperTagClass, string ListItemWrapperTag, string ListItemWrapperID, string ListItemWrapperClass)
        {
            string result = string.Empty;
            try
            {
                string html = string.Empty;
                HttpWebRequest request = WebRequest.Create(URL) as HttpWebRequest;
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                StreamReader strReader = new StreamReader(response.GetResponseStream());
                // ReadToEnd consumes the rest of the stream, so this loop body runs at most once;
                // an empty response leaves html as "".
                while (strReader.Peek() > 0)
                {
                    html = html + strReader.ReadToEnd();
                }
                // Closing the response releases the connection; the text is already held in html
                // at this point.
                response.Close();

                Winista.Text.HtmlParser.Parser parser = Winista.Text.HtmlParser.Parser.CreateParser(html, "utf-8");
                Type filterClass = null;
                // Only "div" maps to a parser node type here; for any other tag name, filterClass
                // stays null.
                switch (ListWrapperTag.ToLower())
                {
                    case "div":
                        filterClass = typeof(Div);
                        break;
                    default:
                        break;
                }
                NodeFilter filter = new NodeClassFilter(filterClass);
                NodeList nodeList = parser.Parse(filter);

                for (int i = 0; i < nodeList.Count; i++)
                {
                    Winista.Text.HtmlParser.INode currentNode = nodeList[i];

                    Winista.Text.HtmlParser.ITag currentTag = currentNode as Winista.Text.HtmlParser.ITag;
                    if (currentTag != null)
                    {
                        // The whole class attribute value is compared, so an element with several
                        // classes, such as "list wide", does not match "list".
                        string value = currentTag.GetAttribute("Class");
                        if (value == ListWrapperTagClass)
                        {
                            result = result + currentNode.ToHtml();
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Every h1 found by the wrapper filter becomes one ProductObject, and its linked detail
        /// page is downloaded and parsed. Each h1 that has children therefore costs one HTTP
        /// request.
        /// </summary>
        public static IList<ProductObject> GetProductFromHtml(string html, string wrapperTag, string wrapperTagID, string wrapperTagClass)
        {
            try
            {
                IList<ProductObject> products = new List<ProductObject>();
                Winista.Text.HtmlParser.Parser parser = Winista.Text.HtmlParser.Parser.CreateParser(html, "utf-8");
                Type filterClass = null;
                // Only "div" and "h1" map to node types, and products are built only from tags
                // named h1, so a "div" filter returns an empty list.
                switch (wrapperTag.ToLower())
                {
                    case "div":
                        filterClass = typeof(Div);
                        break;
                    case "h1":
                        filterClass = typeof(HeadingTag);
                        break;
                    default:
                        break;
                }
                NodeFilter filter = new NodeClassFilter(filterClass);
                NodeList nodeList = parser.Parse(filter);
                ProductObject product = null;
                for (int i = 0; i < nodeList.Count; i++)
                {
                    Winista.Text.HtmlParser.ITag currentTag = nodeList[i] as Winista.Text.HtmlParser.ITag;
                    Winista.Text.HtmlParser.INode currentNode = nodeList[i];
                    if (currentTag != null)
                    {
                        string title = string.Empty;
                        if (currentTag.TagName.ToLower() == "h1")
                        {
                            title = currentNode.ToPlainTextString();
                            string detailLink = string.Empty, smlImgLink = string.Empty, bigImgLink = string.Empty,
                                barcode = string.Empty, shortDesc = string.Empty, fullDesc = string.Empty, price = string.Empty;
                            // An h1 without children still produces a product, with only its title
                            // set.
                            if (currentTag.Children.Count > 0)
                            {
                                // The heading's first child is taken as the link. Its href loses
                                // its first character, and the remainder is appended to the fixed
                                // shop base address.
                                Winista.Text.HtmlParser.ITag itag = currentTag.Children[0] as Winista.Text.HtmlParser.ITag;
                                if (itag != null)
                                {
                                    detailLink = itag.GetAttribute("href");
                                    detailLink = "http://www.shop.example" + detailLink.Substring(1);
                                }

                                HttpWebRequest request = WebRequest.Create(detailLink) as HttpWebRequest;
                                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                                StreamReader reader = new StreamReader(response.GetResponseStream());
                                string strHtml = reader.ReadToEnd();
                                response.Close();

                                #region parse content
                                Winista.Text.HtmlParser.Parser detailParser = Winista.Text.HtmlParser.Parser.CreateParser(strHtml, "utf-8");
                                NodeFilter detailFilter = new NodeClassFilter(typeof(Div));
                                NodeList detailNodeList = detailParser.Parse(detailFilter);
                                for (int j = 0; j < detailNodeList.Count; j++)
                                {
                                    Winista.Text.HtmlParser.INode detailNode = detailNodeList[j];
                                    Winista.Text.HtmlParser.ITag detailTag = detailNodeList[j] as Winista.Text.HtmlParser.ITag;
                                    // Only divs with class GoodsInfoWarp trigger the three
                                    // extractions below, and each extraction re-parses the whole
                                    // detail page, not just that div.
                                    if (detailTag.GetAttribute("class") == "GoodsInfoWarp")
                                    {
                                        #region get the img
                                        string productID = string.Empty;
                                        Winista.Text.HtmlParser.Parser inputParaser = Winista.Text.HtmlParser.Parser.CreateParser(strHtml, "utf-8");
                                        NodeList inputList = inputParaser.Parse(new NodeClassFilter(typeof(InputTag)));
                                        // Image links come from the input with id FORM_GOODS_ID:
                                        // its value is put into fixed small and big image paths
                                        // with a .jpg suffix. If several such inputs exist, the
                                        // last one wins.
                                        for (int k = 0; k < inputList.Count; k++)
                                        {
                                            Winista.Text.HtmlParser.INode inputNode = inputList[k];
                                            Winista.Text.HtmlParser.ITag inputTag = inputList[k] as Winista.Text.HtmlParser.ITag;
                                            if (inputTag != null)
                                            {
                                                if (inputTag.GetAttribute("id") == "FORM_GOODS_ID")
                                                {
                                                    productID = inputTag.GetAttribute("value");
                                                    smlImgLink = "http://www.shop.example/syssite/home/shop/1/pictures/productsimg/small/" + productID + ".jpg";
                                                    bigImgLink = "http://www.shop.example/syssite/home/shop/1/pictures/productsimg/big/" + productID + ".jpg";
                                                }
                                            }
                                        }

                                        #endregion
                                        #region get description
                                        Winista.Text.HtmlParser.Parser descParser = Winista.Text.HtmlParser.Parser.CreateParser(strHtml, "utf-8");
                                        NodeList descList = descParser.Parse(new NodeClassFilter(typeof(HeadingTag)));
                                        // Only the first heading on the page is examined, and only
                                        // if it is an h2. Its second following sibling is then
                                        // parsed for table header cells.
                                        if (descList.Count > 0)
                                        {
                                            Winista.Text.HtmlParser.INode node = descList[0];
                                            Winista.Text.HtmlParser.ITag tag = descList[0] as Winista.Text.HtmlParser.ITag;
                                            if (tag != null)
                                            {
                                                if (tag.TagName.ToLower() == "h2")
                                                {
                                                    string html2 = node.NextSibling.NextSibling.ToHtml();

                                                    Winista.Text.HtmlParser.Parser descParser2 = Winista.Text.HtmlParser.Parser.CreateParser(html2, "utf-8");
                                                    NodeList descList2 = descParser2.Parse(new NodeClassFilter(typeof(TableHeader)));
                                                    for (int j2 = 0; j2 < descList2.Count; j2++)
                                                    {
                                                        Winista.Text.HtmlParser.INode node2 = descList2[j2];
                                                        Winista.Text.HtmlParser.ITag tag2 = descList2[j2] as Winista.Text.HtmlParser.ITag;
                                                        if (tag2 != null)
                                                        {
                                                            // Each field keeps the first value found. A header
                                                            // whose trimmed text equals the label, ending in a
                                                            // full-width colon, sets the field from the header's
                                                            // second following sibling; once a field is
                                                            // non-empty, it is not overwritten.
                                                            if (barcode == string.Empty) barcode = tag2.ToPlainTextString().Trim() == "Item：" ? node2.NextSibling.NextSibling.ToPlainTextString().Trim() : string.Empty;
                                                            if (shortDesc == string.Empty) shortDesc = tag2.ToPlainTextString().Trim() == "Features：" ? node2.NextSibling.NextSibling.ToPlainTextString().Trim() : string.Empty;
                                                            if (price == string.Empty) price = tag2.ToPlainTextString().Trim() == "Price：" ? node2.NextSibling.NextSibling.ToPlainTextString().Trim() : string.Empty;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        #endregion
                                        #region product details
                                        Winista.Text.HtmlParser.Parser passParser = Winista.Text.HtmlParser.Parser.CreateParser(strHtml, "utf-8");
                                        NodeList passList = passParser.Parse(new NodeClassFilter(typeof(Div)));
                                        // The full description is the inner HTML of the first div
                                        // with class GoodsDetailsWarp on the detail page.
                                        for (int j2 = 0; j2 < passList.Count; j2++)
                                        {
                                            Winista.Text.HtmlParser.INode node2 = passList[j2];
                                            Winista.Text.HtmlParser.ITag tag2 = passList[j2] as Winista.Text.HtmlParser.ITag;
                                            if (tag2 != null)
                                            {
                                                if (tag2.GetAttribute("class") == "GoodsDetailsWarp")
                                                {
                                                    fullDesc = node2.Children.ToHtml();
                                                    break;
                                                }
                                            }
                                        }

                                        #endregion
                                    }
                                }
                                #endregion
                            }
                            // Fields not found on the detail page stay "", and Price holds the raw
                            // page text, not a number.
                            product = new ProductObject()
                            {
                                Title = title,
                                DetailLink = detailLink,
                                SmlImgLink = smlImgLink,
                                BigImgLink = bigImgLink,
                                Barcode = barcode,
                                ShortDesc = shortDesc,
                                Price = price,
                                FullDesc = fullDesc
                            };
                            products.Add(product);
                        }
                    }
                }
                return products;
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed download or a missing sibling node, aborts the
                // whole scrape, and products already built are not returned.
                throw ex;
            }
        }

        #endregion

        #region write to log
        /// <summary>
        /// Appends an entry to log.txt under the UploadFilePath site setting. It relies on
        /// HttpContext.Current, so it throws when called outside a web request.
        /// </summary>
        public static void WriteToLog(string error)
        {
            try
            {
                string path = System.Web.HttpContext.Current.Server.MapPath(LoadSiteConfigValue("UploadFilePath") + "/log.txt");
                FileInfo fi = new FileInfo(path);
                // Once log.txt exceeds 1 MB it is left unchanged, and entries go to a file named
                // with the current date. A new dated file starts each day, and that file has no
                // size check.
                if (fi.Exists && fi.Length > 1048576) //1MB = 1048576 bytes
                    path = path.Replace("log.txt", "log" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                StreamWriter sw = new StreamWriter(path, true);
                // The header uses DateTime.Now in the current culture's format. No newline is
                // added after the message, so the next entry's "---" follows on the same line
                // unless error ends with one.
                error = "---" + DateTime.Now + "---\n" + error;
                sw.Write(error);
                sw.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
