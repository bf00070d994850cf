/*
 * Exercises the static Util helpers against real files, a local HTTP server, the test SMTP log and
 * the hosted ASP.NET domain from SiteTest. Images, spreadsheets and PDFs are written to a shared
 * cms-tests folder under the system temp path and read back to check sizes, pixels, cells and
 * text. The shop-page test routes web requests through LocalWebServer by swapping the default
 * proxy, and restores it in a finally block. Building a UtilTests instance runs SiteTest's static
 * constructor first, which gives the domain's base path its trailing separator before Util reads
 * any settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using OblaTro.Util;
using Xunit;

namespace CMS.Tests
{
    public class UtilTests : SiteTest
    {
        private static string Temp(string name)
        {
            // The folder is created on every call, and this does nothing if it already exists.
            // Files with the same name are shared between tests and overwritten.
            string dir = Path.Combine(Path.GetTempPath(), "cms-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        private static Size ThumbnailSize(string source, int width, int height, string mode)
        {
            string thumb = Temp(mode + ".png");
            // Deleting first means a MakeThumbnail that writes nothing cannot leave an old file to
            // be measured. The using on the next line disposes the image, because Image.FromFile
            // keeps the file locked until then.
            File.Delete(thumb);
            Util.MakeThumbnail(source, thumb, width, height, mode);
            using (Image image = Image.FromFile(thumb)) return image.Size;
        }

        [Fact]
        public void MakeThumbnailSizesEachMode()
        {
            string source = Temp("source.png");
            // The source is 1000x500 with only its left 500x500 filled red; the rest stays
            // transparent, which the Cut pixel check relies on.
            using (Bitmap bitmap = new Bitmap(1000, 500))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.FillRectangle(Brushes.Red, 0, 0, 500, 500);
                bitmap.Save(source, System.Drawing.Imaging.ImageFormat.Png);
            }
            // The ratios are 1000/200 = 5 and 500/200 = 2.5. Width overflows more, so width
            // becomes 200 and height 500 × 200 / 1000 = 100.
            Assert.Equal(new Size(200, 100), ThumbnailSize(source, 200, 200, "Auto"));
            // Auto fits the box by the side that overflows it more, also when the two ratios share an integer part.
            using (Bitmap tall = new Bitmap(450, 500)) tall.Save(Temp("tall.png"), System.Drawing.Imaging.ImageFormat.Png);
            // The ratios are 450/200 = 2.25 and 500/200 = 2.5, both with integer part 2. Height
            // overflows more, so height becomes 200 and width 450 × 200 / 500 = 180.
            Assert.Equal(new Size(180, 200), ThumbnailSize(Temp("tall.png"), 200, 200, "Auto"));
            using (Bitmap wide = new Bitmap(640, 480)) wide.Save(Temp("wide.png"), System.Drawing.Imaging.ImageFormat.Png);
            // The ratios are 640/200 = 3.2 and 480/200 = 2.4, so width becomes 200 and height 480
            // × 200 / 640 = 150.
            Assert.Equal(new Size(200, 150), ThumbnailSize(Temp("wide.png"), 200, 200, "Auto"));
            // HW takes the box exactly and ignores the source's aspect.
            Assert.Equal(new Size(200, 200), ThumbnailSize(source, 200, 200, "HW"));
            // W fixes the width at 300 and scales the height to 500 × 300 / 1000 = 150; the 999
            // has no effect.
            Assert.Equal(new Size(300, 150), ThumbnailSize(source, 300, 999, "W"));
            // H fixes the height at 50 and scales the width to 1000 × 50 / 500 = 100; the 999 has
            // no effect.
            Assert.Equal(new Size(100, 50), ThumbnailSize(source, 999, 50, "H"));
            // Cut and Cut2 both fill the whole box given.
            Assert.Equal(new Size(200, 200), ThumbnailSize(source, 200, 200, "Cut"));
            Assert.Equal(new Size(100, 100), ThumbnailSize(source, 100, 100, "Cut2"));
            // Cut.png was written by the "Cut" call above, because ThumbnailSize names its output
            // after the mode.
            using (Bitmap cut = new Bitmap(Temp("Cut.png")))
            {
                // The cut keeps the centre of the source: its left half is red, its right half clear.
                Assert.Equal(Color.Red.ToArgb(), cut.GetPixel(50, 100).ToArgb());
                // Alpha 0 means transparent. If the source is scaled to height 200 (400x200) and
                // the middle 200 columns are kept, the red part covers crop columns 0 to 99, so x
                // = 50 is red and x = 150 is clear.
                Assert.Equal(0, cut.GetPixel(150, 100).A);
            }

            string missing = Temp("no-thumbnail.png");
            // A missing source is a failure the caller sees, and no thumbnail is written.
            Assert.ThrowsAny<Exception>(() => Util.MakeThumbnail(Temp("missing.png"), missing, 10, 10, "HW"));
            // This check confirms that no partial file was written before the failure.
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void SendEmailReachesTheSmtpServer()
        {
            // A fresh GUID in the subject lets WaitFor find this message among earlier mail in the
            // shared log.
            string subject = "Hello " + Guid.NewGuid();
            Assert.True(Util.SendEmail("owner@example.org", "visitor@example.org", "Visitor", subject, "<p>Body text</p>", null, true));
            // WaitFor polls up to 50 times at 100 ms intervals, about five seconds, and returns
            // the log from the last message marker before the subject.
            Assert.Contains("<p>Body text</p>", SmtpLog.WaitFor(subject));
        }

        [Fact]
        public void ConvertByTypeName()
        {
            // The first argument names the conversion. The result comes back boxed, so
            // Assert.Equal compares it by value with the typed expectation.
            Assert.Equal(new DateTime(2024, 2, 29), Util.Convert("ToDateTime", "2024-02-29"));
            Guid id = Guid.NewGuid();
            Assert.Equal(id, Util.Convert("ToGUID", id.ToString()));
            Assert.Equal(true, Util.Convert("ToBoolean", "True"));
            // An unknown conversion name throws rather than returning a value.
            Assert.Throws<InvalidOperationException>(() => Util.Convert("NoSuchConversion", "1"));
        }

        [Fact]
        public void GstValuesFromTheRateSetting()
        {
            // GSTRate is 0.125: ValueInclGST rounds half away from zero, GetGSTValue to even.
            Assert.Equal(1.13m, Util.ValueInclGST(1.00m));
            // 1.00 × 0.125 = 0.125, exactly halfway, and rounding to even gives 0.12. 1.00 × 1.125
            // = 1.125 rounds away from zero to 1.13, while 100 × 1.125 = 112.5 needs no rounding.
            Assert.Equal(0.12m, Util.GetGSTValue(1.00m));
            Assert.Equal(112.50m, Util.ValueInclGST(100m));
        }

        [Fact]
        public void SiteAndModuleSettings()
        {
            IDictionary<string, string> site = Util.AddAllSiteConfigValues();
            Assert.Equal("Test site", site["SiteName"]);
            Assert.Equal("Test site", Util.LoadSiteConfigValue("SiteName"));
            // A missing key gives an empty string, not null or an exception.
            Assert.Equal("", Util.LoadSiteConfigValue("NoSuchKey"));

            Assert.Equal("5", Util.LoadConfigValues("NewsList", "PageModule")["PageSize"]);
            // An unknown module gives an empty dictionary, not an exception.
            Assert.Empty(Util.LoadConfigValues("NoModule", "PageModule"));
            Assert.Equal("5", Util.LoadConfigValue("NewsList", "PageModule", "PageSize"));
            Assert.Equal("", Util.LoadConfigValue("NewsList", "PageModule", "NoSuchKey"));
            // An id with its own stored value overrides the module's setting. An unknown id or
            // Guid.Empty falls back to the module value, 5.
            Assert.Equal("2", Util.LoadConfigValue("NewsList", "PageModule", "PageSize", new Guid("6f1c1a52-3b6e-4f44-9d0a-5d2e0d3c7a10")));
            Assert.Equal("5", Util.LoadConfigValue("NewsList", "PageModule", "PageSize", Guid.NewGuid()));
            Assert.Equal("5", Util.LoadConfigValue("NewsList", "PageModule", "PageSize", Guid.Empty));
        }

        [Fact]
        public void ImportFromExcelReadsTheFirstSheet()
        {
            // The workbook is built by hand as a minimal spreadsheet zip: content types, package
            // and workbook relationships, and one sheet using inline strings.
            string file = Temp("import.xlsx");
            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                Action<string, string> add = (name, text) =>
                {
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
                };
                add("[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                add("_rels/.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                add("xl/workbook.xml", "<?xml version=\"1.0\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                add("xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                // Row 1 supplies the column names. Row 3 has no A cell, so its Code stays empty
                // while Name is still read.
                add("xl/worksheets/sheet1.xml", "<?xml version=\"1.0\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" +
                    "<row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>Code</t></is></c><c r=\"B1\" t=\"inlineStr\"><is><t>Name</t></is></c></row>" +
                    "<row r=\"2\"><c r=\"A2\"><v>42</v></c><c r=\"B2\" t=\"inlineStr\"><is><t>Lamp</t></is></c></row>" +
                    "<row r=\"3\"><c r=\"B3\" t=\"inlineStr\"><is><t>Chair</t></is></c></row></sheetData></worksheet>");
            }
            DataTable table = Util.ImportFromExcel(file);
            Assert.Equal(new[] { "Code", "Name" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The header row becomes the columns rather than a data row, which leaves two rows.
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("42", table.Rows[0]["Code"]);
            Assert.Equal("Lamp", table.Rows[0]["Name"]);
            Assert.Equal("Chair", table.Rows[1]["Name"]);

            // A file that is no spreadsheet fails, and is not left open.
            string broken = Temp("broken.xlsx");
            File.WriteAllText(broken, "not a spreadsheet");
            Assert.ThrowsAny<Exception>(() => Util.ImportFromExcel(broken));
            // Opening with FileShare.None succeeds only if ImportFromExcel released its handle
            // after throwing; otherwise this line throws an IOException.
            using (new FileStream(broken, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ListAndProductsFromShopPages()
        {
            using (LocalWebServer server = new LocalWebServer())
            {
                // The list sits in the second div, whose class is "items list"; the first div is
                // there so a match on the first div would fail.
                server.Pages["/list"] = "<html><body><div class=\"menu\">x</div><div class=\"items list\">" +
                    string.Concat(new[] { "Desk", "Floor", "Wall" }.Select(lamp => "<h1><a href=\"./goods.php?id=7\">" + lamp + " lamp</a></h1>")) + "</div></body></html>";
                server.Pages["/goods.php?id=7"] = "<html><body><div class=\"GoodsInfoWarp\"><input type=\"hidden\" id=\"FORM_GOODS_ID\" value=\"7\" />" +
                    "<h2>Spec</h2>\n<table><tr><th>Item：</th> <td>B-007</td></tr><tr><th>Features：</th> <td>Bright</td></tr><tr><th>Price：</th> <td>$12</td></tr></table></div>" +
                    "<div class=\"GoodsDetailsWarp\"><p>Full text</p></div></body></html>";
                IWebProxy previous = WebRequest.DefaultWebProxy;
                // Making the local server the default proxy sends every WebRequest through it,
                // including requests to the shop host the code names. The server reduces those
                // absolute addresses to path and query.
                WebRequest.DefaultWebProxy = new WebProxy(server.Url);
                try
                {
                    // Each call closes its response: a third open one to the same server would wait for a free connection.
                    string list = "";
                    for (int i = 0; i < 5; i++)
                    {
                        list = Util.GetListHtml(server.Url + "/list", "div", "", "items list", "h1", "", "");
                        Assert.StartsWith("<div class=\"items list\">", list);
                    }
                    // A class that is not on the page and a 404 page both give an empty string.
                    Assert.Equal("", Util.GetListHtml(server.Url + "/list", "div", "", "none", "h1", "", ""));
                    Assert.Equal("", Util.GetListHtml(server.Url + "/missing", "div", "", "items list", "h1", "", ""));

                    // Barcode, price and the descriptions come from the product page, so each
                    // product's link is fetched. The relative ./goods.php?id=7 resolves to the
                    // shop host, and the proxy serves that page from /goods.php?id=7.
                    IList<ProductObject> products = Util.GetProductFromHtml(list, "h1", "", "");
                    Assert.Equal(new[] { "Desk lamp", "Floor lamp", "Wall lamp" }, products.Select(p => p.Title));
                    ProductObject product = products[0];
                    Assert.Equal("http://www.shop.example/goods.php?id=7", product.DetailLink);
                    // Both image links end with the product id 7.
                    Assert.EndsWith("/small/7.jpg", product.SmlImgLink);
                    Assert.EndsWith("/big/7.jpg", product.BigImgLink);
                    Assert.Equal("B-007", product.Barcode);
                    Assert.Equal("Bright", product.ShortDesc);
                    Assert.Equal("$12", product.Price);
                    Assert.Equal("<p>Full text</p>", product.FullDesc);
                }
                finally
                {
                    WebRequest.DefaultWebProxy = previous;
                }
            }
        }

        [Fact]
        public void GeneratePdfOfALocalPage()
        {
            using (LocalWebServer server = new LocalWebServer())
            {
                // With 150 paragraphs the output spills over several pages; the /Count 3 check
                // expects three.
                server.Pages["/page"] = "<html><body><h1>Price list</h1>" + string.Concat(Enumerable.Range(1, 150).Select(i => "<p>Line " + i + "</p>")) + "</body></html>";
                string pdf = Temp("page.pdf");
                Util.GeneratePDF(server.Url + "/page", true, 600, true, pdf);
                // ISO-8859-1 maps each byte to one character, so the file's raw operators can be
                // searched as text whatever bytes it contains.
                string text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pdf));
                Assert.StartsWith("%PDF-", text);
                Assert.Contains("(Price list) Tj", text);
                Assert.Contains("(Line 150) Tj", text);
                Assert.Contains("/Count 3", text);
            }
        }

        [Fact]
        public void WriteToLogUnderTheUploadFolder()
        {
            // The log sits under Uploads in the test's base directory. Deleting it first means the
            // assertions only see this test's two entries.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.Delete(log);
            // Each Write runs inside the hosted domain, and the file is read back from this domain
            // afterwards.
            LogWriter writer = Hosted<LogWriter>();
            writer.Write("first error");
            writer.Write("second error");
            string text = File.ReadAllText(log);
            Assert.Contains("---\nfirst error", text);
            // Each entry is preceded by "---" and a newline, and the second entry ends the file.
            Assert.EndsWith("---\nsecond error", text);
        }

        public class LogWriter : MarshalByRefObject
        {
            public void Write(string error)
            {
                // Each call sets a new HttpContext built from a SimpleWorkerRequest, so
                // HttpContext.Current is set when WriteToLog runs in the hosted domain.
                HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("default.aspx", "", new StringWriter()));
                Util.WriteToLog(error);
            }
        }
    }
}
