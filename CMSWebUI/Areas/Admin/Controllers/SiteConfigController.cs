/*
 * Serves the admin page and JSON endpoints that edit a site's setup: the site settings XML and
 * admin password, layout view files, page templates with numbered containers, the page modules
 * placed in those containers, and module template files. Layout files carry placeholders of the
 * form [[ContainerN]]. Adding or relinking a template counts these placeholders to create
 * containers. ParsePageLayoutToTemplate later swaps each placeholder for #parse lines naming the
 * modules placed there, so containers and modules must exist before a template view is generated.
 * File names taken from layout, template and module edit requests pass through MapPathInFolder,
 * and each JSON action turns an exception into OpResult false, mostly with the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using CMSWebUI.Helpers;
using OblaTro.Models.Interface.ServiceInterface;
using StructureMap;
using System.Configuration;
using System.Xml;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.Security;


namespace CMSWebUI.Areas.Admin.Controllers
{
    public class SiteConfigController : AdminBaseController
    {
        #region Constructors
        /// <summary>
        /// The two services are resolved once per controller instance from the StructureMap
        /// container. They carry all storage of templates, containers, page modules and modules,
        /// while this controller works on the view files directly.
        /// </summary>
        private IPageManager pageManager;
        private IModuleService moduleService;

        public SiteConfigController()
        {
            pageManager = ObjectFactory.GetInstance<IPageManager>();
            moduleService = ObjectFactory.GetInstance<IModuleService>();
        }

        /// <summary>
        /// Resolves a request-supplied file name inside a site folder and throws ArgumentException
        /// when the resolved path lands outside that folder.
        /// </summary>
        private string MapPathInFolder(string folder, string fileName)
        {
            // The trailing separator makes the prefix test require a whole folder name, so a
            // sibling folder such as ViewLayoutsOld cannot pass as ViewLayouts.
            string baseDir = Path.GetFullPath(Server.MapPath(folder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments, so "../Web.config" resolves above the folder
            // and fails the check. A rooted name replaces baseDir in Path.Combine and fails too. A
            // null or empty name resolves to the folder itself and passes, so the caller's file
            // open is what fails then.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName ?? string.Empty));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid file name.");
            return fullPath;
        }
        #endregion

        #region Pages
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public JsonResult UpdateSiteConfig()
        {
            try
            {
                bool result = true;
                string membershipMsg = "";
                
                // Settings are read from Module.cfg.xml in bin, but the result is written to the
                // bin file named by the ModuleConfigFileName app setting.
                XmlDocument doc = new XmlDocument();
                doc.Load(Server.MapPath("~/bin/Module.cfg.xml"));
                XmlNodeList modules = doc.SelectNodes("/ModuleConfig/SiteConfig");
                
                //Save site config
                foreach(string key in Request.Form.AllKeys)
                {
                    // Every posted form key is checked against every child of the first SiteConfig
                    // node. A match overwrites that node's value attribute, and a key with no
                    // matching node is ignored. Each child must carry key and value attributes,
                    // otherwise this loop throws and the catch returns OpResult false.
                    foreach (XmlNode node in modules[0].ChildNodes)
                    {
                        if (node.Attributes["key"].Value == key)
                            node.Attributes["value"].Value = Request.Form[key];
                    }
                }
                
                doc.Save(Server.MapPath("~/bin/" + System.Configuration.ConfigurationManager.AppSettings["ModuleConfigFileName"]));
                
                //Save Membership info
                if (Request.Form["OrignAdminPass"] != null && !String.IsNullOrEmpty(Request.Form["OrignAdminPass"]) &&
                Request.Form["NewAdminPass"] != null && !String.IsNullOrEmpty(Request.Form["NewAdminPass"]))
                {
                    result = Membership.GetUser(User.Identity.Name).ChangePassword(Request.Form["OrignAdminPass"], Request.Form["NewAdminPass"]);
                    if (!result)
                        membershipMsg = "Admin Username save failed!";
                }

                var listItem = new
                {
                    OpResult = result,
                    ErrorMsg = membershipMsg
                };
                return Json(listItem, "text/html");
            }
            catch (Exception e)
            {
                var listItem = new
                {
                    OpResult = false,
                    ErrorMsg = e.Message
                };
                return Json(listItem, "text/html");
            }

        }

        public ActionResult PageLayout()
        {
            // Lists each file in the layouts folder together with the titles of the templates that
            // use it, matched on file name only.
            string[] files = Directory.GetFiles(Server.MapPath("/Views/ViewLayouts"));
            IList<object> pageLayoutFiles = new List<object>();
            IList<PageTemplate> pageLayouts = pageManager.LoadPageTemplates();
            foreach (string file in files)
            {
                // If templates Home and News both point at two.cshtml, the loop builds
                // "Home,News,", and the trim gives Title "Home,News". A layout that no template
                // uses gets an empty Title.
                string[] titles = pageLayouts.Where(p => Path.GetFileName(p.LayoutViewPath) == Path.GetFileName(file)).Select(p => p.Title).ToArray();
                string str = string.Empty;
                foreach (string title in titles)
                {
                    str += title + ",";
                }
                str = str.TrimEnd(',');
                pageLayoutFiles.Add(new { Filename = Path.GetFileName(file), Title = str });
                
            }
            ViewData["PageLayoutFiles"] = pageLayoutFiles;

            return View();
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AddPageLayout(string Filename,string PageLayoutSource)
        {
            // ValidateInput is off so raw markup can be posted. The posted source overwrites the
            // named layout file or creates it. An empty Filename skips the write but still reports
            // success.
            try
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    string filepath = MapPathInFolder("/Views/ViewLayouts/", Filename);
                    var sw = new StreamWriter(filepath);
                    sw.Write(PageLayoutSource);
                    sw.Close();
                }
                return Json(new {OpResult = true}, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }
        public JsonResult LoadPageLayout(string Filename)
        {
            // Returns the layout's raw source and allows GET. A missing file or a rejected name
            // comes back as OpResult false with the exception message.
            try
            {
                string fileSource = string.Empty;
                string filepath = MapPathInFolder("/Views/ViewLayouts/", Filename);
                using (var sr = new StreamReader(filepath))
                {
                    fileSource = sr.ReadToEnd();
                }

                return Json(new
                           {
                               OpResult = true,
                               Data = new
                               {
                                   Filename = Filename,
                                   PageLayoutSource = fileSource
                               }
                           }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message },"text/html", JsonRequestBehavior.AllowGet);
            }
            
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult UpdatPageLayout(string Filename, string PageLayoutSource)
        {
            try
            {
                
                string filepath = MapPathInFolder("/Views/ViewLayouts/", Filename);
                // With append set to false the file is truncated and fully replaced, or created if
                // it does not exist yet.
                using (var sw = new StreamWriter(filepath, false))
                {
                    sw.Write(PageLayoutSource);
                    sw.Close();
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePageLayout(string Filename)
        {
            try
            {
                // FileInfo.Delete does nothing when the file is absent, so deleting a missing
                // layout still reports success. Templates that reference the layout are left as
                // they are.
                string filepath = MapPathInFolder("/Views/ViewLayouts/", Filename);
                var fileInfo = new FileInfo(filepath);
                fileInfo.Delete();
                return Json(new { OpResult = true }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult PageTemplate()
        {
            // Builds the template list for the view. Layout paths are cut to file names and dates
            // are shortened. The names of all layout files are passed along so one can be chosen.
            IList<PageTemplate> pageTemplates = pageManager.LoadPageTemplates();
            IList<object> viewPageTemplates = new List<object>();
            string[] layoutFiles = Directory.GetFiles(Server.MapPath("/Views/ViewLayouts"));
            string[] layoutNames = new string[layoutFiles.Length];
            foreach (var template in pageTemplates)
            {
                viewPageTemplates.Add(new { TemplateID=template.TemplateID,Title = template.Title, 
                    LayoutViewPath=Path.GetFileName(template.LayoutViewPath),
                    CreatedDate = template.CreatedDate.ToShortDateString()
                });
            }
            ViewData["PageTemplates"] = viewPageTemplates;

            for (var i = 0; i < layoutFiles.Length; i++)
            {
                layoutNames[i] = Path.GetFileName(layoutFiles[i]);
            }
            ViewData["LayoutFilenames"] = layoutNames;
           
            return View();
        }

        public JsonResult LoadPageTemplate(int TemplateID)
        {
            try
            {
                PageTemplate template = pageManager.LoadPageTemplate(TemplateID);
                string layoutFilename = Path.GetFileName(template.LayoutViewPath);
                object pageTemplate = new
                                            {
                                                TemplateID = template.TemplateID,
                                                Title = template.Title,
                                                Description = template.Description,
                                                LayoutFilename = layoutFilename
                                            };
                // Three result lists are built: the template's containers, its page modules
                // grouped by container, and every module type with its placement on this template.
                IList<PageContainer> containers = pageManager.LoadPageContainers(template);
                IList<object> containerContents = new List<object>();
                IList<Module> modules = ObjectFactory.GetInstance<IModuleService>().LoadModules();
                IList<PageModule> moduleInfos = template.PageModules.ToList();
                IList<object> viewModuleInfos = new List<object>();
                foreach (var container in containers)
                {
                    containerContents.Add(new
                                           {
                                               PageContainerID = container.PageContainerID,
                                               ContainerID = container.ContainerID
                                           });
                }
                IList<PageModule> pageModuleList = new List<PageModule>();
                IList<object> viewPageModules= new List<object>();
                // Modules are sorted by ModuleSortOrder within each container and then appended in
                // container order. The list is therefore grouped by container and is not sorted as
                // a whole.
                foreach (var container in containers)
                {
                    pageModuleList = pageModuleList.Concat(pageManager.LoadPageModules(template, container).OrderBy(p => p.ModuleSortOrder)).ToList();
                }
                foreach (var moduleInfo in pageModuleList)
                {
                    viewPageModules.Add(new
                    {
                        title = moduleInfo.Title,
                        pageModuleGuid = moduleInfo.PageModuleGUID,
                        pageContainerId = moduleInfo.PageContainer.PageContainerID,
                        containerId = moduleInfo.PageContainer.ContainerID
                    });
                }
                foreach (var module in modules)
                {
                    // IsInstalled is true when any page module of this template uses the module
                    // type. PageModuleGUIDs lists those placements, so a type placed in three
                    // containers yields three GUIDs.
                    bool isInstalled = moduleInfos.Count(m => m.Module.ModuleGUID == module.ModuleGUID) > 0;
                    IList<PageModule> containerModules = moduleInfos.Where(m => m.Module.ModuleGUID == module.ModuleGUID)
                        .ToList();
                    Guid[] containerModuleGuids = containerModules.Select(m => m.PageModuleGUID).ToArray();
                    viewModuleInfos.Add(new
                                            {
                                                ModuleGUID = module.ModuleGUID,
                                                ModuleName = module.Name,
                                                ModuleVersion = module.Version,
                                                IsInstalled = isInstalled,
                                                PageModuleGUIDs = containerModuleGuids
                                            });
                }

                ViewData["PageContainers"] = containers;
                return Json(new {OpResult = true, PageTemplate = pageTemplate, PageModuleTypes = viewModuleInfos,
                    PageContainers =containerContents, PageModules = viewPageModules
                    
                }, "text/html", JsonRequestBehavior.AllowGet);

            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message },"text/html", JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public JsonResult UpdatePageTemplate(int TemplateID, string Title, string Description, string LayoutFilename)
        {
            try
            {
                PageTemplate pageTemplate = pageManager.LoadPageTemplate(TemplateID);
                // TryUpdateModel copies matching form fields such as Title and Description onto
                // the loaded entity; binding failures do not throw.
                TryUpdateModel(pageTemplate);
                // Containers are rebuilt only when the layout file name changes, compared
                // case-sensitively. Otherwise only the bound fields change.
                if (!Path.GetFileName(pageTemplate.LayoutViewPath).Equals(LayoutFilename))
                {
                    string layoutFilePath = MapPathInFolder("/Views/ViewLayouts/", LayoutFilename);
                    // The result is discarded. The call rejects, before anything is deleted, a
                    // name that would resolve outside the templates folder.
                    MapPathInFolder("/Views/ViewTemplates/", LayoutFilename);
                    // All existing containers are deleted before new ones are numbered from the
                    // new layout.
                    IList<PageContainer> pageContainers = pageManager.LoadPageContainers(pageTemplate);
                    foreach (PageContainer container in pageContainers)
                        pageManager.DeletePageContainer(container.PageContainerID);
                    using (var sr = new StreamReader(layoutFilePath))
                    {
                        string fileSource = sr.ReadToEnd();
                        Regex regex = new Regex(@"\[\[Container\d+\]\]", RegexOptions.Compiled);
                        // Counts placeholder occurrences, not distinct numbers. A layout with
                        // [[Container1]], [[Container2]] and a second [[Container2]] yields three
                        // containers numbered 1 to 3, whatever numbers the placeholders carry.
                        int count = regex.Matches(fileSource).Count;
                        for (int i = 1; i <= count; i++)
                        {
                            pageManager.AddPageContainer(new PageContainer()
                                                {
                                                    ContainerID = i,
                                                    PageTemplate = pageTemplate,
                                                    CreatedDate = DateTime.Now
                                                });
                        }
                        pageTemplate.LayoutViewPath = "/Views/ViewLayouts/" + LayoutFilename;
                        pageTemplate.TemplateViewPath = "/Views/ViewTemplates/" + LayoutFilename;
                        sr.Close();
                    }
                }
                
                return Json(new { OpResult = true }, "text/html");

            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }

        [HttpPost]
        public JsonResult AddPageTemplate(PageTemplate PageTemplate,string LayoutFilename)
        {
            try
            {
                // Both folder checks run before the template is stored, so a bad name throws
                // before anything is added.
                string layoutFilePath = MapPathInFolder("/Views/ViewLayouts/", LayoutFilename);
                MapPathInFolder("/Views/ViewTemplates/", LayoutFilename);
                PageTemplate.CreatedDate = DateTime.Now;
                PageTemplate.LayoutViewPath = "/Views/ViewLayouts/" + LayoutFilename;
                PageTemplate.TemplateViewPath = "/Views/ViewTemplates/" + LayoutFilename;
                PageTemplate pt = pageManager.AddPageTemplate(PageTemplate);
                using (var sr = new StreamReader(layoutFilePath))
                {
                    string fileSource = sr.ReadToEnd();
                    Regex regex = new Regex(@"\[\[Container\d+\]\]", RegexOptions.Compiled);
                    int count = regex.Matches(fileSource).Count;
                    // Containers get ContainerID 1 to count, one per placeholder occurrence, and
                    // are linked to the bound PageTemplate object rather than to the returned pt.
                    for (int i = 1; i <= count; i++)
                    {
                        pageManager.AddPageContainer(new PageContainer()
                        {
                            ContainerID = i,
                            PageTemplate = PageTemplate,
                            CreatedDate = DateTime.Now
                        });
                    }
                    sr.Close();
                }

                return Json(new { OpResult = true }, "text/html");

            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeletePageTemplate(int TemplateID)
        {
            try
            {
                // Loads the template by ID and hands it to the page manager for deletion; any
                // failure is reported as OpResult false.
                PageTemplate pageTemplate = pageManager.LoadPageTemplate(TemplateID);
                pageManager.DeletePageTemplate(pageTemplate);
                return Json(new { OpResult = true }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public JsonResult InstallModules(Guid[] InstalledModule,int PageTemplate)
        {
            try
            {
                // A null GUID list adds nothing and still reports success.
                if (InstalledModule != null)
                {
                    PageTemplate targetTemplate = pageManager.LoadPageTemplate(PageTemplate);
                    foreach (Guid moduleID in InstalledModule)
                    {
                        Module module = moduleService.LoadModule(moduleID);
                        // ModuleNumbers-{guid} gives the number of copies to add. Convert.ToInt32
                        // returns 0 for a missing field, so no copies are added then.
                        int moduleNumber = Convert.ToInt32(Request.Form["ModuleNumbers-" + moduleID.ToString()]);
                        for (int i = 1; i <= moduleNumber; i++)
                        {
                            // Every copy goes to the same container, read from
                            // PageContainerIDs-{guid}. The container's modules are reloaded and
                            // re-sorted on each pass.
                            int pageContainerID = Convert.ToInt32(Request.Form["PageContainerIDs-" + moduleID.ToString()]);
                            IList<PageModule> modules = pageManager.LoadPageModules(targetTemplate, new PageContainer()
                                                                                         {
                                                                                             PageContainerID =
                                                                                                 pageContainerID
                                                                                         });
                            IList<PageModule> sortedModules = modules.OrderBy(p => p.ModuleSortOrder).ToList();
                            var container = pageManager.LoadPageContainer(pageContainerID);
                            // Sort orders are banded by container number, so entries in container
                            // 2 start from 200.
                            int sortOrder = container.ContainerID*100;
                            // SortOrder-{guid} holds either "-1", to append, or the GUID of an
                            // existing page module in the container. A missing field makes Equals
                            // throw and the action fails.
                            if (!Request.Form["SortOrder-" + moduleID.ToString()].Equals("-1"))
                            {
                                Guid pageModuleGUID = new Guid(Request.Form["SortOrder-" + moduleID.ToString()]);
                                // The new module takes the chosen module's sort order, and the
                                // chosen module is lowered by one on the loaded entity. If the
                                // chosen module is at 203, it becomes 202 and the new one gets
                                // 203, so ascending order puts the new module right after it. A
                                // GUID not found in the container leaves FirstOrDefault null and
                                // the action fails.
                                sortOrder = sortedModules.FirstOrDefault(p => p.PageModuleGUID == pageModuleGUID).ModuleSortOrder;
                                sortedModules.FirstOrDefault(p => p.PageModuleGUID == pageModuleGUID).ModuleSortOrder =
                                    sortOrder - 1;
                            }
                            else
                            {
                                if (sortedModules != null)
                                {
                                    // Append case: for container 2 with three modules already
                                    // present, sortOrder is 200 + 3 + 1 = 204.
                                    sortOrder += sortedModules.Count + 1;
                                }
                            }
                            // The first copy takes the module name as its title, and later copies
                            // add their number: Menu, Menu2, Menu3. ModuleIndex is sortOrder - (i
                            // - 1), so a third copy at 206 gets 204.
                            pageManager.AddPageModule(new PageModule()
                                                          {
                                                              Module = new Module() {ModuleGUID = moduleID},
                                                              Title = module.Name + (i == 1 ? string.Empty : i.ToString()),
                                                              ModuleConfigID = 1,
                                                              ModuleSortOrder = sortOrder,
                                                              PageContainer =
                                                                  new PageContainer()
                                                                      {PageContainerID = pageContainerID},
                                                              ModuleIndex = sortOrder - (i - 1),
                                                              PageTemplate = targetTemplate,
                                                              Visible = true
                                                          });
                        }

                    }
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }
        
        [HttpPost]
        public JsonResult ParsePageLayoutToTemplate(int TemplateID)
        {
            try
            {
                PageTemplate template = pageManager.LoadPageTemplate(TemplateID);
                string layoutPath = template.LayoutViewPath;
                string templatePath = template.TemplateViewPath;
                string fileSource=string.Empty;
                // The layout is read through the stored virtual path, and the generated view goes
                // to the template's TemplateViewPath.
                using (var sr = new StreamReader(Server.MapPath(layoutPath)))
                {
                    fileSource = sr.ReadToEnd();
                    Regex regex = new Regex(@"\[\[Container\d+\]\]", RegexOptions.Compiled);
                    var matches = regex.Matches(fileSource);
                    // Matches are taken from the source as first read, while each replacement goes
                    // into fileSource.
                    foreach (Match match in matches)
                    {
                        // Strips the fixed prefix and suffix: "[[Container12]]" gives 12, which is
                        // looked up among this template's containers by ContainerID.
                        int containerID = Convert.ToInt32(match.Value.Replace("[[Container", "").Replace("]]", ""));
                        PageContainer pageContainer =
                            pageManager.LoadPageContainers(template).FirstOrDefault(
                                c => c.ContainerID == containerID);
                        var moduleInfoLists = pageManager.LoadPageModules(template, pageContainer);
                        
                        // String.Replace swaps every occurrence, so a repeated placeholder is
                        // filled on its first match and later matches find nothing left to
                        // replace. Modules A at 201 and B at 202 give
                        // "#parse('pathA')#parse('pathB')" with no separator, and a container with
                        // no modules makes its placeholder disappear.
                        fileSource = fileSource.Replace(match.Value, string.Concat(moduleInfoLists.OrderBy(m => m.ModuleSortOrder).Select(m => "#parse('" + m.Module.Path + "')")));
                        
                    }
                    sr.Close();
                }
                // The template view is overwritten or created with the expanded source.
                using (var sw = new StreamWriter(Server.MapPath(templatePath)))
                {
                    sw.Write(fileSource);
                    sw.Close();
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }

        [HttpPost]
        public JsonResult ConfigurePageModule(string Title,string Description,int PageTemplate,int[] PageContainerIDs,Guid ModuleGUID)
        {
            try
            {
                PageTemplate targetTemplate = pageManager.LoadPageTemplate(PageTemplate);
                IList<PageModule> currentModules = targetTemplate.PageModules.ToList();
                if(PageContainerIDs!=null)
                {
                    // Adds one page module per posted container ID. Sort order comes from the ID's
                    // position (1, 2, …) and ModuleIndex is 1, so these do not use the container
                    // bands that InstallModules uses.
                    for(int i=0;i<PageContainerIDs.Length;i++)
                    {
                        PageContainer container = pageManager.LoadPageContainer(PageContainerIDs[i]);
                        // Visible is true only when the posted Visible field is exactly "on", the
                        // value a checked checkbox without a value attribute sends.
                        pageManager.AddPageModule(new PageModule()
                                                      {
                                                          Title = Title,
                                                          Description = Description,
                                                          PageContainer = container,
                                                          PageTemplate = targetTemplate,
                                                          Module = new Module(){ModuleGUID = ModuleGUID},
                                                          ModuleSortOrder =i+1,
                                                          ModuleIndex = 1,
                                                          Visible = "on".Equals(Request.Form["Visible"])
                                                      });
                    }
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult RemovePageModule(int TemplateID,string ModuleGUIDs)
        {
            try
            {
                // Empty entries are dropped, so "a,,b" yields two GUID strings.
                var guids = ModuleGUIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var moduleGuid in guids)
                {
                    // The comparison is with Guid.ToString(), which gives the lowercase hyphenated
                    // form without braces, so posted GUIDs must use that form to match. Every page
                    // module of the template that uses a matching module is deleted, across all
                    // containers.
                    IEnumerable<PageModule> modules= pageManager.LoadPageModules().Where(p => p.PageTemplate.TemplateID == TemplateID && p.Module.ModuleGUID.ToString()== moduleGuid);
                    foreach(var module in modules)
                    {
                        pageManager.DeletePageModule(module.PageModuleGUID);
                    }
                }
                return Json(new { OpResult = true }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region Module Manager
        public ActionResult ModuleManager()
        {
            // Modules are listed by name, each with the file name taken from its stored path.
            IList<Module> modules = moduleService.LoadModules().OrderBy(m=>m.Name).ToList();
            IList<object> viewModules = new List<object>();
            foreach (var module in modules)
            {
                string fileName = Path.GetFileName(module.Path);
                viewModules.Add(new
                {
                    ModuleGUID = module.ModuleGUID,
                    ModuleName =module.Name,
                    FileName = fileName,
                    ModulePath = module.Path,
                    IsCoreModule = module.IsCoreModule,
                    ModuleConfigName = module.ConfigName
                });
            }
            ViewData["Modules"] = viewModules;

            ActionResult view = View();
            return view;
            
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AddModule(Module Module)
        {
            try
            {
                // The Filename field is checked against the module templates folder before the
                // record is stored.
                string fileName = Request.Form["Filename"];
                string moduleFilePath = MapPathInFolder("/Views/ModuleTemplates/", fileName);
                Module.CreatedDate = DateTime.Now;
                // The type is always set to Snippet, and the path points into the module templates
                // folder.
                Module.ModuleType = ModuleType.Snippet;
                Module.Path = "/Views/ModuleTemplates/" + fileName;
                // The record is stored before the file is written, so if the write fails the
                // record still exists while the action reports failure.
                moduleService.AddModule(Module);
                string fileSource = Request.Form["ModuleFrontView"];
                using (var sw = new StreamWriter(moduleFilePath))
                {
                    sw.Write(fileSource);
                    sw.Close();
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html");
            }
        }

        public JsonResult LoadModule(Guid ModuleGUID)
        {
            try
            {
                Module module = moduleService.LoadModule(ModuleGUID);
                string fileSource=string.Empty;
                
                // Reads the module's front view through its stored path and returns it with the
                // module's fields; GET is allowed.
                using (var sr = new StreamReader(Server.MapPath(module.Path)))
                {
                    fileSource = sr.ReadToEnd();
                    sr.Close();
                }
                
                var pageModule = new
                {
                    ModuleGUID = module.ModuleGUID,
                    Name = module.Name,
                    Path = module.Path,
                    FileName = Path.GetFileName(module.Path),
                    Desc = module.Desc,
                    AuthorizeRoles = module.AuthorizeRoles,
                    ConfigName = module.ConfigName,
                    CreatedDate = module.CreatedDate,
                    IsConfigurable = module.IsConfigurable,
                    IsCoreModule = module.IsCoreModule,
                    ModuleHandler = module.ModuleHandler,
                    ModuleType = module.ModuleType,
                    Version = module.Version,
                    FrontView=fileSource
                };

                return Json(new { OpResult = true, Data = pageModule }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult UpdateModule(Module Module)
        {
            try
            {
                Module module = moduleService.LoadModule(Module.ModuleGUID);
                // Form fields are bound onto the stored module. The new file name is checked
                // against the folder before any file is deleted.
                TryUpdateModel(module);
                string fileName = Path.GetFileName(module.Path);
                string moduleFilePath = MapPathInFolder("/Views/ModuleTemplates/", Request.Form["Filename"]);
                // The names are compared case-insensitively. On a real rename the old file is
                // deleted and Path is pointed at the new name, and a change of case alone keeps
                // the stored Path.
                if (!fileName.ToLower().Equals(Request.Form["Filename"].ToString().ToLower()))
                {
                    var fileInfo = new FileInfo(Server.MapPath(module.Path));
                    fileInfo.Delete();
                    module.Path = "/Views/ModuleTemplates/" + Request.Form["Filename"];
                }
                using (var sw = new StreamWriter(moduleFilePath))
                {
                    sw.Write(Request.Form["ModuleFrontView"]);
                    sw.Close();
                }
                return Json(new { OpResult = true }, "text/html");
            }
            catch (Exception)
            {
                
                // Failures, including a missing Filename field, return OpResult false without an
                // ErrorMsg, unlike the other actions.
                return Json(new { OpResult = false }, "text/html");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult DeleteModule(Guid ModuleGUID)
        {
            try
            {
                // Delegates removal to the module service and reports any exception as OpResult
                // false with its message.
                moduleService.DeleteModule(ModuleGUID);
                return Json(new { OpResult = true }, "text/html", JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { OpResult = false, ErrorMsg = e.Message }, "text/html", JsonRequestBehavior.AllowGet);
            }
        }

        #endregion
    }
}
