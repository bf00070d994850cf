/*
 * Exercises the site's services and DAOs straight from the container on the test database, each
 * call inside its own Request so it commits as a web request would and later reads see committed
 * rows. Most tests add categories through the sitemap manager and check the fields the services
 * derive: Level, the Node path of ids, CatSortOrder shared by a whole top-level branch, and
 * SubCatSortOrder within a parent. Names carry a random suffix, so one test's rows are not
 * mistaken for another's. Load reopens lazy references inside the request, so its result stays
 * usable after the session is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Entities.Item;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Persists;
using StructureMap;
using Xunit;

namespace CMS.Tests
{
    /// <summary>
    /// The services and DAOs as the site wires them, each call in a request of its own.
    /// </summary>
    [Collection("Database")]
    public class ServiceTests : Database
    {
        /// <summary>
        /// The template for every category's default page; static, so once one test constructor has
        /// added it, later instances reuse its id.
        /// </summary>
        private static int templateID;

        public ServiceTests()
        {
            // Runs after the Database constructor has set up the container, so Request and Get
            // already work here; 0 stands for no template added yet.
            if (templateID == 0)
                templateID = Request(() => Get<IPageManager>().AddPageTemplate(new PageTemplate { Title = "Plain", CreatedDate = DateTime.Now }).TemplateID);
        }

        private static string NewName(string prefix)
        {
            // The prefix, a space and eight hex digits taken from a fresh GUID, so each call gives
            // a different name.
            return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A category under parentID (0: top level) with its default page, as the admin adds one.</summary>
        private static Category AddCategory(string name, int parentID = 0)
        {
            // Adding and reading back are two requests, so the returned category is the committed
            // row with the Level, Node and sort orders the manager computed, not the object built
            // here.
            Request(() =>
            {
                // For a child, the parent is a new Category made from the id alone; the manager
                // receives only that id for it.
                Category cat = parentID == 0 ? new Category(name, "about " + name, 0, 0, DateTime.Now, true, true)
                    : new Category(new Category(parentID), name, "about " + name, 0, 0, DateTime.Now, true, true);
                Get<ISitemapManager>().AddCategoryWithDefaultPage(cat, new Page(name, templateID, "", DateTime.Now, null, true, true));
            });
            // Single fails if the name matched no category or several, which the random suffix in
            // the name keeps from happening.
            return Request(() => Get<ISitemapManager>().LoadCategories().Single(c => c.Name == name));
        }

        private static Category Load(int catID)
        {
            // Both Initialize calls load the category and its parent while the session is still
            // open; without them, reading PCat after Request has released the session would hit an
            // uninitialized NHibernate proxy.
            return Request(() => { Category c = Get<ISitemapManager>().LoadCategory(catID); NHibernate.NHibernateUtil.Initialize(c); NHibernate.NHibernateUtil.Initialize(c.PCat); return c; });
        }

        [Fact]
        public void AddCategoryWithDefaultPageSetsNodeLevelAndSortOrders()
        {
            Category top = AddCategory(NewName("Top"));
            Category next = AddCategory(NewName("Next"));
            // A top category has Level 1 and Node '<CatID>.', so CatID 12 gives '12.'; it is first
            // among its own children.
            Assert.Equal(1, top.Level);
            Assert.Equal(top.CatID + ".", top.Node);
            Assert.Equal(1, top.SubCatSortOrder);
            // Each new top category takes the next CatSortOrder after the previous one.
            Assert.Equal(top.CatSortOrder + 1, next.CatSortOrder);
            // A top category's parent is itself.
            Assert.Equal(top.CatID, Load(top.CatID).PCat.CatID);

            Category child1 = AddCategory(NewName("Child"), top.CatID);
            Category child2 = AddCategory(NewName("Child"), top.CatID);
            Category grandchild = AddCategory(NewName("Grandchild"), child2.CatID);
            Assert.Equal(2, child1.Level);
            // A child's Node adds its id to the parent's: top '12.' and child 15 give '12.15.'. It
            // also takes the top's CatSortOrder, so the whole branch sorts together.
            Assert.Equal(top.Node + child1.CatID + ".", child1.Node);
            Assert.Equal(top.CatSortOrder, child1.CatSortOrder);
            // The top category is its own parent, so it counts among its children's sort orders.
            Assert.Equal(2, child1.SubCatSortOrder);
            Assert.Equal(3, child2.SubCatSortOrder);
            // SubCatSortOrder restarts under each parent: the grandchild is the first under
            // child2, which is not its own parent.
            Assert.Equal(1, grandchild.SubCatSortOrder);
            Assert.Equal(3, grandchild.Level);
            Assert.Equal(child2.Node + grandchild.CatID + ".", grandchild.Node);

            Request(() =>
            {
                Page page = Get<IPageManager>().LoadDefaultPage(child1.Name);
                Assert.Equal(child1.CatID, page.Category.CatID);
                // The default page is the category's first page.
                Assert.Equal(1, page.SortOrder);
                // The parent's whole subtree, the parent too, by SubCatSortOrder.
                int[] subtree = Get<ISitemapManager>().LoadCategoriesByParentCategory(top).Select(c => c.CatID).ToArray();
                Assert.Equal(new[] { top.CatID, child1.CatID, child2.CatID, grandchild.CatID }, subtree.OrderBy(id => id).ToArray());
                // Sorted by SubCatSortOrder, top (1) and grandchild (1) come first in either
                // order, then child1 (2) and child2 (3), so skipping two leaves exactly the two
                // children in order.
                Assert.Equal(new[] { child1.CatID, child2.CatID }, subtree.Skip(2).ToArray());
                Assert.Contains(Get<ISitemapManager>().LoadTopLevelCategories(), c => c.CatID == top.CatID);
                Assert.True(Get<ISitemapManager>().IsCategoryNameExist(top.Name));
                Assert.False(Get<ISitemapManager>().IsCategoryNameExist(NewName("None")));
            });

            // A category whose id ends in the parent's id (top 12, other 9000012) is no part of its subtree.
            int other = int.Parse("90000" + top.CatID);
            // Inserted by SQL with an explicit CatID, its own id as parent and Node '<id>.', so it
            // bypasses the manager's numbering.
            Request(() => Session.CreateSQLQuery("INSERT INTO Category (CatID, PCatID, Name, Level, Node) VALUES (:id, :id, :name, 1, :node)")
                .SetInt32("id", other).SetString("name", NewName("Other")).SetString("node", other + ".").ExecuteUpdate());
            // Reloaded in a new request, so the query sees the committed row.
            Assert.DoesNotContain(other, Request(() => Get<ISitemapManager>().LoadCategoriesByParentCategory(top).Select(c => c.CatID).ToArray()));
        }

        [Fact]
        public void AdminServiceKeepsPopularCategoriesOfACategory()
        {
            Category popular1 = AddCategory(NewName("Popular"));
            Category popular2 = AddCategory(NewName("Popular"));
            string name = NewName("Admin");
            Request(() => Get<IAdminService>().AddCategoryWithDefaultPage(new Category(name, "", 0, 0, DateTime.Now, true, true),
                new Page(name, templateID, "", DateTime.Now, null, true, true), new[] { popular1.CatID, popular2.CatID }));
            // Reads the category's PopularCategory rows ordered by SortOrder, so the asserts check
            // both which categories are linked and in what order.
            Func<Category, int[]> popularOf = cat => Request(() => Session.CreateQuery("from PopularCategory p where p.Category.CatID = :id order by p.SortOrder")
                .SetInt32("id", cat.CatID).List<PopularCategory>().Select(p => p.SubCategory.CatID).ToArray());

            Category added = Request(() => Get<IAdminService>().LoadCategories().Single(c => c.Name == name));
            Assert.Equal(1, added.Level);
            Assert.Equal(added.CatID + ".", added.Node);
            // The popular ids come back in the order they were passed to the add.
            Assert.Equal(new[] { popular1.CatID, popular2.CatID }, popularOf(added));
            Assert.True(Request(() => Get<IAdminService>().IsCategoryNameExist(name)));

            Request(() =>
            {
                IAdminService admin = Get<IAdminService>();
                Category cat = admin.LoadCategory(added.CatID);
                cat.Desc = "updated";
                // A category added with its default page has just that one page.
                Page page = admin.LoadPages(cat).Single();
                page.MetaInfo = "meta";
                // The category, its page and its popular list are all updated in one call.
                admin.UpdateCategory(cat, page, new[] { popular2.CatID });
            });
            // The popular list is replaced, not added to: passing only popular2 drops popular1.
            Assert.Equal(new[] { popular2.CatID }, popularOf(added));
            Request(() =>
            {
                Assert.Equal("updated", Get<IAdminService>().LoadCategory(added.CatID).Desc);
                Assert.Equal("meta", Get<IAdminService>().LoadPages(added).Single().MetaInfo);
            });
        }

        [Fact]
        public void ResortCategoryMovesUnderAndBeforeAndAfter()
        {
            Category a = AddCategory(NewName("A"));
            Category b = AddCategory(NewName("B"));
            Category c = AddCategory(NewName("C"));

            // -1 (after) a later top category: a takes c's order, c and b move up one (b, c, a).
            Request(() => Get<ISitemapManager>().ResortCategory(a.CatID, c.CatID, -1));
            // Expected orders are the originals: with a, b, c at 1, 2, 3, the move leaves b at 1,
            // c at 2 and a at 3.
            Assert.Equal(new[] { a.CatSortOrder, b.CatSortOrder, c.CatSortOrder },
                new[] { Load(b.CatID).CatSortOrder, Load(c.CatID).CatSortOrder, Load(a.CatID).CatSortOrder });

            // 1 (before) an earlier top category: c takes b's order, b moves down one (c, b, a).
            Request(() => Get<ISitemapManager>().ResortCategory(c.CatID, b.CatID, 1));
            // From b, c, a at 1, 2, 3: c takes 1, b moves to 2 and a stays at 3.
            Assert.Equal(new[] { a.CatSortOrder, b.CatSortOrder, c.CatSortOrder },
                new[] { Load(c.CatID).CatSortOrder, Load(b.CatID).CatSortOrder, Load(a.CatID).CatSortOrder });

            // 0: b goes under c as its child; those after b move up.
            Category d = AddCategory(NewName("D"));
            // d is added last, so it follows b; its order is read before b leaves the top level.
            int dOrder = d.CatSortOrder;
            Request(() => Get<ISitemapManager>().ResortCategory(b.CatID, c.CatID, 0));
            Category movedB = Load(b.CatID);
            Assert.Equal(2, movedB.Level);
            Assert.Equal(c.CatID + "." + b.CatID + ".", movedB.Node);
            Assert.Equal(c.CatID, movedB.PCat.CatID);
            // Under c, b takes c's CatSortOrder, so it sorts inside c's branch.
            Assert.Equal(Load(c.CatID).CatSortOrder, movedB.CatSortOrder);
            // b leaving the top level closes its gap: d moves up by one.
            Assert.Equal(dOrder - 1, Load(d.CatID).CatSortOrder);

            // 1 from a child to a top-level category: the child becomes top level after it.
            Request(() => Get<ISitemapManager>().ResortCategory(b.CatID, d.CatID, 1));
            movedB = Load(b.CatID);
            Assert.Equal(1, movedB.Level);
            Assert.Equal(b.CatID + ".", movedB.Node);
            // Top level again, b is its own parent and its Node is just its own id.
            Assert.Equal(b.CatID, movedB.PCat.CatID);
        }

        [Fact]
        public void AdminServiceResortsSiblingsAndMovesBetweenLevels()
        {
            Category parent = AddCategory(NewName("P"));
            Category x = AddCategory(NewName("X"), parent.CatID);
            Category y = AddCategory(NewName("Y"), parent.CatID);
            Category t = AddCategory(NewName("T"));

            // 1 (before) an earlier sibling: y takes x's place, x moves down one.
            Request(() => Get<IAdminService>().ResortCategory(y.CatID, x.CatID, 1));
            // A move within one parent changes only SubCatSortOrder: y takes x's number and x
            // moves one down.
            Assert.Equal(x.SubCatSortOrder, Load(y.CatID).SubCatSortOrder);
            Assert.Equal(x.SubCatSortOrder + 1, Load(x.CatID).SubCatSortOrder);

            // 1 (before) a child from the top level: t becomes x's sibling in x's place.
            int xOrder = Load(x.CatID).SubCatSortOrder;
            Request(() => Get<IAdminService>().ResortCategory(t.CatID, x.CatID, 1));
            Category movedT = Load(t.CatID);
            Assert.Equal(2, movedT.Level);
            Assert.Equal(parent.Node + t.CatID + ".", movedT.Node);
            Assert.Equal(parent.CatID, movedT.PCat.CatID);
            // Joining parent's branch, t takes parent's CatSortOrder as well as Level 2 and a Node
            // under parent's.
            Assert.Equal(Load(parent.CatID).CatSortOrder, movedT.CatSortOrder);
            Assert.Equal(xOrder, movedT.SubCatSortOrder);
            // x, now after t, moves one down.
            Assert.Equal(xOrder + 1, Load(x.CatID).SubCatSortOrder);

            // -1 (after) a top category from a child: t is top level again, right after it.
            Request(() => Get<IAdminService>().ResortCategory(t.CatID, parent.CatID, -1));
            movedT = Load(t.CatID);
            Assert.Equal(1, movedT.Level);
            Assert.Equal(t.CatID + ".", movedT.Node);
            // Back at the top, t takes the order right after parent's.
            Assert.Equal(Load(parent.CatID).CatSortOrder + 1, movedT.CatSortOrder);

            // Deleting a top category moves the ones after it up.
            Request(() => Get<IAdminService>().DeleteCategory(Get<IAdminService>().LoadCategory(parent.CatID)));
            Request(() =>
            {
                Assert.DoesNotContain(Get<IAdminService>().LoadCategories(), c => c.CatID == parent.CatID);
                // movedT holds the order from before the delete, so the reloaded order is one
                // less.
                Assert.Equal(Load(t.CatID).CatSortOrder, movedT.CatSortOrder - 1);
            });
        }

        [Fact]
        public void ResortCategoryKeepsEachBranchTogetherInBothServices()
        {
            foreach (bool adminService in new[] { false, true })
            {
                // The same steps run for each service, so both must produce the same orders; each
                // resort commits in its own request.
                Action<Category, Category, int> resort = (cat, reference, direction) => Request(() =>
                {
                    if (adminService) Get<IAdminService>().ResortCategory(cat.CatID, reference.CatID, direction);
                    else Get<ISitemapManager>().ResortCategory(cat.CatID, reference.CatID, direction);
                });
                // Each category is reloaded in its own request, so the orders read what the resort
                // committed.
                Func<Category[], int[]> orders = cats => cats.Select(c => Load(c.CatID).CatSortOrder).ToArray();
                Category a = AddCategory(NewName("A")), b = AddCategory(NewName("B")), c = AddCategory(NewName("C"));
                Category bChild = AddCategory(NewName("BChild"), b.CatID);
                // a, b and c were added in turn, so they start at first, first + 1 and first + 2,
                // and bChild shares b's first + 1; checking against first keeps rows left by other
                // tests out of the numbers.
                int first = a.CatSortOrder;

                // -1 (after) an earlier category: c comes right after a, and b's branch moves down one (a, c, b).
                resort(c, a, -1);
                // c moves from first + 2 to first + 1, while b and bChild move together from first
                // + 1 to first + 2.
                Assert.Equal(new[] { first, first + 1, first + 2, first + 2 }, orders(new[] { a, c, b, bChild }));
                // -1 (after) a later category with a child: its whole branch moves up one (c, b, a).
                resort(a, b, -1);
                // a moves from first to the end: c takes first, b and bChild first + 1, and a
                // first + 2.
                Assert.Equal(new[] { first, first + 1, first + 1, first + 2 }, orders(new[] { c, b, bChild, a }));

                // 0: a child goes last among the children of its new parent.
                Category cChild = AddCategory(NewName("CChild"), c.CatID);
                resort(cChild, b, 0);
                // cChild takes the next number after bChild under b.
                Assert.Equal(Load(bChild.CatID).SubCatSortOrder + 1, Load(cChild.CatID).SubCatSortOrder);

                // -1 (after) a top category from a child: top level right after it, the branches after it down one.
                resort(cChild, c, -1);
                Category moved = Load(cChild.CatID);
                Assert.Equal(1, moved.Level);
                // As a top category, cChild is first among its own children, as a newly added top
                // category is.
                Assert.Equal(1, moved.SubCatSortOrder);
                Assert.Equal(new[] { first, first + 1, first + 2, first + 2, first + 3 }, orders(new[] { c, cChild, b, bChild, a }));

                // 0 from the top level: the branches after it move up one, children and all.
                resort(cChild, a, 0);
                // cChild, now under a, shares a's first + 2; b's branch moves up to first + 1 and
                // a to first + 2.
                Assert.Equal(new[] { first, first + 1, first + 1, first + 2, first + 2 }, orders(new[] { c, b, bChild, a, cChild }));
                // bChild keeps its number under b, which counts itself first at 1.
                Assert.Equal(2, Load(bChild.CatID).SubCatSortOrder);
            }
        }

        [Fact]
        public void DeleteCategoryRemovesItsSubtreeAndPages()
        {
            Category top = AddCategory(NewName("Gone"));
            Category child = AddCategory(NewName("GoneChild"), top.CatID);
            Category after = AddCategory(NewName("After"));
            Request(() => Get<ISitemapManager>().DeleteCategory(top.CatID));
            Request(() =>
            {
                IList<Category> all = Get<ISitemapManager>().LoadCategories();
                Assert.DoesNotContain(all, c => c.CatID == top.CatID || c.CatID == child.CatID);
                Assert.Null(Get<IPageManager>().LoadDefaultPage(child.Name));
                // Removing the top branch moves the top category after it up one.
                Assert.Equal(after.CatSortOrder - 1, all.Single(c => c.CatID == after.CatID).CatSortOrder);
            });

            // A deeper category's siblings close its gap; other parents' children keep their order.
            Category keep = AddCategory(NewName("Keep"));
            AddCategory(NewName("KeepChild"), keep.CatID);
            Category keepLast = AddCategory(NewName("KeepChild"), keep.CatID);
            Category gone = AddCategory(NewName("Gone3"));
            Category goneFirst = AddCategory(NewName("GoneChild"), gone.CatID), goneLast = AddCategory(NewName("GoneChild"), gone.CatID);
            Request(() => Get<ISitemapManager>().DeleteCategory(goneFirst.CatID));
            // Under gone, goneFirst is 2 and goneLast 3; after the delete goneLast is 2, while
            // keep's children keep their numbers.
            Assert.Equal(keepLast.SubCatSortOrder, Load(keepLast.CatID).SubCatSortOrder);
            Assert.Equal(goneFirst.SubCatSortOrder, Load(goneLast.CatID).SubCatSortOrder);

            // An unknown id does nothing, in both services.
            int count = Request(() => Get<ISitemapManager>().LoadCategories().Count);
            // 999999 is taken as an id that no category has.
            Request(() => Get<ISitemapManager>().DeleteCategory(999999));
            Request(() => Get<IAdminService>().DeleteCategory(999999));
            Assert.Equal(count, Request(() => Get<ISitemapManager>().LoadCategories().Count));

            Category other = AddCategory(NewName("Gone2"));
            // The overload taking a loaded Category also removes its default page.
            Request(() => Get<ISitemapManager>().DeleteCategory(Get<ISitemapManager>().LoadCategory(other.CatID)));
            Request(() =>
            {
                Assert.DoesNotContain(Get<ISitemapManager>().LoadCategories(), c => c.CatID == other.CatID);
                Assert.Null(Get<IPageManager>().LoadDefaultPage(other.Name));
            });
        }

        [Fact]
        public void PageManagerKeepsPagesDetailsPagesContainersAndModules()
        {
            Category news = AddCategory(NewName("News"));
            Request(() =>
            {
                IPageManager pages = Get<IPageManager>();
                Page newsPage = pages.LoadDefaultPage(news.Name);
                Page extra = pages.AddPage(new Page("Extra", templateID, "", DateTime.Now, pages.LoadDefaultPage(news.Name).Category, true, true));
                // The default page is 1, so the next page added to the category gets 2.
                Assert.Equal(2, extra.SortOrder);
                // The details page belongs to the same category and points back to the news page
                // it serves.
                pages.AddDetailsPage(new DetailsPage { Title = news.Name + " item", PageTemplate = newsPage.PageTemplate, Category = newsPage.Category,
                    PageDetailsFor = newsPage, CreatedDate = DateTime.Now, Visible = true, Active = true });
            });
            Request(() =>
            {
                IPageManager pages = Get<IPageManager>();
                Page newsPage = pages.LoadDefaultPage(news.Name);
                // The category now has three pages: default, Extra and the details page.
                Assert.Equal(3, pages.LoadPages(newsPage.Category).Count);
                // A lower-case 'extra' finds the page titled Extra within the category.
                Assert.Equal("Extra", pages.LoadPage("extra", news.Name).Title);
                DetailsPage details = pages.LoadDetailsPages().Single(d => d.PageDetailsFor.PageGUID == newsPage.PageGUID);
                // Loaded by id, a details page still reports itself as one, and the page it serves
                // does not.
                Assert.True(pages.LoadPage(details.PageGUID).IsDetailsPage());
                Assert.False(pages.LoadPage(newsPage.PageGUID).IsDetailsPage());
            });

            // Deleting the category deletes its details page as a details page.
            Request(() => Get<ISitemapManager>().DeleteCategory(Get<ISitemapManager>().LoadCategory(news.CatID)));
            Request(() => Assert.DoesNotContain(Get<IPageManager>().LoadDetailsPages(), d => d.Title == news.Name + " item"));

            int containerID = 0;
            Guid moduleGUID = Guid.Empty;
            Request(() =>
            {
                IPageManager pages = Get<IPageManager>();
                PageTemplate template = pages.AddPageTemplate(new PageTemplate { Title = NewName("Two columns"), CreatedDate = DateTime.Now });
                // Containers are numbered within the template by ContainerID, here 1 and 2.
                PageContainer container = pages.AddPageContainer(new PageContainer { PageTemplate = template, ContainerID = 1, CreatedDate = DateTime.Now });
                pages.AddPageContainer(new PageContainer { PageTemplate = template, ContainerID = 2, CreatedDate = DateTime.Now });
                Module module = new Module { Name = "Content", ConfigName = "Content", CreatedDate = DateTime.Now, AuthorizeRoles = "" };
                Get<IModuleService>().AddModule(module);
                // The GUID is read after AddModule, once the module has been saved.
                moduleGUID = module.ModuleGUID;
                // The page module ties the module to the template and to the container it shows
                // in.
                pages.AddPageModule(new PageModule { PageTemplate = template, PageContainer = container, Module = module, Visible = true });
                // The ids leave this request through captured variables, so the next request loads
                // fresh objects by id.
                containerID = container.PageContainerID;
            });
            Request(() =>
            {
                IPageManager pages = Get<IPageManager>();
                PageContainer container = pages.LoadPageContainer(containerID);
                PageTemplate template = pages.LoadPageTemplate(container.PageTemplate.TemplateID);
                Assert.Equal(new[] { 1, 2 }, pages.LoadPageContainers(template).Select(c => c.ContainerID).OrderBy(i => i).ToArray());
                PageModule pageModule = pages.LoadPageModules(template, container).Single();
                Assert.Equal(moduleGUID, pageModule.Module.ModuleGUID);
                // The template's own PageModules collection holds the module added through the
                // page manager.
                Assert.Single(template.PageModules);
                Assert.Contains(pages.LoadPageTemplates("content"), t => t.TemplateID == template.TemplateID);
                pages.DeletePageModule(pageModule.PageModuleGUID);
                pages.DeletePageContainer(containerID);
            });
            // After the module and container 1 are deleted, Single requires exactly one template
            // besides templateID with no modules and one container, which is the template made
            // above, and that template's container list to hold one entry.
            Request(() => Assert.Single(Get<IPageManager>().LoadPageContainers(Get<IPageManager>().LoadPageTemplates().Single(t => t.TemplateID != templateID && t.PageModules.Count == 0 && Get<IPageManager>().LoadPageContainers(t).Count == 1))));
        }

        [Fact]
        public void ContentWithItsLanguagesAndTheMultipleLangForms()
        {
            Category cat = AddCategory(NewName("About"));
            Guid contentGUID = Request(() =>
            {
                Content content = new Content("About us", "<p>Body</p>", DateTime.Now, true) { Page = Get<IPageManager>().LoadDefaultPage(cat.Name) };
                // The language rows are saved with the content; they point at the category by its
                // id as text, with module and key naming the field.
                Get<IContentManager>().AddContent(content, new List<MultipleLang>
                {
                    new MultipleLang { MatchID = cat.CatID.ToString(), ModuleName = "Content", Key = "Body", Lang = "en", Content = "English" },
                    new MultipleLang { MatchID = cat.CatID.ToString(), ModuleName = "Content", Key = "Body", Lang = "fr", Content = "Français" }
                });
                return content.ContentGUID;
            });
            Request(() =>
            {
                Assert.Equal("About us", Get<IContentManager>().LoadContents(cat).Single().Title);
                Assert.Contains(Get<IContentManager>().LoadContentCategories(), c => c.CatID == cat.CatID);
                IMultipleLangManager langs = Get<IMultipleLangManager>();
                // Both languages come back for the same category, module and key; they are sorted
                // because the load order is not checked.
                Assert.Equal(new[] { "en", "fr" }, langs.LoadMultipleLangs(cat.CatID.ToString(), "Content", "Body").Select(l => l.Lang).OrderBy(l => l).ToArray());
                MultipleLang fr = langs.LoadMultipleLang(cat.CatID.ToString(), "Content", "Body", "fr");
                Assert.Equal("Français", fr.Content);
                Assert.Equal("Français", langs.LoadMultipleLang(fr.ID).Content);
                // A language that has no row gives null.
                Assert.Null(langs.LoadMultipleLang(cat.CatID.ToString(), "Content", "Body", "de"));
                langs.DeleteMultipleLang(fr.ID);
                Get<IContentManager>().DeleteContent(contentGUID);
            });
            Request(() =>
            {
                // Only the English row is left after the French one is deleted.
                Assert.Single(Get<IMultipleLangManager>().LoadMultipleLangs(cat.CatID.ToString(), "Content", "Body"));
                // DeleteContent took the content out of the category.
                Assert.Empty(Get<IContentManager>().LoadContents(cat));
            });
        }

        [Fact]
        public void NewsDownloadsAndGalleriesAreKindsOfContent()
        {
            Category cat = AddCategory(NewName("Media"));
            // The image is added and committed first, so the next request can load it by GUID and
            // share it as a cover.
            Guid coverGUID = Request(() => Get<IImageManager>().AddImage(new Image("Cover", "cover.png", "cover", "/Uploads/cover.png", DateTime.Now, null, null)).ItemGUID);
            Guid newsGUID = Guid.Empty, galleryGUID = Guid.Empty;
            Request(() =>
            {
                Page page = Get<IPageManager>().LoadDefaultPage(cat.Name);
                Image cover = Get<IImageManager>().LoadImage(coverGUID);
                newsGUID = Get<INewsManager>().AddNews(new News { Title = "First", Body = "b", ShortDesc = "s", Page = page, CoverImage = cover, CreatedDate = DateTime.Now, Visible = true }).ContentGUID;
                // Second is dated a minute later and has no cover image.
                Get<INewsManager>().AddNews(new News { Title = "Second", Body = "b", Page = page, CreatedDate = DateTime.Now.AddMinutes(1), Visible = true });
                Get<IDownloadManager>().AddDownload(new Download { Title = "Manual", ShortDesc = "PDF manual", FileSize = "1 MB", FileFormat = "PDF", DownloadLink = "/Uploads/manual.pdf",
                    UploadedDate = DateTime.Now, Page = page, CreatedDate = DateTime.Now, Visible = true, CoverImage = cover });
                ImageGallery gallery = new ImageGallery { Title = "Gallery", Page = page, CreatedDate = DateTime.Now, Visible = true, CoverImage = cover };
                galleryGUID = Get<IImageGalleryManager>().AddImageGallery(gallery).ContentGUID;
                // The gallery image refers to the gallery object saved just before it in the same
                // request.
                Get<IImageGalleryManager>().AddGalleryImage(new GalleryImage { ImageGallery = gallery, Image = cover, Title = "One", SortOrder = 1, Visible = true, CreatedDate = DateTime.Now });
            });
            Request(() =>
            {
                Page page = Get<IPageManager>().LoadDefaultPage(cat.Name);
                IList<News> news = Get<INewsManager>().LoadNewsList(page);
                // Newest first, and NewsNum rises by one per item: Second's number is First's plus
                // one.
                Assert.Equal(new[] { "Second", "First" }, news.Select(n => n.Title).ToArray());
                Assert.Equal(news[1].NewsNum + 1, news[0].NewsNum);
                Assert.Equal("cover.png", Get<INewsManager>().LoadNews(newsGUID).CoverImage.FileName);
                // Four contents in the category, two of them news, the others the download and the
                // gallery.
                Assert.Equal(4, Get<IContentManager>().LoadContents(cat).Count);
                Assert.Equal(2, Get<IContentManager>().LoadContents(cat).Count(c => c is News));
                Download download = Get<IDownloadManager>().LoadDownloads(cat).Single();
                Assert.Equal("PDF", download.FileFormat);
                ImageGallery gallery = Get<IImageGalleryManager>().LoadImageGallery(galleryGUID);
                Assert.Equal("One", Get<IImageGalleryManager>().LoadGalleryImages(gallery).Single().Title);

                Get<INewsManager>().DeleteNews(newsGUID);
                Get<IDownloadManager>().DeleteDownload(download.ContentGUID);
                Get<IImageGalleryManager>().DeleteGalleryImage(Get<IImageGalleryManager>().LoadGalleryImages(gallery).Single().ID);
                Get<IImageGalleryManager>().DeleteImageGallery(galleryGUID);
                // The image is deleted last, after the news, the download and the gallery image
                // that refer to it.
                Get<IImageManager>().DeleteImage(coverGUID);
            });
            Request(() =>
            {
                // Second is all that is left, since only First, the download and the gallery were
                // deleted.
                Assert.Equal(new[] { "Second" }, Get<IContentManager>().LoadContents(cat).Select(c => c.Title).ToArray());
                Assert.DoesNotContain(Get<IImageManager>().LoadImages(), i => i.ItemGUID == coverGUID);
            });
        }

        [Fact]
        public void AdminSectionsAndMenusByRole()
        {
            // Spaces are removed so the role stays one word inside the comma-separated
            // AccessRoles.
            string role = NewName("Role").Replace(" ", "");
            Request(() =>
            {
                NHibernate.ISession session = Session;
                AdminSection section = new AdminSection("Content", "content") { ActionName = "CMS", SortOrder = 1 };
                // The section is saved first so the menus below can refer to it.
                session.Save(section);
                session.Save(new AdminMenu { Name = "News", ActionName = "News", AccessRoles = "Editor," + role, SortOrder = 2, AdminSection = section });
                session.Save(new AdminMenu { Name = "Pages", ActionName = "Index", AccessRoles = role, SortOrder = 1, AdminSection = section });
                session.Save(new AdminMenu { Name = "Settings", ActionName = "Index", AccessRoles = "Root", SortOrder = 3, AdminSection = section });
                // A section with no menus, which the role must not be shown.
                session.Save(new AdminSection("Empty", "no menus") { ActionName = "None" });
            });
            Request(() =>
            {
                IAdminService admin = Get<IAdminService>();
                AdminSection section = admin.ShowAdminSections(role).Single();
                Assert.Equal("Content", section.Name);
                // Menus come in SortOrder, Pages (1) before News (2); News matches through the
                // second name in its list, and Settings, for Root only, is left out.
                Assert.Equal(new[] { "Pages", "News" }, admin.ShowAdminMenus(section, role).Select(m => m.Name).ToArray());
                // A role named in no menu sees no sections at all.
                Assert.Empty(admin.ShowAdminSections(role + "x"));
            });
        }

        [Fact]
        public void FrontEndServiceThroughPersistFactory()
        {
            Category cat = AddCategory(NewName("Front"));
            Category child = AddCategory(NewName("FrontChild"), cat.CatID);
            Request(() =>
            {
                IFrontEndService front = Get<IFrontEndService>();
                Page page = front.LoadDefaultPage(cat.Name);
                Assert.Equal(cat.CatID, page.Category.CatID);
                // An unknown category name gives null rather than an exception.
                Assert.Null(front.LoadDefaultPage(NewName("Nowhere")));
                // LoadPage takes a page title and a category name; a default page carries its
                // category's name as its title.
                Assert.Equal(child.Name, front.LoadPage(child.Name, child.Name).Title);
                Assert.Equal(new[] { cat.CatID, child.CatID }, front.LoadCategories(new[] { cat.CatID, child.CatID }).Select(c => c.CatID).OrderBy(i => i).ToArray());
                Assert.Contains(front.LoadTopLevelMenus(), c => c.CatID == cat.CatID);
                // Only top-level categories are menus, so the child is left out.
                Assert.DoesNotContain(front.LoadTopLevelMenus(), c => c.CatID == child.CatID);
                Assert.Equal(cat.Name, front.LoadCategory(cat.CatID).Name);
                // The shared template has no containers, so the result is an empty list.
                Assert.Empty(front.LoadPageContainers(page.PageTemplate));
            });
        }

        [Fact]
        public void ModuleServiceHandsPageModulesToThePlugInHandlers()
        {
            // The plug-in is found as Global.asax finds it: by scanning the site's bin/Plugin.
            ObjectFactory.Configure(c => c.Scan(x =>
            {
                x.LookForRegistries();
                // The path is relative to the test run's base directory and leads to the site
                // project's bin/Plugin.
                x.AssembliesFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../CMSWebUI/bin/Plugin"));
                x.WithDefaultConventions();
            }));
            Category cat = AddCategory(NewName("Welcome"));
            Request(() =>
            {
                Page page = Get<IPageManager>().LoadDefaultPage(cat.Name);
                Get<IContentManager>().AddContent(new Content("Welcome", "Hello", DateTime.Now, true) { Page = page });
                Get<IModuleService>().AddModule(new Module { Name = "Content", ModuleHandler = "OblaTro.Modules.Content", CreatedDate = DateTime.Now, AuthorizeRoles = "" });
                Get<IModuleService>().AddModule(new Module { Name = "Snippet", ModuleType = ModuleType.Snippet, CreatedDate = DateTime.Now, AuthorizeRoles = "" });
            });
            Request(() =>
            {
                IModuleService modules = Get<IModuleService>();
                Page page = Get<IPageManager>().LoadDefaultPage(cat.Name);
                // Last picks the module just added, since earlier runs may have left other modules
                // with the same handler.
                Module content = modules.LoadModules().Last(m => m.ModuleHandler == "OblaTro.Modules.Content");
                // The handler's data comes back as a dictionary; the Content handler puts the
                // category's Content under the key 'Content'.
                var data = (IDictionary<string, object>)modules.LoadModuleData(new PageModule { Module = content }, page, "/" + cat.Name, new Dictionary<string, string>());
                Assert.Equal("Hello", ((Content)data["Content"]).Body);
                Module snippet = modules.LoadModules().Last(m => m.Name == "Snippet");
                // A Snippet module, added with no handler, gives empty data.
                Assert.Empty((IDictionary<string, object>)modules.LoadModuleData(new PageModule { Module = snippet }, page, "/", new Dictionary<string, string>()));
                // A handler name that is not found throws ArgumentException.
                Assert.Throws<ArgumentException>(() => modules.LoadModuleData(new PageModule { Module = new Module { ModuleHandler = "OblaTro.Modules.None" } }, page, "/", null));
                modules.DeleteModule(snippet.ModuleGUID);
            });

            string message = "Message " + Guid.NewGuid();
            // Calls the Contact handler directly, with markup in the name so the mail's escaping
            // can be checked.
            Request(() => Get<IModuleService>().ProcessUserPost("OblaTro.Modules.Contact", "http://127.0.0.1/contact",
                new Dictionary<string, string> { { "Name", "Ann <b>" }, { "Email", "ann@example.org" }, { "Message", message } }));
            string mail = SmtpLog.WaitFor(message);
            // The markup in the name arrives HTML-encoded in the mail.
            Assert.Contains("Ann &lt;b&gt;", mail);
            Assert.Contains("owner@example.org", mail);
        }

        [Fact]
        public void SessionManagerBuildsOneSessionFactory()
        {
            Category cat = AddCategory(NewName("Seen"));
            NHibernate.ISessionFactory factory = SessionManager.SessionFactory;
            // The factory is built once and the same instance comes back on the next read.
            Assert.Same(factory, SessionManager.SessionFactory);
            // Its sessions read the site's database, where the services wrote.
            using (NHibernate.ISession session = factory.OpenSession())
                Assert.Equal(cat.Name, session.Get<Category>(cat.CatID).Name);
            // GetSession is expected to throw HibernateException when called here, outside any
            // Request.
            Assert.Throws<NHibernate.HibernateException>(() => SessionManager.GetSession());

            // Closed by a client, it is built again for the next one.
            SessionManager.CloseSessionFactory();
            // Closing drops the cached factory, so the next read builds a new one, which reads the
            // same committed data.
            Assert.NotSame(factory, SessionManager.SessionFactory);
            using (NHibernate.ISession session = SessionManager.SessionFactory.OpenSession())
                Assert.Equal(cat.Name, session.Get<Category>(cat.CatID).Name);
        }
    }
}
