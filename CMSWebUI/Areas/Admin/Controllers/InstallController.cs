/*
 * Runs the web installer as a set of JSON endpoints. Each endpoint refuses to run once the
 * IsInstalled site setting is 1. SetupDatabase puts the connection details into Database.cfg.xml
 * and hibernate.cfg.xml and runs db.sql. InstallModules then runs one seed script per id against
 * the connection string that SetupDatabase saved. ConfigSite creates the root account and its
 * roles, fills Module.cfg.xml with site settings including IsInstalled = 1, and signs the root
 * user in. Index, shown while the site is not yet installed, tests whether the config files and
 * view folders can be read and written. The three JSON endpoints report any failure as status
 * false with the exception message, rather than throwing.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.IO;
using System.Web.Configuration;
using System.Xml.Linq;
using System.Configuration;
using OblaTro.Util;
using System.Runtime;
using System.Security;
using OblaTro.Models.Interface.ServiceInterface;
using StructureMap;

using CMSWebUI.Models;
using CMSWebUI.Helpers;
using CMSWebUI.ViewEngines;

namespace CMSWebUI.Areas.Admin.Controllers
{
    public class InstallController : Controller
    {
        /// <summary>
        /// Reads the form fields DatabaseName, DatabaseUsername, DatabasePassword and DatabaseHost.
        /// On success it answers status true, with the filled connection string as the message.
        /// </summary>
        [HttpPost]
        public JsonResult SetupDatabase()
        {
            try
            {
                // This check comes first, so this endpoint never rewrites the settings files of an
                // installed site.
                if (IsInstalled())
                    return Json(new { status = false, message = "CMS has been installed!" }, "text/html");

                string database = Request.Form["DatabaseName"];
                string username = Request.Form["DatabaseUsername"];
                string password = Request.Form["DatabasePassword"];
                string server = Request.Form["DatabaseHost"];

                // Database.cfg.xml at the site root supplies the connection-string template and is
                // also the first file the filled value is saved to.
                string configFilePath = Server.MapPath("/Database.cfg.xml");
                string hibernateFilepath = Server.MapPath("/Bin/hibernate.cfg.xml");
                

                XElement rootDatabaseXml = XElement.Load(configFilePath);
                // Replaces the four markers in the template attribute with the raw form values.
                // For example, host db1, database cms, user app and password p replace [host],
                // [databaseName], [databaseUsername] and [password]. No escaping is done here
                // because XElement escapes attribute text when it saves. A missing add element
                // throws here and ends in the catch.
                string connectionString = rootDatabaseXml.Element("add").Attribute("connectionString").Value.Replace("[host]", server).Replace("[databaseName]", database).Replace("[databaseUsername]", username).Replace("[password]",password);

                //Create Database first: a failed try leaves the settings files with their placeholders for the next one
                FileInfo fileInfo = new FileInfo(Server.MapPath("/Content/db.sql"));
                string sqlToExec = System.IO.File.ReadAllText(fileInfo.FullName);
                // Quotes the name as a T-SQL bracketed identifier, doubling any closing bracket:
                // my]db becomes [my]]db]. A missing form field becomes [].
                sqlToExec = sqlToExec.Replace("[DatabaseName]", "[" + (database ?? String.Empty).Replace("]", "]]") + "]");

                SqlConnection sqlConnection = new SqlConnection(connectionString);
                // SMO's ExecuteNonQuery splits the script at GO batch separators, which a plain
                // SqlCommand would not accept.
                Microsoft.SqlServer.Management.Smo.Server server2 = new Microsoft.SqlServer.Management.Smo.Server(new ServerConnection(sqlConnection));
                int result = server2.ConnectionContext.ExecuteNonQuery(sqlToExec);

                // Writes the filled string back into the template element, so from this point
                // neither saved copy holds placeholders.
                rootDatabaseXml.Element("add").Attribute("connectionString").SetValue(connectionString);

                // Saved twice, once to the site root and once to the bin folder; InstallModules
                // later reads the root copy.
                rootDatabaseXml.Save(configFilePath);
                rootDatabaseXml.Save(Server.MapPath("/bin/Database.cfg.xml"));

                // Makes the next ConfigurationManager read of the connectionStrings section reload
                // it from disk instead of using the cached section.
                ConfigurationManager.RefreshSection("connectionStrings");

                //Update the generated DB File

                String sitesConfigPath = Server.MapPath("/bin/hibernate.cfg.xml");
                // The hibernate file is read whole and closed before the same path is reopened for
                // writing, which replaces its contents.
                FileInfo sitesConfigFile = new FileInfo(sitesConfigPath);
                StreamReader sr = sitesConfigFile.OpenText();
                string hibernateXml = sr.ReadToEnd();
                sr.Close();
                GC.Collect();
                // hibernate.cfg.xml is edited as raw text, so each value is XML-escaped before it
                // is inserted; a password a<b is written as a&lt;b.
                string filledHibernateXml = hibernateXml.Replace("[host]", SecurityElement.Escape(server)).Replace("[databaseName]", SecurityElement.Escape(database)).Replace("[databaseUsername]", SecurityElement.Escape(username)).Replace("[password]", SecurityElement.Escape(password));
                StreamWriter sw = new StreamWriter(sitesConfigPath);
                sw.Write(filledHibernateXml);
                sw.Close();

                return Json(new { status = true, message = connectionString }, "text/html");
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, a missing add element or a SQL error, is
                // returned as status false with the exception's message.
                return Json(new { status = false, message = ex.Message }, "text/html");
            }
        }


        /// <summary>
        /// GET endpoint that runs one seed script chosen by id. The query-string value databasename
        /// is put in place of [DatabaseName], and on success the module's display name is returned
        /// as the message.
        /// </summary>
        [HttpGet]
        public JsonResult InstallModules(int id)
        {
            String _connStr = "";
            try
            {
                if (IsInstalled())
                    return Json(new { status = false, message = "CMS has been installed!" }, "text/html", JsonRequestBehavior.AllowGet);

                String moduleName = "";
                FileInfo fileInfo = null;
                // Ids 1 to 7 each pick one script. Any other id leaves fileInfo null, so reading
                // FullName throws and the catch reports status false.
                switch (id)
                {
                    case 1:
                        moduleName = "Core Modules (Content, News, Contact Us)";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_modules.sql"));
                        break;
                    case 2:
                        moduleName = "Page Containers and Templates (Homepage, Content, News, Contact Us)";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_pagetemplates.sql"));
                        break;
                    case 3:
                        moduleName = "Page Modules";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_pagemodules.sql"));
                        break;
                    case 4:
                        moduleName = "Categories (Home, News, Contact)";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_categories.sql"));
                        break;
                    case 5:
                        moduleName = "Pages (Home, News, Contact)";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_pages.sql"));
                        break;
                    case 6:
                        moduleName = "Admin Section & Menus";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_admin.sql"));
                        break;
                    case 7:
                        moduleName = "Membership & Roles";
                        fileInfo = new FileInfo(Server.MapPath("/Content/db_memberships.sql"));
                        break;
                }

                // The scripts run only on the database that SetupDatabase set up and saved.
                string conn = XElement.Load(Server.MapPath("/Database.cfg.xml")).Element("add").Attribute("connectionString").Value;
                // ConnStr is only echoed in the error message; the connection itself always comes
                // from the saved Database.cfg.xml.
                _connStr = Request.QueryString["ConnStr"];
                string database = Request.QueryString["databasename"];
                // Uses the same bracket quoting as SetupDatabase, so databasename cms becomes
                // [cms] in the script.
                string sqlToExec = (System.IO.File.ReadAllText(fileInfo.FullName)).Replace("[DatabaseName]", "[" + (database ?? String.Empty).Replace("]", "]]") + "]");
                sqlToExec = sqlToExec.Replace("[DatabaseName]", database );

                SqlConnection sqlConnection = new SqlConnection(conn);
                Microsoft.SqlServer.Management.Smo.Server server2 = new Microsoft.SqlServer.Management.Smo.Server(new ServerConnection(sqlConnection));
                int result = server2.ConnectionContext.ExecuteNonQuery(sqlToExec);

                return Json(new { status = true, message = moduleName }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { status = false, message = ex.Message + ", conn str:" + _connStr }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }
        
        /// <summary>
        /// Creates the root user only when both SiteRootName and SiteRootPassword are non-empty.
        /// Otherwise it creates and writes nothing, yet still answers status true, and
        /// Module.cfg.xml keeps its [IsInstalled] placeholder.
        /// </summary>
        [HttpPost]
        public JsonResult ConfigSite(String SiteRootName, String SiteRootPassword, String SysEmailFromTitle, String ContactEmail, String SMTP, String SMTPEnableSSL, String SiteEmail, String SiteName, String SysEmailUsername, String SysEmailPassword, String WebSiteURL, String ForgetPasswordSubject)
        {
            try
            {
                if (IsInstalled())
                    return Json(new { status = false, message = "CMS has been installed!" }, "text/html");

                if (!String.IsNullOrEmpty(SiteRootName) && !String.IsNullOrEmpty(SiteRootPassword))
                {
                    MembershipCreateStatus status;
                    // Creates the account already approved, with the fixed question and answer
                    // xxx. A failure returns the enum name, for example DuplicateUserName, before
                    // any role or file is touched.
                    MembershipUser user = Membership.CreateUser(SiteRootName, SiteRootPassword, SiteEmail, "xxx", "xxx", true, out status);
                    if (status != MembershipCreateStatus.Success)
                        return Json(new { status = false, message = status.ToString() }, "text/html");

                    // The roles are created only after the user exists, so an exception from here
                    // on leaves the new user in place while the catch reports status false.
                    Roles.CreateRole("Root");
                    Roles.CreateRole("Administrator");
                    Roles.CreateRole("System");
                    Roles.CreateRole("Staff");

                    // The root user is added to the Root role only.
                    Roles.AddUserToRoles(SiteRootName, new String[] { "Root" });

                    //Module.cfg.xml: the values are escaped as the XML text of its attributes
                    String xml = String.Empty;
                    StreamReader sReader = new StreamReader(Server.MapPath("/bin/Module.cfg.xml"));
                    xml = sReader.ReadToEnd();
                    sReader.Close();
                    // Each value is escaped as XML text, and [IsInstalled] becomes 1, the value
                    // that IsInstalled compares against.
                    xml = xml.Replace("[SiteName]", SecurityElement.Escape(SiteName)).Replace("[IsInstalled]", "1").Replace("[EmailFrom]",SecurityElement.Escape(SysEmailFromTitle)).Replace("[SysEmailAdd]",SecurityElement.Escape(SiteEmail))
                        .Replace("[SysEmailUsername]",SecurityElement.Escape(SysEmailUsername)).Replace("[SysEmailPassword]",SecurityElement.Escape(SysEmailPassword)).Replace("[SMTPServer]",SecurityElement.Escape(SMTP))
                        .Replace("[WebsiteURL]", SecurityElement.Escape(WebSiteURL)).Replace("[ContactEmail]", SecurityElement.Escape(ContactEmail)).Replace("[ForgetPasswordSubject]", SecurityElement.Escape(ForgetPasswordSubject));
                    StreamWriter writer = new StreamWriter(Server.MapPath("/bin/Module.cfg.xml"));
                    writer.Write(xml);
                    writer.Close();

                    // Issues a persistent forms-authentication cookie, so the new root user is
                    // already signed in when the installer finishes.
                    FormsAuthentication.SetAuthCookie(user.UserName, true);
                }

                return Json(new { status = true }, "text/html");
            }
            catch (Exception ex)
            {
                return Json(new { status = false, message = ex.Message }, "text/html");
            }
        }

        /// <summary>
        /// True only when the cached site setting IsInstalled is exactly the string 1; any other
        /// value, including its placeholder, counts as not installed.
        /// </summary>
        private static Boolean IsInstalled()
        {
            return global::CMS.MvcApplication.SiteConfigList["IsInstalled"].Equals("1");
        }

        /// <summary>
        /// Shows the installer page, or only a message once installed. Each config-file probe reads
        /// the whole file and writes the same text back, and its flag ends true only if both steps
        /// succeed. Each folder probe writes an empty test file and then reads it back.
        /// </summary>
        public ActionResult Index()
        { 
            if (IsInstalled())
            {
                ViewData["InstalledMessage"] = "CMS has been installed!";
            }
            else
            {
                //DatabaseConfig Permission Test
                String DatabaseFilePath = Server.MapPath("/bin/Database.config");
                String ModuleFilePath = Server.MapPath("/bin/Module.cfg.xml");
                String HibernateFilePath = Server.MapPath("/bin/hibernate.cfg.xml");
                FileInfo DatabaseFileInfo = new FileInfo(DatabaseFilePath);

                String virtualcontent = String.Empty;

                Boolean canEdit_Database = false;
                StreamReader r;
                try
                {
                    using (r = new StreamReader(DatabaseFilePath))
                    {
                        virtualcontent = r.ReadToEnd();
                        r.Close();
                        canEdit_Database = true;
                    }
                }
                catch (Exception ex1)
                {
                }


                StreamWriter ws;

                try
                {
                    // The write runs even after a failed read, and then writes empty text, which
                    // creates or empties the file; in that case the flag is already false.
                    using (ws = new StreamWriter(DatabaseFilePath))
                    {
                        ws.Write(virtualcontent);
                        ws.Close();
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_Database = false;
                }


                //ModuleConfigPermission Test
                Boolean canEdit_Module = false;
                String moduleXml = String.Empty;
                try
                {
                    using (r = new StreamReader(ModuleFilePath))
                    {
                        moduleXml = r.ReadToEnd();
                        r.Close();
                        canEdit_Module = true;
                    }
                }
                catch (Exception ex1)
                {
                }
                try
                {
                    using (ws = new StreamWriter(ModuleFilePath))
                    {
                        ws.Write(moduleXml);
                        ws.Close();
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_Module = false;
                }



                Boolean canEdit_Hibernate = false;
                String hibernateXml = String.Empty;
                try
                {
                    using (r = new StreamReader(HibernateFilePath))
                    {
                        hibernateXml = r.ReadToEnd();
                        r.Close();
                        canEdit_Hibernate = true;
                    }
                }
                catch (Exception ex1)
                {
                }
                try
                {
                    using (ws = new StreamWriter(HibernateFilePath))
                    {
                        ws.Write(hibernateXml);
                        ws.Close();
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_Hibernate = false;
                }





                

                // A folder probe passes only if an empty file can be created in the folder and
                // then read back. On success the test file is left in place.
                Boolean canEdit_TestFolder = false;
                String testFilePath = Server.MapPath("/Content/test.txt");
                try
                {
                    using (ws = new StreamWriter(testFilePath))
                    {
                        ws.Write("");
                        ws.Close();
                        canEdit_TestFolder = true;
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_TestFolder = false;
                }
                String testDefaultLayoutXml;
                try
                {
                    using (r = new StreamReader(testFilePath))
                    {
                        testDefaultLayoutXml = r.ReadToEnd();
                        r.Close();
                    }
                }
                catch (Exception ex1)
                {
                    canEdit_TestFolder = false;
                }


                Boolean canEdit_TestLayoutFolder = false;
                String testLayoutFilePath = Server.MapPath("/Views/ViewLayouts/test.vm");
                try
                {
                    using (ws = new StreamWriter(testLayoutFilePath))
                    {
                        ws.Write("");
                        ws.Close();
                        canEdit_TestLayoutFolder = true;
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_TestLayoutFolder = false;
                }
                try
                {
                    using (r = new StreamReader(testLayoutFilePath))
                    {
                        testDefaultLayoutXml = r.ReadToEnd();
                        r.Close();
                    }
                }
                catch (Exception ex1)
                {
                    canEdit_TestLayoutFolder = false;
                }



                Boolean canEdit_TestTemplateFolder = false;
                String testTemplateFilePath = Server.MapPath("/Views/ViewTemplates/test.vm");
                try
                {
                    using (ws = new StreamWriter(testTemplateFilePath))
                    {
                        ws.Write("");
                        ws.Close();
                        canEdit_TestTemplateFolder = true;
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_TestTemplateFolder = false;
                }
                try
                {
                    using (r = new StreamReader(testTemplateFilePath))
                    {
                        testDefaultLayoutXml = r.ReadToEnd();
                        r.Close();
                    }
                }
                catch (Exception ex1)
                {
                    canEdit_TestTemplateFolder = false;
                }

                Boolean canEdit_TestModuleFolder = false;
                String testModuleFilePath = Server.MapPath("/Views/ModuleTemplates/test.vm");
                try
                {
                    using (ws = new StreamWriter(testModuleFilePath))
                    {
                        ws.Write("");
                        ws.Close();
                        canEdit_TestModuleFolder = true;
                    }
                }
                catch (Exception ex2)
                {
                    canEdit_TestModuleFolder = false;
                }
                try
                {
                    using (r = new StreamReader(testModuleFilePath))
                    {
                        testDefaultLayoutXml = r.ReadToEnd();
                        r.Close();
                    }
                }
                catch (Exception ex1)
                {
                    canEdit_TestModuleFolder = false;
                }
              
                
                // Only the three config-file results reach the view, and VerifyPassed requires all
                // three to succeed.
                ViewData["FilePermission_DatabaseConfig"] = canEdit_Database ? "OK" : "Failed";
                ViewData["FilePermission_ModuleConfig"] = canEdit_Module ? "OK" : "Failed";
                ViewData["FilePermission_HibernateConfig"] = canEdit_Hibernate ? "OK" : "Failed";

                ViewData["VerifyPassed"] = canEdit_Database && canEdit_Module && canEdit_Hibernate;
            }
            return View();
        }
    }
}
