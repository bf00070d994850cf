/*
 * Serves the admin back end for categories, pages, popular-category links and admin menus; each
 * method fetches a DAO from PersistFactory by a string key and casts it to the concrete type.
 * Categories form a tree in which a top-level category has Level 1 and is its own parent (PCat).
 * Node holds the dotted chain of ids from the root, CatSortOrder orders the top-level trees and is
 * copied to the descendants, and SubCatSortOrder orders siblings under one parent.
 * AddCategoryWithDefaultPage, ResortCategory and both DeleteCategory overloads keep these fields
 * consistent by shifting the sort orders of neighbouring categories and rewriting the nodes of
 * moved subtrees. Most of those shifts are made directly on the entity objects the DAO returns.
 */
namespace Lantera.Services
{
    using Lantera.Models.Entities.Admin;
    using Lantera.Models.Entities.Sitemap;
    using Lantera.Models.Interface;
    using Lantera.Models.Interface.PersistInterface;
    using Lantera.Models.Interface.ServiceInterface;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The AdminService class
    /// </summary>
    public class AdminService : IAdminService
    {
        /// <summary>
        /// Shows the admin sections.
        /// </summary>
        /// <param name="Role">The role.</param>
        /// <returns></returns>
        public IList<AdminSection> ShowAdminSections(string Role)
        { 
            // Sections are filtered in memory after FindAll. A section is kept when at least one
            // of its menus has the role in AccessRoles, so a section with no menu for the role is
            // dropped.
            AdminSectionDAO fac = (AdminSectionDAO)PersistFactory.GetPersister("AdminSection");
            return fac.FindAll().Where(a =>
                a.AdminMenus.Count(m => m.AccessRoles.Contains(Role)) > 0).ToList();
        }

        /// <summary>
        /// Shows the admin menus.
        /// </summary>
        /// <param name="AdminSection">The admin section.</param>
        /// <param name="Role">The role.</param>
        /// <returns></returns>
        public IList<AdminMenu> ShowAdminMenus(AdminSection AdminSection, string Role)
        {
            // Role filtering is left to the DAO here, while the other ShowAdminMenus overload
            // looks menus up by action name instead.
            AdminMenuDAO fac = (AdminMenuDAO)PersistFactory.GetPersister("AdminMenu");
            return fac.ShowAdminMenus(AdminSection, Role);
        }

        /// <summary>
        /// Adds the category.
        /// </summary>
        /// <param name="cat">The cat.</param>
        /// <returns></returns>
        public Category AddCategory(Category cat)
        {
            // The category is saved exactly as given, and no Level, Node or sort order is
            // computed, unlike AddCategoryWithDefaultPage. The caller must set those tree fields
            // first.
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            return fac.MakePersistent(cat);
        }

        /// <summary>
        /// Adds the page.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns></returns>
        public Page AddPage(Page page)
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // The new page goes last in its category: SortOrder is the number of pages already in
            // that category plus one, so a category holding three pages gives 4. page.Category
            // must be set before the call, and the count is taken in memory over all pages.
            page.SortOrder = fac.FindAll().Where(p => p.Category.CatID == page.Category.CatID).Count() + 1;
            return fac.MakePersistent(page);
        }

        /// <summary>
        /// Deletes the category.
        /// </summary>
        /// <param name="cat">The cat.</param>
        public void DeleteCategory(Category cat)
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            // The category is removed first, and then the categories after it close the gap it
            // leaves.
            fac.MakeTransient(cat);
            // The later categories are looked up after the removal. A top-level category shifts
            // the CatSortOrder of the trees after it, and a deeper one shifts the SubCatSortOrder
            // of its later neighbours. For example, removing the second of four top-level trees
            // turns orders 3 and 4 into 2 and 3.
            IList<Category> cats = fac.FindCategoriesSortOrderAfter(cat);
            foreach (Category c in cats)
            {
                if (cat.Level == 1)
                    c.CatSortOrder--;
                else
                    c.SubCatSortOrder--;
            }
        }

        /// <summary>
        /// Deletes the page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void DeletePage(Page page)
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // Only the page itself is removed, and the SortOrder of the other pages in its
            // category is left as it was.
            fac.MakeTransient(page);   
        }

        /// <summary>
        /// Updates the category.
        /// </summary>
        /// <param name="cat">The cat.</param>
        /// <param name="page">The page.</param>
        /// <param name="PopularCategories">The popular category ids.</param>
        public void UpdateCategory(Category cat, Page page, int[] PopularCategories)
        {
            CategoryDAO CatFac = (CategoryDAO)PersistFactory.GetPersister("Category");
            PageDAO pageFac = (PageDAO)PersistFactory.GetPersister("Page");
            PopularCategoryDAO popFac = (PopularCategoryDAO)PersistFactory.GetPersister("PopularCategory");
            // The category is saved first. Then its popular-category links are replaced as a
            // whole, and the page is saved last.
            CatFac.UpdatePersistent(cat);
            // Every existing link owned by this category is deleted, so the given array fully
            // replaces the old list instead of merging with it.
            IList<PopularCategory> OldPopularCategories = popFac.FindAll().Where(c => c.Category.CatID == cat.CatID).ToList();
            foreach (PopularCategory p in OldPopularCategories)
            {
                popFac.MakeTransient(p);
            }
            // A null or empty array leaves the category with no popular links at all.
            if (PopularCategories != null && PopularCategories.Length > 0)
            {
                // Links are numbered from 1 in array order. For example, ids [7, 3] give category
                // 7 SortOrder 1 and category 3 SortOrder 2.
                int SortOrder = 0;
                foreach (int p in PopularCategories)
                {
                    SortOrder++;
                    // The linked subcategory is a new object that carries only the id.
                    // AddCategoryWithDefaultPage instead loads it through LoadCategory.
                    popFac.MakePersistent(new PopularCategory() 
                    { 
                       Category = cat, SortOrder = SortOrder, SubCategory = new Category() { CatID = p } 
                    });
                }
            }
            pageFac.UpdatePersistent(page);
        }

        /// <summary>
        /// Updates the page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void UpdatePage(Page page)
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // The page is saved as given, with no sort order or category changes.
            fac.UpdatePersistent(page);
        }

        /// <summary>
        /// Loads the top level categories.
        /// </summary>
        /// <returns></returns>
        public IList<Category> LoadTopLevelCategories()
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            // Top-level categories are those at Level 1, returned in the order of their trees.
            return fac.FindAll().Where(c => c.Level == 1).OrderBy(c=>c.CatSortOrder).ToList();
        }

        /// <summary>
        /// Loads the categories by parent category.
        /// </summary>
        /// <param name="cat">The cat.</param>
        /// <returns></returns>
        public IList<Category> LoadCategoriesByParentCategory(Category cat)
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            // Finding the children of the given parent is left entirely to the DAO.
            return fac.FindByParentCategory(cat);
        }

        /// <summary>
        /// Loads the page templates.
        /// </summary>
        /// <returns></returns>
        public IList<PageTemplate> LoadPageTemplates()
        {
            PageTemplateDAO fac = (PageTemplateDAO)PersistFactory.GetPersister("PageTemplate");
            return fac.FindAll();
        }

        /// <summary>
        /// Determines whether [is category name exist] [the specified name].
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <returns>
        ///   <c>true</c> if [is category name exist] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCategoryNameExist(string Name)
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            // Returns true when the DAO finds at least one category with this name; how names are
            // matched is up to the DAO.
            return fac.FindCategoriesByName(Name).Count!=0;
        }

        /// <summary>
        /// Adds the category with default page.
        /// </summary>
        /// <param name="cat">The cat.</param>
        /// <param name="page">The page.</param>
        /// <param name="PopularCategories">The popular category ids.</param>
        public void AddCategoryWithDefaultPage(Category cat, Page page, int[] PopularCategories)
        {
            // Fills in the new category's tree fields from its parent, then saves it together with
            // its popular links and a first page. A top-level category is marked by setting PCat
            // to the category itself before the call.
            try
            {
                CategoryDAO CatFac = (CategoryDAO)PersistFactory.GetPersister("Category");
                PageDAO pageFac = (PageDAO)PersistFactory.GetPersister("Page");
                //We will not save it property if th cat.pcat is pointed to cat itself
                //thus we need to handle this situation
                if (cat.PCat != cat)
                {
                    // The caller's parent object is swapped for the one loaded through the DAO, so
                    // the session holds a single object for that id. cat.PCat must not be null
                    // here.
                    cat.PCat = CatFac.FindById(cat.PCat.CatID); // To deal with the exception
                    // Lantera.Models.Util.DAOException: A different object with the same identifier value was already associated with the session   
                    cat.CatSortOrder = cat.PCat.CatSortOrder;
                    // A child joins its parent's tree. It copies the tree's CatSortOrder, takes
                    // one more than GetMaxSortOrder reports for the parent (3 gives 4), and sits
                    // one level below the parent.
                    cat.SubCatSortOrder = CatFac.GetMaxSortOrder(cat.PCat) + 1;
                    cat.Level = cat.PCat.Level + 1;
                }
                else
                {
                    // A new top-level category starts a new tree after the last one and is the
                    // first and only entry at its own level.
                    cat.CatSortOrder = CatFac.GetMaxSortOrder() + 1;
                    cat.SubCatSortOrder = 1;
                    cat.Level = 1;      // For top level categories
                }
                cat.CreatedDate = DateTime.Now;
                // The default page belongs to the new category and is placed first among its
                // pages.
                page.Category = cat;
                page.SortOrder = 1;
                page.CreatedDate = DateTime.Now;
                // The object returned by the save is used from here on. The popular links point to
                // it, and Node is built from its CatID only afterwards.
                cat = CatFac.MakePersistent(cat);
                if (PopularCategories != null && PopularCategories.Length > 0)
                {
                    PopularCategoryDAO popFac = (PopularCategoryDAO)PersistFactory.GetPersister("PopularCategory");
                    int SortOrder = 0;
                    foreach (int c in PopularCategories)
                    {
                        SortOrder++;
                        // Each linked category is loaded by id before the link is saved, and the
                        // links are numbered from 1 in array order.
                        Category category = LoadCategory(c);
                        popFac.MakePersistent(new PopularCategory() 
                        { 
                           SubCategory = category , Category = cat, SortOrder = SortOrder 
                        });
                    }
                }
                // A top-level category is its own parent, so its Node is just its own id, for
                // example "12.". A child appends its id to the parent's Node, so a parent with
                // "5." gives "5.12.".
                if (cat.CatID == cat.PCat.CatID)
                    cat.Node = cat.CatID.ToString() + ".";
                else
                    cat.Node = cat.PCat.Node + cat.CatID.ToString() + ".";
                // The page is saved last, after the category and its links.
                pageFac.MakePersistent(page);
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Loads the category.
        /// </summary>
        /// <param name="CatID">The cat ID.</param>
        /// <returns></returns>
        public Category LoadCategory(int CatID)
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            return fac.FindById(CatID);
        }

        /// <summary>
        /// Resorts the category.
        /// </summary>
        /// <param name="CatID">The cat ID.</param>
        /// <param name="Ref_CatID">The Ref_ cat ID.</param>
        /// <param name="SortDirection">The sort direction.</param>
        public void ResortCategory(int CatID, int Ref_CatID, int SortDirection)
        {
            // Moves category CatID relative to category Ref_CatID. SortDirection 0 makes it the
            // last child of the reference, 1 (Up) places it just before the reference, and -1
            // (Down) places it just after it. Any other value does nothing.
            CategoryDAO CatFac = (CategoryDAO)PersistFactory.GetPersister("Category");
            Category cat = CatFac.FindById(CatID);
            Category RefCat = CatFac.FindById(Ref_CatID);
            // The original node and level are kept because later branches overwrite cat.Node and
            // cat.Level. They still need the old values to find the old subtree and re-level it.
            string CurrentCatNode = cat.Node;
            int CurrentLevel = cat.Level;
            switch (SortDirection)
            {
                case 0:
                    // Case 0 first closes the gap cat leaves among its old neighbours: later trees
                    // step back if cat was top-level, and later siblings step back otherwise.
                    IList<Category> OldBrotherCatsAfter = CatFac.FindCategoriesSortOrderAfter(cat);
                    foreach (Category c in OldBrotherCatsAfter)
                    {
                        if (c.Level == 1)
                            c.CatSortOrder--;
                        else
                            c.SubCatSortOrder--;
                    }
                    // cat becomes a child of RefCat, one level deeper, and joins RefCat's tree
                    // order.
                    cat.Level = RefCat.Level + 1;
                    
                    string oldCatNodeNext = cat.Node;
                    cat.Node = RefCat.Node + cat.CatID.ToString() + ".";
                    cat.CatSortOrder = RefCat.CatSortOrder;
                    // A top-level RefCat is its own parent, so it may appear in its own SubCats.
                    // It is removed before counting, and cat goes after the real children, so 3
                    // children give SubCatSortOrder 4.
                    RefCat.SubCats.Remove(RefCat);
                    cat.SubCatSortOrder = RefCat.SubCats.Count + 1;
                    cat.PCat = RefCat;
                    // The old subtree is found by the node saved before the change. Each member's
                    // node prefix is swapped, so "5.12.20." becomes "7.12.20." when 12 moves under
                    // 7. Level and tree order are then copied from each member's parent, so
                    // parents must come before their children in the result.
                    IList<Category> catsNext = CatFac.FindCategoriesByNode(oldCatNodeNext);
                    foreach (Category c in catsNext)
                    {
                        c.Node = c.Node.Replace(oldCatNodeNext, cat.Node);
                        c.Level = c.PCat.Level + 1;
                        c.CatSortOrder = c.PCat.CatSortOrder;
                    }
                    break;
                // Case 1 (Up) places cat immediately before RefCat, with a separate branch for
                // each pairing of their levels.
                case 1:
                    // Relative node "Up" Refresh remaing current node
                    if (cat.Level == RefCat.Level && RefCat.Level == 1)
                    {
                        // Both are top-level. When cat is earlier, the trees between them step
                        // back one and cat lands just before RefCat. For example, cat 2 and RefCat
                        // 5 give cat 4, the trees at 3 and 4 become 2 and 3, and RefCat stays 5.
                        if (cat.CatSortOrder < RefCat.CatSortOrder)
                        {
                            IList<Category> NewBrotherCatsFromCatAfter = CatFac.FindCategoriesSortOrderAfter(cat);
                            NewBrotherCatsFromCatAfter.Remove(cat);
                            cat.CatSortOrder = RefCat.CatSortOrder - 1;
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                if (c.CatID == RefCat.CatID)
                                    break;
                                c.CatSortOrder -= 1;
                            }
                        }
                        else
                        {
                            // When cat is later, it takes RefCat's order, and RefCat plus every
                            // tree up to cat's old place step forward one. For example, RefCat 2
                            // and cat 5 give cat 2, RefCat 3, and the trees at 3 and 4 become 4
                            // and 5.
                            IList<Category> NewBrotherCatsFromCatAfter = CatFac.FindCategoriesSortOrderAfter(RefCat);
                            NewBrotherCatsFromCatAfter.Remove(RefCat);
                            cat.CatSortOrder = RefCat.CatSortOrder;
                            RefCat.CatSortOrder += 1;
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                if (c.CatID == cat.CatID)
                                    break;
                                c.CatSortOrder += 1;
                            }
                            // RefCat's tree order has changed, so its descendants copy the new
                            // value to keep CatSortOrder shared across the tree.
                            IList<Category> RefCatSubs = CatFac.FindCategoriesByNode(RefCat.Node);
                            RefCatSubs.Remove(RefCat);
                            foreach (Category c in RefCatSubs)
                            {
                                c.CatSortOrder = RefCat.CatSortOrder;
                            }
                        }
                        // In both cases cat's descendants copy its new tree order.
                        IList<Category> CurCatSubs = CatFac.FindCategoriesByNode(cat.Node);
                        CurCatSubs.Remove(cat);
                        foreach (Category c in CurCatSubs)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                        }
                    } // cat.Level == RefCat.Level
                    else if (cat.Level == RefCat.Level)
                    {
                        // Both are at the same deeper level. The same shuffle is applied to
                        // SubCatSortOrder among the categories the DAO returns at that level, and
                        // descendants keep their node and tree order.
                        if (cat.SubCatSortOrder < RefCat.SubCatSortOrder)
                        {
                            IList<Category> NewBrotherCatsFromCatAfter = 
                                CatFac.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            NewBrotherCatsFromCatAfter.Remove(cat);
                            cat.SubCatSortOrder = RefCat.SubCatSortOrder - 1;
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                if (c.CatID == RefCat.CatID)
                                    break;
                                c.SubCatSortOrder -= 1;
                            }
                        }
                        else
                        {
                            IList<Category> NewBrotherCatsFromCatAfter =
                                CatFac.FindCategoriesSortOrderAfterWithSameLevel(RefCat);
                            NewBrotherCatsFromCatAfter.Remove(RefCat);
                            cat.SubCatSortOrder = RefCat.SubCatSortOrder;
                            RefCat.SubCatSortOrder += 1;
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                if (c.CatID == cat.CatID)
                                    break;
                                c.SubCatSortOrder += 1;
                            }                          
                        }
                        // Do not need to update its subcategories in this situation
                        // They are in the same level so no problem
                    }
                    else if (cat.Level < RefCat.Level)
                    { // Need to replace all sub-categories' node
                        // After Cat's redefined nodes, refresh Brother's CatSortOrder
                        IList<Category> NewBrotherCatsFromCatAfter = CatFac.FindCategoriesSortOrderAfter(cat);
                        // cat is shallower than RefCat and moves down to become RefCat's sibling
                        // just before it. While the gap cat leaves is closed, RefCat's in-memory
                        // CatSortOrder is synced in case RefCat was one of the shifted categories.
                        NewBrotherCatsFromCatAfter.Remove(cat);
                        foreach (Category c in NewBrotherCatsFromCatAfter)
                        {
                            // A top-level cat leaves a gap among the trees, a deeper one among
                            // its siblings.
                            if (cat.Level == 1) c.CatSortOrder -= 1; else c.SubCatSortOrder -= 1;
                            // The Ref_Cat will be changed meanwhile so we can refresh Ref_Cat's SubCatOrder
                            if (RefCat.CatID == c.CatID)
                                RefCat.CatSortOrder = c.CatSortOrder;
                        }
                        // Redefine cat's variable
                        cat.Level = RefCat.Level;
                        // cat takes RefCat's parent, level, tree order and sibling position, and
                        // its Node is rebuilt under RefCat's parent.
                        cat.Node = RefCat.PCat.Node + cat.CatID.ToString() + ".";
                        cat.CatSortOrder = RefCat.CatSortOrder;
                        cat.PCat = RefCat.PCat;
                        cat.SubCatSortOrder = RefCat.SubCatSortOrder;
                        // Redefine cat's subcat's variable
                        IList<Category> CatSubCats = CatFac.FindCategoriesByNode(CurrentCatNode);
                        // The descendants are found by the node cat had before the move.
                        CatSubCats.Remove(cat);
                        foreach (Category c in CatSubCats)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                            // Every old descendant moves down by the same number of levels as cat.
                            // For example, cat going from level 1 to level 3 adds 2 to each
                            // descendant's Level.
                            c.Level = c.Level + (RefCat.Level - CurrentLevel);
                            // Redefine its node
                            Category itCat = c;
                            // The node is rebuilt from the parent chain rather than by prefix
                            // replacement. Ids are collected while walking up to the category that
                            // is its own parent, then written root first, so chain 20→12→7 gives
                            // "7.12.20.". Every chain must end at such a self-parented root.
                            List<int> Ints = new List<int>();
                            while (itCat.PCat.CatID != itCat.CatID)
                            {
                                Ints.Add(itCat.CatID);
                                itCat = itCat.PCat;
                            }
                            Ints.Add(itCat.CatID);
                            c.Node = "";
                            for (int iter = Ints.Count - 1; iter >= 0; iter--)
                            {
                                c.Node += Ints[iter].ToString() + ".";
                            }
                        }
                        // RefCat and its later categories at the same level step forward one, so
                        // cat can hold the slot RefCat had.
                        IList<Category> RefCatBrothers = 
                            CatFac.FindCategoriesSortOrderAfterWithSameLevel(RefCat);
                        RefCatBrothers.Remove(RefCat);
                        RefCat.SubCatSortOrder += 1;
                        foreach (Category c in RefCatBrothers)
                        {
                            c.SubCatSortOrder += 1;
                        }
                    }
                    else if (cat.Level >= RefCat.Level)
                    {
                        // Only a cat deeper than RefCat reaches this point, because equal levels
                        // are handled above. When RefCat is top-level, cat is lifted out as a new
                        // tree just before it: later trees step forward, cat takes RefCat's order,
                        // and RefCat moves to the next order.
                        if (RefCat.Level == 1)
                        {
                            // After Cat's redefined nodes, refresh Brother's CatSortOrder
                            IList<Category> NewBrotherCatsRef = CatFac.FindCategoriesSortOrderAfter(RefCat);
                            IList<Category> NewBrotherCatsFromCatAfter = 
                                CatFac.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            NewBrotherCatsFromCatAfter.Remove(cat);
                            NewBrotherCatsRef.Remove(RefCat);

                            foreach (Category c in NewBrotherCatsRef)
                            {
                                c.CatSortOrder += 1;
                            }
                            
                            // Redefine cat's variable
                            cat.CatSortOrder = RefCat.CatSortOrder;
                            // Being its own parent is what marks cat as a root, and the node walks
                            // below stop there.
                            cat.PCat = cat;
                            cat.Node = cat.CatID.ToString() + ".";
                            cat.SubCatSortOrder = 1;
                            cat.Level = 1;
                            RefCat.CatSortOrder += 1;
                            IList<Category> RefCatBrothers = CatFac.FindCategoriesByNode(RefCat.Node);
                            RefCatBrothers.Remove(RefCat);
                            foreach (Category c in RefCatBrothers)
                            {
                                c.CatSortOrder = RefCat.CatSortOrder;
                            }
                            // This is equal to refresh its subcat's variable
                            IList<Category> CatSubCats = CatFac.FindCategoriesByNode(CurrentCatNode);
                            CatSubCats.Remove(cat);
                            foreach (Category c in CatSubCats)
                            {
                                c.CatSortOrder = cat.CatSortOrder;
                                // Descendants rise by as many levels as cat rose. For example, cat
                                // going from level 3 to level 1 takes 2 off each descendant's
                                // Level.
                                c.Level = c.Level - (CurrentLevel - cat.Level);
                                // Redefine its node
                                Category itCat = c;
                                List<int> Ints = new List<int>();
                                while (itCat.PCat.CatID != itCat.CatID)
                                {
                                    Ints.Add(itCat.CatID);
                                    itCat = itCat.PCat;
                                }
                                Ints.Add(itCat.CatID);
                                c.Node = "";
                                for (int iter = Ints.Count - 1; iter >= 0; iter--)
                                {
                                    c.Node += Ints[iter].ToString() + ".";
                                }
                            }
                            // Refresh cat's brothers' subcategorysortorder
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                // The siblings that followed cat under its old parent step back
                                // one to close the gap it left.
                                c.SubCatSortOrder -= 1;
                            }
                        }
                        else if (cat.CatSortOrder == RefCat.CatSortOrder)
                        {
                            // RefCat is below the top level and in the same tree as cat. cat
                            // becomes RefCat's sibling just before it, under RefCat's parent. Any
                            // other combination in this branch changes nothing.
                            IList<Category> NewBrotherCatsRef = 
                                CatFac.FindCategoriesSortOrderAfterWithSameLevel(RefCat);
                            IList<Category> NewBrotherCatsFromCatAfter = 
                                CatFac.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            NewBrotherCatsFromCatAfter.Remove(cat);
                            NewBrotherCatsRef.Remove(RefCat);

                            foreach (Category c in NewBrotherCatsRef)
                            {
                                c.SubCatSortOrder += 1;
                            }

                            // Move cat in front of RefCat under the same parent
                            cat.SubCatSortOrder = RefCat.SubCatSortOrder;
                            cat.PCat = RefCat.PCat;
                            cat.Node = RefCat.PCat.Node + cat.CatID.ToString() + ".";
                            cat.Level = RefCat.Level;
                            RefCat.SubCatSortOrder += 1;
                            IList<Category> CatSubCats = CatFac.FindCategoriesByNode(CurrentCatNode);
                            CatSubCats.Remove(cat);
                            // cat stays in the same tree, so its descendants keep their
                            // CatSortOrder and only their levels and nodes are rewritten.
                            foreach (Category c in CatSubCats)
                            {
                                c.Level = c.Level - (CurrentLevel - cat.Level);
                                // Redefine its node
                                Category itCat = c;
                                List<int> Ints = new List<int>();
                                while (itCat.PCat.CatID != itCat.CatID)
                                {
                                    Ints.Add(itCat.CatID);
                                    itCat = itCat.PCat;
                                }
                                Ints.Add(itCat.CatID);
                                c.Node = "";
                                for (int iter = Ints.Count - 1; iter >= 0; iter--)
                                {
                                    c.Node += Ints[iter].ToString() + ".";
                                }
                            }
                            // Refresh cat's brothers' subcategorysortorder
                            foreach (Category c in NewBrotherCatsFromCatAfter)
                            {
                                c.SubCatSortOrder -= 1;
                            }
                        }
                    }
                    break;
                // Case -1 (Down) places cat immediately after RefCat.
                case -1:
                    // Relative node "Down" Refresh next node
                    if (cat.Level == RefCat.Level && cat.Level == 1)
                    {
                        // Cat moves to just after RefCat. From before it, the categories in
                        // between move up one, cat takes RefCat's position, and RefCat's tree steps
                        // back one; from after it, the categories in between move down one.
                        IList<Category> MyBrotherCatsAfter = CatFac.FindCategoriesSortOrderAfter(cat);
                        IList<Category> MySubCats = CatFac.FindCategoriesByNode(cat.Node);
                        MyBrotherCatsAfter.Remove(cat);
                        MySubCats.Remove(cat);
                        // For example, cat 2 and RefCat 5 give: the trees at 3 and 4 become 2 and
                        // 3, cat takes 5, and RefCat steps back to 4 together with its subtree.
                        if (cat.CatSortOrder < RefCat.CatSortOrder)
                        {
                            foreach (Category c in MyBrotherCatsAfter)
                            {
                                if (c.CatID == RefCat.CatID)
                                    break;
                                c.CatSortOrder -= 1;
                            }
                            cat.CatSortOrder = RefCat.CatSortOrder;
                            RefCat.CatSortOrder -= 1;
                            foreach (Category c in CatFac.FindCategoriesByNode(RefCat.Node))
                                c.CatSortOrder = RefCat.CatSortOrder;
                        }
                        else
                        {
                            foreach (Category c in CatFac.FindCategoriesSortOrderAfter(RefCat))
                                if (c.CatSortOrder < cat.CatSortOrder) c.CatSortOrder += 1;
                            cat.CatSortOrder = RefCat.CatSortOrder + 1;
                        }
                        // cat's descendants copy whatever tree order cat ended with.
                        foreach (Category c in MySubCats)
                        {
                            c.CatSortOrder = cat.CatSortOrder;
                        }
                    }
                    else if (cat.Level == RefCat.Level)
                    { 
                        // Both are at the same deeper level, and the branch acts only when they
                        // share a tree. cat's later neighbours up to RefCat step back one, cat
                        // takes RefCat's SubCatSortOrder, and RefCat drops one, so cat ends up
                        // after it.
                        if (cat.CatSortOrder == RefCat.CatSortOrder)
                        {
                            IList<Category> MyBrotherCatsAfter = CatFac.FindCategoriesSortOrderAfter(cat);
                            MyBrotherCatsAfter.Remove(cat);
                            foreach (Category c in MyBrotherCatsAfter)
                            {
                                if (c.CatID == RefCat.CatID)
                                    break;
                                c.SubCatSortOrder -= 1;
                            }
                            cat.SubCatSortOrder = RefCat.SubCatSortOrder;
                            RefCat.SubCatSortOrder -= 1;
                        }
                    }
                    else if (cat.Level > RefCat.Level)
                    {
                        // Need to replace all sub-categories' node
                        if (RefCat.Level == 1)
                        {
                            // cat is deeper and RefCat is top-level, so cat becomes a new tree
                            // right after RefCat. Here MyBrotherCatsAfter holds cat's subtree,
                            // found by cat's node before that node is rewritten.
                            IList<Category> NewBrotherCatsRef = CatFac.FindCategoriesSortOrderAfter(RefCat);
                            IList<Category> MyBrotherCatsAfter = CatFac.FindCategoriesByNode(cat.Node);
                            // cat's old same-level neighbours are queried before cat is changed,
                            // so the list reflects its old position.
                            IList<Category> NewBrotherCatsCat = CatFac.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            MyBrotherCatsAfter.Remove(cat);
                            NewBrotherCatsRef.Remove(RefCat);
                            foreach (Category c in NewBrotherCatsRef)
                            {
                                c.CatSortOrder += 1;
                            }
                            // The trees after RefCat have already stepped forward one, which frees
                            // the order right after RefCat for cat.
                            cat.CatSortOrder = RefCat.CatSortOrder + 1;
                            cat.Level = 1;
                            cat.Node = cat.CatID.ToString() + ".";
                            cat.PCat = cat;
                            cat.SubCatSortOrder = 1;
                            // cat's sub' variable
                            foreach (Category c in MyBrotherCatsAfter)
                            {
                                c.CatSortOrder = cat.CatSortOrder;
                                // Descendants take cat's tree order and rise by as many levels as
                                // cat rose.
                                c.Level = c.Level - (CurrentLevel - cat.Level);
                                // Redefine its node
                                Category itCat = c;
                                List<int> Ints = new List<int>();
                                // The node is rebuilt by walking up to the self-parented root,
                                // just as in the Up branches.
                                while (itCat.PCat.CatID != itCat.CatID)
                                {
                                    Ints.Add(itCat.CatID);
                                    itCat = itCat.PCat;
                                }
                                Ints.Add(itCat.CatID);
                                c.Node = "";
                                for (int iter = Ints.Count - 1; iter >= 0; iter--)
                                {
                                    c.Node += Ints[iter].ToString() + ".";
                                }
                            }
                            foreach (Category c in NewBrotherCatsCat)
                            {
                                // The neighbours found before the move step back one to close the
                                // gap cat left.
                                c.SubCatSortOrder -= 1;
                            }
                        }
                    }
                    break;
                default:
                    // Unknown directions leave every category unchanged.
                    break;
            }
        }

        /// <summary>
        /// Deletes the category.
        /// </summary>
        /// <param name="CatID">The cat ID.</param>
        public void DeleteCategory(int CatID)
        {
            try
            {
                CategoryDAO catFac = (CategoryDAO)PersistFactory.GetPersister("Category");
                // An unknown id finds no category, and nothing is changed.
                Category cat = catFac.FindById(CatID);
                if (cat != null)
                {
                    // The DAO removes the category. Then later trees or siblings close the gap,
                    // just as in the other DeleteCategory overload.
                    catFac.DeleteCategoriesByCategory(cat);
                    IList<Category> cats = catFac.FindCategoriesSortOrderAfter(cat);
                    foreach (Category c in cats)
                    {
                        if (cat.Level == 1)
                            c.CatSortOrder--;
                        else
                            c.SubCatSortOrder--;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with only the message, so callers
                // do not see the original exception type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        /// <param name="PageGUID">The page GUID.</param>
        /// <returns></returns>
        public Page LoadPage(Guid PageGUID)
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // The page is looked up by its GUID key through the DAO.
            return fac.FindById(PageGUID);
        }

        /// <summary>
        /// Shows the admin menus.
        /// </summary>
        /// <param name="ActionName">Name of the action.</param>
        /// <returns></returns>
        public IList<AdminMenu> ShowAdminMenus(string ActionName)
        {
            AdminMenuDAO fac = (AdminMenuDAO)PersistFactory.GetPersister("AdminMenu");
            // The DAO selects the menus by action name.
            return fac.ShowAdminMenus(ActionName);
        }

        /// <summary>
        /// Determines whether [is current admin section] [the specified admin section action name].
        /// </summary>
        /// <param name="AdminSectionActionName">Name of the admin section action.</param>
        /// <param name="PageActionName">Name of the page action.</param>
        /// <returns>
        ///   <c>true</c> if [is current admin section] [the specified admin section action name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCurrentAdminSection(string AdminSectionActionName, string PageActionName)
        {   
            try
            {
                // Returns true when any menu for the page action belongs to a section with the
                // given action name. Any exception while loading or matching, for example a menu
                // with no section, gives false.
                IList<AdminMenu> amenus = ShowAdminMenus(PageActionName);
                AdminMenu am = amenus.FirstOrDefault(m => m.AdminSection.ActionName == AdminSectionActionName);
                if (am != null)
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
        /// Load the pages belonged to category
        /// </summary>
        /// <param name="cat"></param>
        /// <returns>A list of pages</returns>
        public IList<Page> LoadPages(Category cat)
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // Pages are filtered in memory after FindAll by comparing category ids, so cat only
            // needs its CatID set.
            return fac.FindAll().Where(c => c.Category.CatID == cat.CatID).ToList();
        }

        /// <summary>
        /// Load all pages
        /// </summary>
        /// <returns></returns>
        public IList<Page> LoadPages()
        {
            PageDAO fac = (PageDAO)PersistFactory.GetPersister("Page");
            // Returns every page with no filtering or ordering.
            return fac.FindAll();
        }

        /// <summary>
        /// Load all categories
        /// </summary>
        /// <returns></returns>
        public IList<Category> LoadCategories()
        {
            CategoryDAO fac = (CategoryDAO)PersistFactory.GetPersister("Category");
            // Returns every category at all levels, in the order the DAO gives.
            return fac.FindAll();
        }
    }
}
