/*
 * Provides static helpers and HtmlHelper extensions that Razor/MVC views call to render a category
 * menu tree, category drop-down lists and PNG captcha images, and to test the current request path
 * against admin, homepage and category names. Category data comes from an ISitemapManager resolved
 * through StructureMap on each call, and the tree and list builders recurse through each
 * category's SubCats. Captcha codes are kept in a process-wide dictionary shared by all requests
 * and also in the caller's session, so the image must be generated before any check against either
 * store. Most extension overloads only forward to the plain static method of the same name.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Web.UI;
using OblaTro.Models.Entities.Sitemap;
using StructureMap;
using OblaTro.Models.Interface.ServiceInterface;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using OblaTro.Util;
using System.Security.Cryptography;

namespace CMSWebUI.Helpers
{
    [HandleError]
    public static class WebUIHelper
    {
        /// <summary>
        /// Guards the one-time creation of the captcha dictionary across concurrent requests.
        /// </summary>
        private static object lockObj = new object();

        #region Multiple Language Support

        public static bool IsMultipleLanguageEnabled()
        {
            // Multiple languages count as enabled only when the site config value is exactly "1";
            // any other text, such as "true", counts as disabled.
            return CMS.MvcApplication.SiteConfigList["EnableMultipleLang"].Equals("1");
        }

        #endregion


        #region Captcha Session Manager

        /// <summary>
        /// Maps a caller-chosen key to the latest captcha code. It is created lazily and lives for
        /// the whole application, not per session.
        /// </summary>
        private static Dictionary<string, string> _captchaSessions = null;
        public static Dictionary<string, string> CaptchaSessions
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the dictionary
                // exists, and the inner test stops a second thread that waited on the lock from
                // replacing a dictionary another thread just created.
                if (_captchaSessions == null)
                {
                    lock (lockObj)
                    {

                        if (_captchaSessions == null)
                        {
                            _captchaSessions = new Dictionary<string, string>();
                        }
                    }
                }
                return _captchaSessions;
            }
        }

        /// <summary>
        /// Returns a value in 0..maxValue-1 from four cryptographically random bytes read as an
        /// unsigned 32-bit number and reduced modulo maxValue. Example: with maxValue 29, a raw
        /// value of 100 gives 100 % 29 = 13. maxValue must be positive, since zero would divide by
        /// zero.
        /// </summary>
        private static int SecureNext(int maxValue)
        {
            byte[] buffer = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// Generate captcha and captcha session
        /// </summary>
        /// <param name="key"></param>
        public static void GenerateCaptchaSession(string key)
        {
            
            try
            {
                // A null key passes this test and is only rejected later by the dictionary calls.
                if (key == string.Empty)
                    throw new Exception("Key can not be empty");
                // This Random instance sets the code length and scatters the noise pixels. The
                // code characters themselves come from SecureNext.
                Random r = new Random();
                // The upper bound of Next is exclusive, so Next(4, 5) returns 4 and every code has
                // four characters.
                int wordLength = r.Next(4, 5);
                // The 29-character alphabet that SecureNext indexes into, so each character of the
                // code is one of these.
                char[] letters = "3456789ABCDEFGHJKMNPQRSTUVWXY".ToCharArray();

                var sb = new StringBuilder();

                for (int i = 0; i < wordLength; i++)
                {
                    sb.Append(letters[SecureNext(letters.Length)]);
                }
                string captcha  = sb.ToString();
                // Reading the CaptchaSessions property creates the dictionary if needed and never
                // yields null, so _captchaSessions is set before it is locked below.
                if (CaptchaSessions == null)
                    _captchaSessions = CaptchaSessions;

                // A repeated key replaces the earlier code, so only the most recent image for a
                // key can be matched.
                // Requests come on many threads at once, so the shared dictionary is changed under
                // its lock.
                lock (_captchaSessions)
                {
                    if (_captchaSessions.ContainsKey(key))
                        _captchaSessions[key] = captcha;
                    else
                        _captchaSessions.Add(key, captcha);
                }

                // The same code is also stored in the current user's session under the "Capatcha_"
                // prefix, so a checker can read either store. This needs an HTTP context that has
                // session state.
                HttpContext.Current.Session["Capatcha_" + key] = captcha;

                // The text is measured on a throwaway 10x10 bitmap first, because the real
                // bitmap's size has to be known before it can be created.
                Size bbox = Size.Empty;
                Font font = new Font("MS Sans Serif", 14, FontStyle.Bold);
                using (Bitmap mybit = new Bitmap(10, 10))
                using (Graphics g = Graphics.FromImage(mybit))
                {

                    SizeF aboutsize = g.MeasureString(captcha, font, 10000);
                    // Adds 8 pixels of margin to each measured dimension, truncated to whole
                    // pixels. Example: a measured size of 52.6 x 21.3 gives a 60 x 29 image.
                    bbox = new Size((int)aboutsize.Width + 8, (int)aboutsize.Height + 8);


                }
                using (Bitmap mybitim = new Bitmap(bbox.Width, bbox.Height))
                {
                    using (Graphics gh = Graphics.FromImage(mybitim))
                    {
                        gh.Clear(Color.White);
                        using (StringFormat StrF = new StringFormat())
                        {
                            StrF.Alignment = StringAlignment.Near;
                            StrF.LineAlignment = StringAlignment.Center;
                            StrF.FormatFlags = StringFormatFlags.NoWrap;
                            // The code is drawn in black on the white background, left-aligned and
                            // centred vertically within the full image rectangle, and kept on one
                            // line.
                            gh.DrawString(captcha, font, Brushes.Black, new RectangleF(0, 0, bbox.Width, bbox.Height), StrF);
                        }
                    }
                    // Noise covers about 30% of the pixel count, using integer division. Example:
                    // 60 x 29 = 1740 pixels, and 1740 * 30 / 100 = 522 random pixels. Pixels can
                    // be hit more than once, so fewer distinct pixels may change.
                    int noofpix = bbox.Width * bbox.Height * 30 / 100;
                    for (int i = 0; i < noofpix; i++)
                    {
                        int xpix = r.Next(bbox.Width);
                        int ypix = r.Next(bbox.Height);
                        // Next(255) returns 0..254 for each colour channel.
                        int cr = r.Next(255);
                        int cg = r.Next(255);
                        int cb = r.Next(255);
                        Color penclr = Color.FromArgb(cr, cg, cb);
                        mybitim.SetPixel(xpix, ypix, penclr);

                    }
                    MemoryStream mstr = new MemoryStream();
                    mybitim.Save(mstr, ImageFormat.Png);
                    // The PNG bytes are written straight into the current response with an
                    // image/png content type. The calling action should therefore send nothing
                    // else in its body.
                    HttpContext.Current.Response.ContentType = "image/png";
                    mstr.WriteTo(HttpContext.Current.Response.OutputStream);
                    mstr.Close();
                    mstr.Flush();
                }
                font.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Generate captcha and captcha session
        /// </summary>
        /// <param name="key"></param>
        public static void GenerateCaptchaSession(this HtmlHelper helper, string key)
        {
            
            // Forwards to the static overload. The helper argument is not used.
            GenerateCaptchaSession(key);
        }
        #endregion


        #region IsBackendUser
        /// <summary>
        /// Returns true when the user belongs to any role listed, comma-separated, in the
        /// AdminAccessRoles site setting, checked in listed order until the first match. Role names
        /// are not trimmed, so "Admin, Editor" checks " Editor" with its leading space. Any
        /// exception, such as a missing setting, gives false.
        /// </summary>
        public static bool IsBackEndUser(string Username)
        {
            try
            {
                string[] roles = Util.LoadSiteConfigValue("AdminAccessRoles").Split(',');
                foreach (string role in roles)
                {
                    if (Roles.IsUserInRole(Username, role)) return true;
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static bool IsBackEndUser(this HtmlHelper helper)
        {
            // Uses the name of the signed-in identity. For an anonymous request this name is
            // normally empty, and the role check then decides the result.
            return IsBackEndUser(HttpContext.Current.User.Identity.Name);
        }
        #endregion

        #region Is admin current pages

        /// <summary>
        /// Matches the request path against the given names. Example: "/Admin/Pages/Edit/5" splits
        /// into Admin, Pages, Edit, 5. With three or more segments, segment 1 is compared with
        /// Controller and, unless IsSection is true, segment 2 with ActionName, both
        /// case-insensitively. Segment 0 is not checked in that branch.
        /// </summary>
        public static bool IsCurrentAdminAction(string Controller, string ActionName, bool IsSection)
        {
            var requestPath = HttpContext.Current.Request.Url.LocalPath;
            var path = requestPath.Trim('/');
            string[] routeValues = path.Split('/');
            if (routeValues.Length >= 3)
            {
                string colName = routeValues[1];
                string actName = routeValues[2];
                if (IsSection)
                {
                    if (colName.ToLower().Equals(Controller.ToLower()))
                        return true;
                    else
                        return false;
                }
                else
                {
                    if (colName.ToLower().Equals(Controller.ToLower()) && actName.ToLower().Equals(ActionName.ToLower()))
                        return true;
                    else
                        return false;
                }
            }
            else if (routeValues.Length >= 2)
            {
                // With exactly two segments, such as "/Admin/Pages", the first segment must be
                // "Admin" and the second must equal Controller, and both comparisons are
                // case-sensitive.
                if (routeValues[0] == "Admin" && routeValues[1] == Controller)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public static bool IsCurrentAdminAction(this HtmlHelper helper, string Controller, string ActionName, bool IsSection)
        {
            return IsCurrentAdminAction(Controller, ActionName, IsSection);
        }
        #endregion

        
        #region Category URL
        /// <summary>
        /// Builds a path from category names. catName must match a category's Name, because the
        /// first match's Node is read with no null check. Node is a dot-separated list of category
        /// ids. Example: Node "1.4.9" gives "/Root/Sub/Leaf", using each loaded category's Name. An
        /// empty Node yields "".
        /// </summary>
        public static string DispURL(string catName)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            Category category = sitemapManager.LoadCategories().Where(c => c.Name == catName).FirstOrDefault();
            string url = "/";
            string[] parent = category.Node.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in parent)
            {
                int id = Convert.ToInt32(p);
                // Each id is loaded separately, so a path three levels deep costs three extra
                // LoadCategory calls after the full LoadCategories scan.
                url += sitemapManager.LoadCategory(id).Name + "/";
            }
            url = url.TrimEnd('/');

            return url;
        }
		
		 public static string DispURL(string catName, bool WithQuery)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            Category category = sitemapManager.LoadCategories().Where(c => c.Name == catName).FirstOrDefault();
            string url = "/";
            string[] parent = category.Node.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string p in parent)
            {
                int id = Convert.ToInt32(p);
                url += sitemapManager.LoadCategory(id).Name + "/";
            }
            url = url.TrimEnd('/');
            // Uri.Query includes its leading "?" when a query exists, so the current request's
            // query string is carried over as it is, or nothing is added when there is none.
            url += HttpContext.Current.Request.Url.Query;
            return url;
        }
		#endregion

        #region Is Homepage
        public static bool IsHomepage(this HtmlHelper helper, string CategoryName)
        {
            var requestPath = HttpContext.Current.Request.Url.LocalPath;
            var path = requestPath.Trim('/');
            // Takes the last path segment, or the whole trimmed path when there is at most one.
            // Example: "/news/Home" gives "Home", and the site root gives "".
            string actionName = path.Split('/').Length > 1 ?
                   path.Split('/')[path.Split('/').Length - 1]
                   : path;
            string Homepage = Util.LoadSiteConfigValue("HomepageName");
            // True when the last segment equals the HomepageName setting, or when at the site root
            // the given category is the homepage. All comparisons ignore case.
            if ((actionName.ToLower().Equals("") && CategoryName.ToLower().Equals(Homepage.ToLower())) || actionName.ToLower().Equals(Homepage.ToLower()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same test as the extension overload above, for callers without an HtmlHelper.
        /// </summary>
        public static bool IsHomepage(string CategoryName)
        {
            var requestPath = HttpContext.Current.Request.Url.LocalPath;
            var path = requestPath.Trim('/');
            string actionName = path.Split('/').Length > 1 ?
                   path.Split('/')[path.Split('/').Length - 1]
                   : path;
            string Homepage = Util.LoadSiteConfigValue("HomepageName");
            if ((actionName.ToLower().Equals("") && CategoryName.ToLower().Equals(Homepage.ToLower())) || actionName.ToLower().Equals(Homepage.ToLower()))
                return true;
            else
                return false;

        }
        #endregion

        #region IsCurrent Category pages
        public static bool IsCurrentCategory(this HtmlHelper helper, string CategoryName)
        {
            var requestPath = HttpContext.Current.Request.Url.LocalPath;
            var path = requestPath.Trim('/');
            //Handle those category page can be the homepage
            string Homepage = Util.LoadSiteConfigValue("HomepageName");
            if ((path.ToLower().Equals("") && CategoryName.ToLower().Equals(Homepage.ToLower())))
                return true;
            else
            {
                // Substring match on the whole path, ignoring case. Example: "News" also matches
                // "/world-news/item" and any deeper page under a News segment.
                if (path.ToLower().Contains(CategoryName.ToLower()))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Same test as the extension overload above, for callers without an HtmlHelper.
        /// </summary>
        public static bool IsCurrentCategory(string CategoryName)
        {
            var requestPath = HttpContext.Current.Request.Url.LocalPath;
            var path = requestPath.Trim('/');
            //Handle those category page can be the homepage
            string Homepage = Util.LoadSiteConfigValue("HomepageName");
            if ((path.ToLower().Equals("") && CategoryName.ToLower().Equals(Homepage.ToLower())))
                return true;
            else
            {
                if (path.ToLower().Contains(CategoryName.ToLower()))
                    return true;
                else
                    return false;
            }

        }
        #endregion

        #region Categories Sitemap
       


        /// <summary>
        /// Get list of categories with sub and parent mapped and in UL/LI format
        /// </summary>
        /// <returns></returns>
        public static string CategoriesTree()
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = sitemapManager.LoadTopLevelCategories();
            string html = "<ul>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    // Only this overload fills the title attribute, with the HTML-encoded Name.
                    // The other tree overloads leave the title empty. Link text is always the
                    // encoded Desc, and id is "Cat" followed by the category id.
                    html += "<li><a href=\"\" id=\"Cat" + cat.CatID + "\" title=\"" + HttpUtility.HtmlEncode(cat.Name) + "\"><ins></ins>" + HttpUtility.HtmlEncode(cat.Desc) + "</a>";
                    html += CategoryList(cat);
                    html += "</li>";
                }
            }
            html += "</ul>";
            return html;
        }

        /// <summary>
        /// Builds the tree from the given ids in their array order instead of from the top-level
        /// list. An empty array yields "&lt;ul&gt;&lt;/ul&gt;".
        /// </summary>
        public static string CategoriesTree(string Name, int[] CatIDs)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = new List<Category>();
            foreach (int catID in CatIDs)
            {
                // Each id is loaded one at a time. The result is added without a null check, so
                // every id must resolve to a category before its CatID is read.
                cats.Add(sitemapManager.LoadCategory(catID));
            }
            string html = "<ul>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    html += "<li><a href=\"\" id=\"Cat" + cat.CatID + "\" title=\"\"><ins></ins>" + HttpUtility.HtmlEncode(cat.Desc) + "</a>";
                    html += CategoryList(cat);
                    html += "</li>";
                }
            }
            html += "</ul>";
            return html;
        }

        /// <summary>
        /// Builds a tree rooted at one category. The list always holds exactly that one entry.
        /// </summary>
        public static string CategoriesTree(string Name, string className, int CatID)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = new List<Category>();
            cats.Add(sitemapManager.LoadCategory(CatID));

            string html = "<ul>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    html += "<li><a href=\"\" id=\"Cat" + cat.CatID + "\" title=\"\"><ins></ins>" + HttpUtility.HtmlEncode(cat.Desc) + "</a>";
                    html += CategoryList(cat);
                    html += "</li>";
                }
            }
            html += "</ul>";
            return html;
        }

        public static string CategoriesTree(this HtmlHelper helper, string Name, string className)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = sitemapManager.LoadTopLevelCategories();
            string html = "<ul>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    html += "<li><a href=\"\" id=\"Cat" + cat.CatID + "\" title=\"\"><ins></ins>" + HttpUtility.HtmlEncode(cat.Desc) + "</a>";
                    html += CategoryList(cat);
                    html += "</li>";
                }
            }
            html += "</ul>";
            return html;
        }

        public static string CategoriesTree(this HtmlHelper helper, string Name, string className, int CatID)
        {
            return CategoriesTree(Name, className, CatID);
        }

        /// <summary>
        /// Get and child category under a top level category.
        /// </summary>
        /// <param name="cat"></param>
        /// <returns></returns>
        private static string CategoryList(Category cat)
        {
            // Returns "" for a leaf, so a leaf's li element contains no empty nested ul.
            string html = "";
            // Removes the category from its own SubCats before recursing. This keeps a
            // self-reference from recursing without end, but it also changes the loaded category
            // object for any later reader.
            cat.SubCats.Remove(cat);
            if (cat.SubCats.Count > 0)
            {
                html = "<ul>";
                foreach (Category c in cat.SubCats)
                {
                    html += "<li><a href=\"\" id=\"Cat" + c.CatID + "\" title=\"\"><ins></ins>" + HttpUtility.HtmlEncode(c.Desc) + "</a>";
                    html += CategoryList(c);
                    html += "</li>";
                }
                html += "</ul>";
            }
            return html;
        }
        #endregion

        #region Categories DropDownList
        /// <summary>
        /// Get list of categories with sub and parent mapped and in DropdownList format
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="className"></param>
        /// <param name="SelectedID"></param>
        /// <returns></returns>
        public static string CategoriesDropDownList(string Name, string className, int SelectedID)
        {
            // Starts with a "--Select--" option that has an empty value. Top-level entries show
            // Desc, and their descendants follow each one directly in depth-first order.
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = sitemapManager.LoadTopLevelCategories();
            string html = "<select id=\"" + Name + "\" class=\"" + className + "\" name=\"" + Name + "\"><option value=\"\">--Select--</option>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    // The top level and the recursive children share SelectedID, so a match at any
                    // depth is marked selected.
                    if (SelectedID.Equals(cat.CatID))
                        html += "<option value=\"" + cat.CatID + "\" selected=\"selected\">" + HttpUtility.HtmlEncode(cat.Desc) + "</option>";
                    else
                        html += "<option value=\"" + cat.CatID + "\">" + HttpUtility.HtmlEncode(cat.Desc) + "</option>";
                    html += CategoryListDropDownList(cat, SelectedID);
                }
            }
            html += "</select>";
            return html;
        }

        public static string CategoriesDropDownList(string Name, string className, int SelectedID, int BindCatID)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = new List<Category>();
            // Lists one category and all its descendants, with a single LoadCategory call.
            cats.Add(sitemapManager.LoadCategory(BindCatID));


            string html = "<select id=\"" + Name + "\" class=\"" + className + "\" name=\"" + Name + "\"><option value=\"\">--Select--</option>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    if (SelectedID.Equals(cat.CatID))
                        html += "<option value=\"" + cat.CatID + "\" selected=\"selected\">" + HttpUtility.HtmlEncode(cat.Desc) + "</option>";
                    else
                        html += "<option value=\"" + cat.CatID + "\">" + HttpUtility.HtmlEncode(cat.Desc) + "</option>";
                    html += CategoryListDropDownList(cat, SelectedID);
                }
            }
            html += "</select>";
            return html;
        }
        public static string CategoriesDropDownList(string Name, string className, int[] BindCatIDs)
        {
            ISitemapManager sitemapManager = ObjectFactory.GetInstance<ISitemapManager>();
            IList<Category> cats = new List<Category>();
            foreach (int catID in BindCatIDs)
            {
                cats.Add(sitemapManager.LoadCategory(catID));
            }

            string html = "<select id=\"" + Name + "\" class=\"" + className + "\" name=\"" + Name + "\"><option value=\"\">--Select--</option>";
            if (cats != null && cats.Count > 0)
            {
                foreach (Category cat in cats)
                {
                    html += "<option value=\"" + cat.CatID + "\">" + HttpUtility.HtmlEncode(cat.Desc) + "</option>";
                    // Passing 0 means no child is preselected unless a category's CatID is 0. The
                    // top-level options here never get a selected attribute.
                    html += CategoryListDropDownList(cat, 0);
                }
            }
            html += "</select>";
            return html;
        }
        /// <summary>
        /// Get and child category under a top level category in a DropDown List format.
        /// </summary>
        /// <param name="cat"></param>
        /// <returns></returns>
        private static string CategoryListDropDownList(Category cat, int selectedID)
        {
            string html = "";
            // As in CategoryList, the category is taken out of its own SubCats, changing the
            // loaded object so that recursion cannot loop on itself.
            cat.SubCats.Remove(cat);
            if (cat.SubCats.Count > 0)
            {
                foreach (Category c in cat.SubCats)
                {
                    string space = "";
                    // Each level below 1 adds one "&nbsp;&gt;" marker before the name. Example:
                    // Level 3 gives two markers. Child entries show Name, while top-level entries
                    // show Desc.
                    for (int i = 1; i < c.Level; i++)
                    {
                        space += "&nbsp;&gt;";
                    }
                    if (selectedID.Equals(c.CatID))
                        html += "<option value=\"" + c.CatID + "\" selected=\"selected\"> " + space + HttpUtility.HtmlEncode(c.Name) + "</option>";
                    else
                        html += "<option value=\"" + c.CatID + "\"> " + space + HttpUtility.HtmlEncode(c.Name) + "</option>";
                    html += CategoryListDropDownList(c, selectedID);
                }
            }
            return html;
        }
        #endregion

        #region " Shuffle List"
        /// <summary>
        /// Fisher–Yates shuffle done in place. Each pass swaps position n with a random position
        /// from 0..n. Example: for 3 items, n runs 2 then 1, so two swaps happen. Lists with 0 or 1
        /// items are left unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            // A new Random is seeded from the clock, so calls made very close together may produce
            // the same order.
            Random rand = new Random();
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rand.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
        #endregion
    }
}
