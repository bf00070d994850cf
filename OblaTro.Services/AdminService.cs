/*
 * Admin-side operations on categories, pages, popular-category links, page templates and admin
 * menus, nearly all done by asking PersistFactory for a DAO by a string key and casting it with
 * as. Categories form a tree in which a top-level category is its own PCat, Level counts from 1,
 * Node lists the ids from the root, CatSortOrder is shared by a whole top-level branch and
 * SubCatSortOrder orders siblings. Adding, deleting and ResortCategory keep these numbers in step
 * by shifting neighbouring categories. ResortCategory changes only properties and collections of
 * loaded objects and makes no DAO save call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Services;
using OblaTro.Models.Entities.Admin;
using OblaTro.Models.Interface;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;

namespace OblaTro.Services
{
    /// <summary>
    /// Holds no fields; each method looks up the DAOs it needs through PersistFactory when it runs.
    /// </summary>
    public class AdminService : OblaTro.Models.Interface.ServiceInterface.IAdminService
    {

        /// <summary>
        /// Loads every section and filters in memory, keeping a section only when at least one of
        /// its menus lists Role in AccessRoles; a section with no menus is dropped.
        /// </summary>
        public IList<AdminSection> ShowAdminSections(string Role)
        {
            // The as cast gives null when the factory returns another type, and the next line
            // would then throw a NullReferenceException.
            AdminSectionDAO dao = PersistFactory.GetPersister("AdminSection") as AdminSectionDAO;
            return dao.FindAll().Where(a => a.AdminMenus.Count(m => m.AccessRoles.Contains(Role)) > 0).ToList();
        }

        public IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection, string Role)
        {
            AdminMenuDAO dao = PersistFactory.GetPersister("AdminMenu") as AdminMenuDAO;
            return dao.ShowAdminMenus(AdminSection, Role);
        }

        /// <summary>
        /// Persists cat as given; unlike AddCategoryWithDefaultPage it sets no Level, sort orders
        /// or Node, and returns whatever MakePersistent returns.
        /// </summary>
        public Category AddCategory(Category cat)
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            return dao.MakePersistent(cat);
        }

        public Page AddPage(Page page)
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            // Appends the page after the category's existing pages by counting them in memory:
            // three pages already in the category give SortOrder 4. page.Category must not be
            // null.
            page.SortOrder = dao.FindAll().Where(p => p.Category.CatID == page.Category.CatID).Count() + 1;
            return dao.MakePersistent(page);
        }

        /// <summary>
        /// Deletes cat and then closes the gap it leaves. The follow-up query still receives cat
        /// and reads the values it holds in memory.
        /// </summary>
        public void DeleteCategory(Category cat)
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            dao.MakeTransient(cat);
            IList<Category> lstCategoryIsOrderAfter = dao.FindCategoriesSortOrderAfter(cat);
            foreach (Category c in lstCategoryIsOrderAfter)
            {
                // A top-level category leaves a gap among the branches and a nested one leaves a
                // gap among its siblings. If the DAO returns categories at 3 and 4 after a deleted
                // category at 2, they become 2 and 3.
                if (cat.Level == 1)
                {
                    c.CatSortOrder = c.CatSortOrder - 1;
                }
                else
                {
                    c.SubCatSortOrder = c.SubCatSortOrder - 1;
                }
            }
        }

        /// <summary>
        /// The remaining pages keep their SortOrder values.
        /// </summary>
        public void DeletePage(Page page)
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            dao.MakeTransient(page);
        }

        /// <summary>
        /// Saves cat, replaces its popular-category links as a whole, then saves page.
        /// </summary>
        public void UpdateCategory(Category cat, Page page, int[] PopularCategories)
        {
            CategoryDAO catdao = PersistFactory.GetPersister("Category") as CategoryDAO;
            PageDAO pagedao = PersistFactory.GetPersister("Page") as PageDAO;
            PopularCategoryDAO popcatdao = PersistFactory.GetPersister("PopularCategory") as PopularCategoryDAO;

            catdao.UpdatePersistent(cat);
            // Every existing link for cat is removed first, so a null or empty PopularCategories
            // leaves cat with no links at all.
            IList<PopularCategory> popcats = popcatdao.FindAll().Where(c => c.Category.CatID == cat.CatID).ToList();
            foreach (PopularCategory p in popcats)
            {
                popcatdao.MakeTransient(p);
            }
            if (PopularCategories != null && PopularCategories.Length > 0)
            {
                // SortOrder goes up before it is used, so positions start at 1: the array [8, 3]
                // gives 8 position 1 and 3 position 2. A repeated id produces a repeated link.
                int SortOrder = 0;
                foreach (int id in PopularCategories)
                {
                    SortOrder++;
                    popcatdao.MakePersistent(new PopularCategory()
                    {
                        Category =cat,
                        SortOrder=SortOrder,
                        SubCategory=new Category(){CatID=id}
                    });
                }
            }
            
            pagedao.UpdatePersistent(page);
        }

        public void UpdatePage(Page  page)
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            dao.UpdatePersistent(page);
        }

        /// <summary>
        /// Top-level means Level 1. They are filtered and ordered by CatSortOrder in memory after
        /// FindAll.
        /// </summary>
        public IList<Category> LoadTopLevelCategories()
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            return dao.FindAll().Where(c => c.Level == 1).OrderBy(c => c.CatSortOrder).ToList();
        }

        public IList<Category> LoadCategoriesByParentCategory(Category cat)
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            return dao.FindByParentCategory(cat);
        }

        public IList<PageTemplate> LoadPageTemplates()
        {
            PageTemplateDAO dao = PersistFactory.GetPersister("PageTemplate") as PageTemplateDAO;
            return dao.FindAll();
        }

        /// <summary>
        /// True when FindCategoriesByName returns at least one match; the DAO decides how names are
        /// matched.
        /// </summary>
        public bool IsCategoryNameExist(string Name)
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            if (dao.FindCategoriesByName(Name).Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Places cat in the tree, gives it its first page and its popular-category links, and
        /// builds its Node.
        /// </summary>
        public void AddCategoryWithDefaultPage(Category cat, Page page, int[] PopularCategories)
        {
            try
            {
                CategoryDAO catdao = PersistFactory.GetPersister("Category") as CategoryDAO;
                PageDAO pagedao = PersistFactory.GetPersister("Page") as PageDAO;

                // A category whose PCat is the object itself is treated as new top-level; any
                // other PCat marks a child.
                if (cat.PCat != cat)
                {
                    // The parent is reloaded by id. The child copies its CatSortOrder to stay in
                    // the parent's branch and goes after the parent's last child. For example, a
                    // parent at Level 2 with CatSortOrder 4 and a highest child order of 3 gives
                    // Level 3, CatSortOrder 4, SubCatSortOrder 4.
                    cat.PCat=catdao.FindById(cat.PCat.CatID);
                    cat.CatSortOrder = cat.PCat.CatSortOrder;
                    cat.SubCatSortOrder = catdao.GetMaxSortOrder(cat.PCat) + 1;
                    cat.Level = cat.PCat.Level + 1;
                    
                }
                else
                {
                    // A new top-level branch goes after the current last one, for example after 6
                    // it gets 7, and as a root it has SubCatSortOrder 1.
                    cat.CatSortOrder = catdao.GetMaxSortOrder() + 1;
                    cat.SubCatSortOrder = 1;
                    cat.Level = 1;
                }

                cat.CreatedDate = DateTime.Now;

                // The default page is the first page of the new category.
                page.Category = cat;
                page.SortOrder = 1;
                page.CreatedDate = DateTime.Now;

                // Node is set only after this call, on the returned object, and is built from that
                // object's CatID.
                cat=catdao.MakePersistent(cat);

                if (PopularCategories != null && PopularCategories.Length > 0)
                {
                    PopularCategoryDAO popdao = PersistFactory.GetPersister("PopularCategory") as PopularCategoryDAO;
                    
                    // Position numbers start at 1. Each linked category is loaded through
                    // LoadCategory and not built from its id.
                    int index=0;
                    foreach (int id in PopularCategories)
                    {
                        index++;
                        Category popcat=LoadCategory(id);
                        popdao.MakePersistent(new PopularCategory(){
                            Category=cat,
                            SubCategory=popcat,
                            SortOrder=index
                        });
                    }
                }


                // A root has PCat equal to itself, so its Node is just its own id and a dot, such
                // as "12.". A child of a category with node "5." and id 9 gets "5.9.".
                if (cat.CatID == cat.PCat.CatID)
                    cat.Node = cat.CatID + ".";
                else
                    cat.Node = cat.PCat.Node + cat.CatID + ".";

                pagedao.MakePersistent(page);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Returns whatever FindById gives for the id.
        /// </summary>
        public Category LoadCategory(int CatID)
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            return dao.FindById(CatID);
        }
    

        /// <summary>
        /// Moves one category relative to another. SortDirection 0 makes cat the last child of
        /// refCategory, 1 puts it before refCategory and -1 after it. Any other value leaves
        /// everything unchanged, since the switch has no default.
        /// </summary>
        public void ResortCategory(int CatID,int Ref_CatID,int SortDirection){

            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;

            Category cat = dao.FindById(CatID);
            Category refCategory = dao.FindById(Ref_CatID);

            // The old Node and Level are captured before cat changes, because later steps use them
            // to find cat's former subtree and to work out how far it moved.
            string OldNode = cat.Node;
            int OldLevel = cat.Level;

            switch(SortDirection){
                case 0: // to child category sort item to end of collection list
                    // Categories that followed cat close the gap it leaves: after a top-level cat
                    // the later branches shift CatSortOrder, after a nested one its siblings shift
                    // SubCatSortOrder.
                    IList<Category> CategoriesAfter = dao.FindCategoriesSortOrderAfter(cat);
                    foreach(Category tmpCat in CategoriesAfter){
                        if(cat.Level==1)
                            tmpCat.CatSortOrder=tmpCat.CatSortOrder-1;
                        else
                            tmpCat.SubCatSortOrder=tmpCat.SubCatSortOrder-1;
                    }

                    cat.Level = refCategory.Level+1;

                    // Node is the chain of ids from the root, each followed by a dot. A parent
                    // with node "3.7." and a cat with id 12 give "3.7.12.".
                    cat.Node = refCategory.Node + cat.CatID + ".";
                    cat.CatSortOrder=refCategory.CatSortOrder;
                    
                    refCategory.SubCats.Remove(refCategory);
                    // cat goes after refCategory's current last child: a highest child order of 4
                    // gives 5.
                    cat.SubCatSortOrder = dao.GetMaxSortOrder(refCategory) + 1;
                    cat.PCat = refCategory;

                    // The old node prefix in each node is swapped for the new one, so "4.12.20."
                    // becomes "3.7.12.20." when cat moves from "4.12." to "3.7.12.". Level comes
                    // from the parent's current Level, so a grandchild gets the new depth only if
                    // its parent appears earlier in this list.
                    IList<Category> SubCats=dao.FindCategoriesByNode(OldNode);
                    foreach (Category c in SubCats)
                    {
                        c.Node = c.Node.Replace(OldNode, cat.Node);
                        c.Level = c.PCat.Level + 1;
                        c.CatSortOrder = c.PCat.CatSortOrder;

                    }
                    break;
                case 1: // insert before ref_cat
                    if (cat.Level == refCategory.Level && refCategory.Level == 1)
                    {
                        // Moving forward: the categories between cat and refCategory shift down by one,
                        // and cat takes the slot just before refCategory. The loop stops when it reaches
                        // refCategory.
                        if (cat.CatSortOrder < refCategory.CatSortOrder)
                        {
                            IList<Category> catS = dao.FindCategoriesSortOrderAfter(cat);
                            catS.Remove(cat);
                            // cat at 2 and refCategory at 5: the categories at 3 and 4 become 2
                            // and 3, and cat takes 4.
                            cat.CatSortOrder = refCategory.CatSortOrder - 1;
                            foreach (Category c in catS)
                            {
                                if (c.CatID == refCategory.CatID)
                                    break;
                                c.CatSortOrder = c.CatSortOrder - 1;
                            }
                        }
                        else
                        {
                            // Moving backward: refCategory and the categories after it, up to cat, shift
                            // up by one, and cat takes refCategory's old slot.
                            IList<Category> catS = dao.FindCategoriesSortOrderAfter(refCategory);
                            catS.Remove(refCategory);
                            // cat at 5 and refCategory at 2: cat takes 2, refCategory becomes 3,
                            // and the categories at 3 and 4 become 4 and 5.
                            cat.CatSortOrder = refCategory.CatSortOrder;
                            refCategory.CatSortOrder = refCategory.CatSortOrder + 1;
                            foreach (Category c in catS)
                            {
                                if (c.CatID == cat.CatID)
                                    break;
                                c.CatSortOrder = c.CatSortOrder + 1;
                            }



                            // refCategory's CatSortOrder changed, so its descendants are given the same
                            // value to stay in its branch.
                            IList<Category> subCats = dao.FindCategoriesByNode(refCategory.Node);
                            subCats.Remove(refCategory);
                            foreach (Category c in subCats)
                            {
                                c.CatSortOrder = refCategory.CatSortOrder;
                            }
                        }

                        // Both orderings end here. Because the levels are equal, cat.Node is
                        // unchanged and still finds cat's descendants, which then take its new
                        // CatSortOrder.
                        IList<Category> subCats1 = dao.FindCategoriesByNode(cat.Node);
                        subCats1.Remove(cat);
                        foreach (Category c in subCats1)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                        }


                    }
                    else if (cat.Level == refCategory.Level)
                    {
                        if (cat.SubCatSortOrder < refCategory.SubCatSortOrder)
                        {
                            IList<Category> catS = dao.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            catS.Remove(cat);
                            // cat at 1 and refCategory at 4: the siblings at 2 and 3 become 1 and
                            // 2, and cat takes 3.
                            cat.SubCatSortOrder = refCategory.SubCatSortOrder - 1;
                            foreach (Category c in catS)
                            {
                                if (c.CatID == refCategory.CatID)
                                    break;
                                c.SubCatSortOrder = c.SubCatSortOrder - 1;
                            }
                        }
                        else
                        {
                            IList<Category> catS = dao.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                            catS.Remove(refCategory);
                            // cat at 4 and refCategory at 1: cat takes 1, refCategory becomes 2,
                            // and the siblings at 2 and 3 become 3 and 4.
                            cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                            refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;
                            foreach (Category c in catS)
                            {
                                if (c.CatID == cat.CatID)
                                    break;
                                c.SubCatSortOrder = c.SubCatSortOrder + 1;
                            }
                        }
                    }
                    else if (cat.Level < refCategory.Level)
                    {
                        // cat is moved to a deeper level. The categories after it shift down, and
                        // refCategory's CatSortOrder is kept in step with the shifted value so cat can
                        // copy it.
                        IList<Category> catS = dao.FindCategoriesSortOrderAfter(cat);
                        catS.Remove(cat);
                        foreach (Category c in catS)
                        {
                            // A top-level cat leaves a gap among the branches, a deeper one among
                            // its siblings.
                            if (cat.Level == 1) c.CatSortOrder = c.CatSortOrder - 1; else c.SubCatSortOrder = c.SubCatSortOrder - 1;
                            if (refCategory.CatID == c.CatID)
                                refCategory.CatSortOrder = c.CatSortOrder;
                            
                        }

                        // cat takes refCategory's place and parent: its Level, PCat, CatSortOrder
                        // and current SubCatSortOrder.
                        cat.Level = refCategory.Level;
                        // cat becomes a sibling of refCategory, so its path is built from refCategory's parent
                        // and not from refCategory.
                        cat.Node = refCategory.PCat.Node + cat.CatID + ".";
                        cat.CatSortOrder = refCategory.CatSortOrder ;
                        cat.PCat = refCategory.PCat;
                        cat.SubCatSortOrder = refCategory.SubCatSortOrder;

                        IList<Category> subCats = dao.FindCategoriesByNode(OldNode);
                        subCats.Remove(cat);

                        foreach (Category c in subCats)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                            // Descendants move down by the same number of levels as cat. Going
                            // from level 2 to level 3 adds 1 to each.
                            c.Level = c.Level + (refCategory.Level - OldLevel);

                            // Node is rebuilt by walking PCat up to the root, the category that is
                            // its own parent, and then reversing the ids. Id 20 under 12, under 7,
                            // under root 3 collects [20, 12, 7, 3] and gives "3.7.12.20.". The
                            // chain must end at such a self-parented root, or the walk cannot
                            // stop.
                            Category tmpCategory = c;
                            List<int> ids = new List<int>();
                            while (tmpCategory.PCat.CatID != tmpCategory.CatID)
                            {
                                ids.Add(tmpCategory.CatID);
                                tmpCategory = tmpCategory.PCat;
                            }
                            ids.Add(tmpCategory.CatID);
                            c.Node = "";
                            for (int i = ids.Count - 1; i >= 0; i--)
                            {
                                c.Node += ids[i] + ".";
                            }
                        }

                        // refCategory and the siblings after it shift up by one to make room for cat at
                        // refCategory's old SubCatSortOrder.
                        IList<Category> catS1 = dao.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                        catS1.Remove(refCategory);
                        refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;
                        foreach (Category c in catS1)
                        {
                            c.SubCatSortOrder = c.SubCatSortOrder + 1;
                        }

                    }
                    else if (cat.Level >= refCategory.Level)
                    {
                        // cross level 
                        if (refCategory.Level == 1)
                        {
                            // cat is lifted to the top level in front of refCategory. Top-level
                            // categories after refCategory shift up, and cat's former siblings after it
                            // shift down.
                            IList<Category> catS1 = dao.FindCategoriesSortOrderAfter(refCategory);
                            IList<Category> catS = dao.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            catS.Remove(cat);

                            catS1.Remove(refCategory);

                            foreach (Category c in catS1)
                            {
                                c.CatSortOrder = c.CatSortOrder + 1;
                            }

                            // cat becomes a root: its own parent, with a Node of its id alone and
                            // SubCatSortOrder 1.
                            cat.CatSortOrder = refCategory.CatSortOrder;
                            cat.PCat = cat;
                            cat.Node = cat.CatID + ".";
                            cat.SubCatSortOrder = 1;
                            cat.Level = 1;

                            // refCategory now sits one place after cat, and its descendants follow
                            // so they stay in its branch.
                            refCategory.CatSortOrder = refCategory.CatSortOrder + 1;
                            IList<Category> subCats1 = dao.FindCategoriesByNode(refCategory.Node);
                            subCats1.Remove(refCategory);
                            foreach (Category c in subCats1)
                            {
                                c.CatSortOrder = refCategory.CatSortOrder;
                            }

                            IList<Category> subCats = dao.FindCategoriesByNode(OldNode);
                            subCats.Remove(cat);
                            foreach (Category c in subCats)
                            {
                                c.CatSortOrder = cat.CatSortOrder;
                                // Descendants move up by the number of levels cat rose. Going
                                // from level 3 to level 1 subtracts 2.
                                c.Level = c.Level - (OldLevel - cat.Level);

                                // cat is already its own PCat here, so each rebuilt path stops at
                                // cat: a child 20 of cat 12 gets "12.20.".
                                Category tmpCategory = c;
                                List<int> ids = new List<int>();
                                while (tmpCategory.PCat.CatID != tmpCategory.CatID)
                                {
                                    ids.Add(tmpCategory.CatID);
                                    tmpCategory = tmpCategory.PCat;
                                }
                                ids.Add(tmpCategory.CatID);
                                c.Node = "";
                                for (int i = ids.Count - 1; i >= 0; i--)
                                {
                                    c.Node += ids[i] + ".";
                                }
                            }

                            // catS was fetched before cat changed, so it holds cat's former
                            // siblings, which close the gap cat left.
                            foreach (Category c in catS)
                            {
                                c.SubCatSortOrder = c.SubCatSortOrder - 1;
                            }
                        }
                        else if (cat.CatSortOrder == refCategory.CatSortOrder)
                        {
                            IList<Category> refSiblingsAfter = dao.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                            IList<Category> catS = dao.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            catS.Remove(cat);

                            refSiblingsAfter.Remove(refCategory);
                            foreach (Category c in refSiblingsAfter)
                            {
                                c.SubCatSortOrder = c.SubCatSortOrder + 1;
                            }

                            cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                            cat.PCat = refCategory.PCat;
                            cat.Node = refCategory.PCat.Node + cat.CatID + ".";
                            cat.Level = refCategory.Level;
                            refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;

                            // These descendants keep their CatSortOrder, because the branch is the
                            // same. Their Level drops by the number of levels cat rose, and their
                            // Node is rebuilt from the new parent chain.
                            IList<Category> subCats = dao.FindCategoriesByNode(OldNode);
                            subCats.Remove(cat);

                            foreach (Category c in subCats)
                            {
                                c.Level = c.Level - (OldLevel - cat.Level);

                                Category tmpCategory = c;
                                List<int> ids = new List<int>();
                                while (tmpCategory.PCat.CatID != tmpCategory.CatID)
                                {
                                    ids.Add(tmpCategory.CatID);
                                    tmpCategory = tmpCategory.PCat;
                                }
                                ids.Add(tmpCategory.CatID);
                                c.Node = "";
                                for (int i = ids.Count - 1; i >= 0; i--)
                                {
                                    c.Node += ids[i] + ".";
                                }

                            }

                            // These are cat's former siblings, fetched before the move, closing
                            // the gap it left.
                            foreach (Category c in catS)
                            {
                                c.SubCatSortOrder = c.SubCatSortOrder - 1;
                            }
                        }
                    }
                    break;
                // Only three cases are handled here: both categories top-level, both at the same
                // deeper level in the same branch, and a deeper cat placed after a top-level
                // refCategory. Any other pair leaves everything unchanged.
                case -1: // insert after ref_cat

                    // Top-level move after a later refCategory: the categories between them shift down by
                    // one, cat takes refCategory's slot, and refCategory's branch moves one place earlier. After
                    // an earlier refCategory, the categories between shift up by one instead.
                    if (cat.Level == refCategory.Level && cat.Level == 1)
                    {


                        IList<Category> catS = dao.FindCategoriesSortOrderAfter(cat);
                        // Descendants are collected before the renumbering, by cat's current
                        // node, so they can follow cat's new CatSortOrder.
                        IList<Category> subcats = dao.FindCategoriesByNode(cat.Node);
                        catS.Remove(cat);
                        subcats.Remove(cat);
                        if (cat.CatSortOrder < refCategory.CatSortOrder)
                        {
                            // cat at 2 and refCategory at 5: the categories at 3 and 4 become 2
                            // and 3, cat takes 5, refCategory drops to 4, and refCategory's
                            // subtree follows it to 4.
                            foreach (Category c in catS)
                            {
                                if (c.CatID == refCategory.CatID)
                                    break;
                                c.CatSortOrder = c.CatSortOrder - 1;
                            }

                            cat.CatSortOrder = refCategory.CatSortOrder;
                            refCategory.CatSortOrder = refCategory.CatSortOrder - 1;
                            foreach (Category c in dao.FindCategoriesByNode(refCategory.Node)) c.CatSortOrder = refCategory.CatSortOrder;
                        }
                        else
                        {
                            // Only categories below cat's old CatSortOrder move up by one; those
                            // past cat keep their numbers.
                            foreach (Category c in dao.FindCategoriesSortOrderAfter(refCategory))
                                if (c.CatSortOrder < cat.CatSortOrder) c.CatSortOrder = c.CatSortOrder + 1;
                            cat.CatSortOrder = refCategory.CatSortOrder + 1;
                        }
                        foreach (Category c in subcats)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                        }


                    }
                    else if (cat.Level == refCategory.Level)
                    {

                        // Nothing happens unless both are in the same branch. cat at 2 and
                        // refCategory at 5 leave the siblings at 3 and 4 at 2 and 3, give cat 5,
                        // and drop refCategory to 4.
                        if (cat.CatSortOrder == refCategory.CatSortOrder)
                        {
                            IList<Category> catS = dao.FindCategoriesSortOrderAfter(cat);
                            catS.Remove(cat);
                            foreach (Category c in catS)
                            {
                                if (c.CatID == refCategory.CatID)
                                    break;
                                c.SubCatSortOrder = c.SubCatSortOrder - 1;
                            }

                            cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                            refCategory.SubCatSortOrder = refCategory.SubCatSortOrder - 1;


                        }
                    }
                    else if (cat.Level > refCategory.Level && refCategory.Level == 1)
                    {

                        // All three lists are fetched before cat changes, so subCats is cat's old
                        // subtree and catS is its former siblings.
                        IList<Category> catS1 = dao.FindCategoriesSortOrderAfter(refCategory);
                        IList<Category> subCats = dao.FindCategoriesByNode(cat.Node);
                        IList<Category> catS = dao.FindCategoriesSortOrderAfterWithSameLevel(cat);

                        subCats.Remove(cat);

                        foreach (Category c in catS1)
                        {
                            c.CatSortOrder = c.CatSortOrder + 1;
                        }

                        // cat takes refCategory's CatSortOrder plus 1, for example 5 becomes 6. The
                        // categories after refCategory have already shifted past that slot.
                        cat.CatSortOrder = refCategory.CatSortOrder + 1;
                        cat.Level = 1;
                        cat.Node = cat.CatID + ".";
                        cat.PCat = cat;
                        cat.SubCatSortOrder = 1;

                        // As in the other upward moves, descendants join cat's new branch, lose
                        // the levels cat rose, and get their Node rebuilt, with each path now
                        // ending at cat as a root.
                        foreach (Category c in subCats)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                            c.Level = c.Level - (OldLevel - cat.Level);

                            Category tmpCategory = c;
                            List<int> ids = new List<int>();
                            while (tmpCategory.PCat.CatID != tmpCategory.CatID)
                            {
                                ids.Add(tmpCategory.CatID);
                                tmpCategory = tmpCategory.PCat;
                            }
                            ids.Add(tmpCategory.CatID);
                            c.Node = "";
                            for (int i = ids.Count - 1; i >= 0; i--)
                            {
                                c.Node +=  ids[i] + ".";
                            }
                        }

                        // cat's former siblings close the gap it left.
                        foreach (Category c in catS)
                        {
                            c.SubCatSortOrder = c.SubCatSortOrder - 1;
                        }

                    }

                    break;
            }
        }






        /// <summary>
        /// An id that finds no category does nothing. Otherwise the category is removed through
        /// DeleteCategoriesByCategory, and the gap is closed as in the other DeleteCategory.
        /// </summary>
        public void DeleteCategory(int CatID)
        {
            try
            {
                CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
                Category cat = dao.FindById(CatID);
                if (cat != null)
                {
                    dao.DeleteCategoriesByCategory(cat);
                    IList<Category> lstCategoryIsOrderAfter = dao.FindCategoriesSortOrderAfter(cat);
                    foreach (Category c in lstCategoryIsOrderAfter)
                    {
                        if (cat.Level == 1)
                        {
                            c.CatSortOrder = c.CatSortOrder - 1;
                        }
                        else
                        {
                            c.SubCatSortOrder = c.SubCatSortOrder - 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Callers get a plain Exception that carries only the original message.
                throw new Exception(e.Message);
            }
        }

        public Page LoadPage(Guid PageGUID)
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            return dao.FindById(PageGUID);
        }




        public IList<AdminMenu> ShowAdminMenus(string ActionName)
        {
            AdminMenuDAO dao = PersistFactory.GetPersister("AdminMenu") as AdminMenuDAO;
            return dao.ShowAdminMenus(ActionName);
        }


        /// <summary>
        /// True when some menu for PageActionName belongs to a section whose ActionName equals
        /// AdminSectionActionName. Any exception, such as a menu with a null AdminSection, gives
        /// false.
        /// </summary>
        public bool IsCurrentAdminSection(string AdminSectionActionName, string PageActionName)
        {
            try
            {
                AdminMenu queryMenu = ShowAdminMenus(PageActionName).FirstOrDefault(m => m.AdminSection.ActionName == AdminSectionActionName);

                if (queryMenu != null)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Loads every page and keeps the ones whose category has the same CatID, in the DAO's
        /// order and with no sorting by SortOrder.
        /// </summary>
        public IList<Page> LoadPages(Category cat)
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            return dao.FindAll().Where(c => c.Category.CatID == cat.CatID).ToList();
        }

        public IList<Page> LoadPages()
        {
            PageDAO dao = PersistFactory.GetPersister("Page") as PageDAO;
            return dao.FindAll();
        }

        public IList<Category> LoadCategories()
        {
            CategoryDAO dao = PersistFactory.GetPersister("Category") as CategoryDAO;
            return dao.FindAll();
        }
    }
}
