/*
 * Keeps a tree of sitemap categories and their pages consistent across adds, deletes and moves. A
 * top-level category is its own PCat and has Level 1, while a nested one sits one Level below its
 * parent. Node spells the path from the top as category IDs, each followed by a dot, so 12 under 9
 * under 2 has "2.9.12.". Adding fills the placement fields from the parent, persists the category
 * to obtain its ID, builds Node from that ID and then persists the default page. Deleting removes
 * pages, then categories, then closes the sort-order gap. ResortCategory rewrites placement fields
 * of loaded categories in place and calls no persist method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OblaTro.Models.Interface.PersistInterface;
using OblaTro.Models.Interface.ServiceInterface;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Entities.Module;

namespace OblaTro.Services
{
    public class SitemapManager : ISitemapManager
    {

        private CategoryDAO categoryDAO;
        private PageDAO pageDAO;
        /// <summary>
        /// Page removal and page updates go through this manager, while page lookup and insertion
        /// use pageDAO directly.
        /// </summary>
        private IPageManager pageManager;
        private IMultipleLangDAO multipleLangDAO;

        public SitemapManager(CategoryDAO CategoryDAO, PageDAO PageDAO, IPageManager PageManager, IMultipleLangDAO MultipleLangDAO)
        {
            categoryDAO = CategoryDAO;
            pageDAO = PageDAO;
            pageManager = PageManager;
            multipleLangDAO = MultipleLangDAO;
        }


        /// <summary>
        /// Insert a new Sitemap.Category object into database.
        /// (it will retutn the newly created object. The created object is readonly)
        /// </summary>
        public Category AddCategory(Category cat)
        {
            // Sets none of the placement fields; AddCategoryWithDefaultPage is where Level, both
            // sort orders and Node get filled.
            return categoryDAO.MakePersistent(cat);
        }

        /// <summary>
        /// This method will may be update : 
        /// 1) Category details
        /// 2) The page within when create a category
        /// </summary>
        /// <param name="cat">Category details</param>
        /// <param name="page">The page within when create a category</param>
        public void UpdateCategory(Category cat, Page page)
        {
            // The two updates are separate calls, so a failure in the page update comes after the
            // category update has already been issued.
            categoryDAO.UpdatePersistent(cat);
            pageManager.UpdatePage(page);
        }

        /// <summary>
        /// Delete the given category
        /// </summary>
        /// <param name="cat"></param>
        public void DeleteCategory(Category cat)
        {
            // Reloads by CatID so the deletion works on the stored Level and sort orders, not on
            // whatever the caller's copy holds.
            cat = categoryDAO.FindById(cat.CatID);

            // Every page is loaded and filtered in memory; only pages whose Category has exactly
            // this CatID are collected, not those of its subcategories.
            IList<Page> pages = pageDAO.FindAll().Where(p => p.Category.CatID == cat.CatID).ToList();


            foreach (Page page in pages)
            {
                // A details page is reloaded as a DetailsPage so the manager's details-specific
                // delete receives that type; every other page goes through DeletePage.
                if (page.IsDetailsPage())
                {
                    DetailsPage dPage = pageManager.LoadDetailsPage(page.PageGUID);
                    pageManager.DeleteDetailsPage(dPage);
                }
                else pageManager.DeletePage(page);

            }
            categoryDAO.DeleteCategoriesByCategory(cat);
            categoryDAO.MakeTransient(cat);

            // The gap query runs after removal but uses cat's in-memory Level and sort orders. For
            // a top-level category at CatSortOrder 2 among 1 to 4, the entries at 3 and 4 move to
            // 2 and 3; for a nested one, the later SubCatSortOrder values shift down one instead.
            IList<Category> sortList = categoryDAO.FindCategoriesSortOrderAfter(cat);
            foreach (Category node in sortList)
            {
                if (cat.Level == 1) node.CatSortOrder = node.CatSortOrder - 1;
                else node.SubCatSortOrder = node.SubCatSortOrder - 1;

            }
        }

        /// <summary>
        /// Loads the category by the id
        /// </summary>
        public Category LoadCategory(int CatID)
        {
            return categoryDAO.FindById(CatID);
        }

        /// <summary>
        /// Loads all the categories
        /// </summary>
        public IList<Category> LoadCategories()
        {
            return categoryDAO.FindAll();
        }

        /// <summary>
        /// Loads the top-level categories
        /// </summary>
        public IList<Category> LoadTopLevelCategories()
        {
            // Level 1 marks a top-level category; both the filter and the CatSortOrder ordering
            // run in memory over every category.
            return categoryDAO.FindAll().Where(c => c.Level == 1).OrderBy(c => c.CatSortOrder).ToList();
        }

        /// <summary>
        /// The second-level categories (or the categories below the top level)
        /// </summary>
        /// <param name="cat">Parent Node</param>
        public IList<Category> LoadCategoriesByParentCategory(Category cat)
        {
            return categoryDAO.FindByParentCategory(cat);
        }


        /// <summary>
        /// Boolean operator to identify if the category name 
        /// is existed in the current node or not
        /// </summary>
        /// <param name="Name">Category Name</param>
        public bool IsCategoryNameExist(string Name)
        {
            // The lookup receives only the name, so true means at least one category came back for
            // it; no parent or node takes part.
            return categoryDAO.FindCategoriesByName(Name).Count > 0;
        }

        /// <summary>
        /// When user insert a new category, a default page is created as well
        /// </summary>
        public void AddCategoryWithDefaultPage(Category cat, Page page)
        {
            try
            {
                // A PCat that is cat itself marks a new top-level category; any other PCat is
                // taken as the parent and must carry a valid CatID, and a null PCat throws on the
                // next line.
                if (cat.PCat != cat)
                {
                    // The parent is reloaded so its stored values drive the placement: a parent at
                    // Level 2 for which GetMaxSortOrder returns 3 gives the new child Level 3 and
                    // SubCatSortOrder 4, inside the parent's CatSortOrder branch.
                    cat.PCat = categoryDAO.FindById(cat.PCat.CatID);
                    cat.CatSortOrder = cat.PCat.CatSortOrder;
                    cat.SubCatSortOrder = categoryDAO.GetMaxSortOrder(cat.PCat) + 1;
                    cat.Level = cat.PCat.Level + 1;
                }
                else
                {
                    // A new top-level branch goes after the current highest CatSortOrder, e.g. 5
                    // when GetMaxSortOrder returns 4, and is first among its own siblings.
                    cat.CatSortOrder = categoryDAO.GetMaxSortOrder() + 1;
                    cat.SubCatSortOrder = 1;
                    cat.Level = 1;
                }
                cat.CreatedDate = DateTime.Now;

                page.Category = cat;
                page.SortOrder = 1;
                page.CreatedDate = DateTime.Now;
                
                

                // The category is stored before Node is built, because Node ends with the CatID,
                // which is read from the persisted instance.
                cat = categoryDAO.MakePersistent(cat);               

                // A self-parented category gets just its own ID, e.g. "7."; a child appends its ID
                // to the parent's Node, so "2.9." with ID 7 gives "2.9.7.".
                if (cat.CatID == cat.PCat.CatID) cat.Node = cat.CatID + ".";
                else cat.Node = cat.PCat.Node + cat.CatID + ".";          

                pageDAO.MakePersistent(page);
            }
            catch (Exception ex)
            {
                throw ex;
            }


        } 
      

        

        /// <summary>
        /// Moves a category relative to Ref_CatID: 0 puts it under the reference, 1 before it, -1
        /// after it; any other value changes nothing. Top-level order lives in CatSortOrder and
        /// every descendant carries its top ancestor's CatSortOrder, while order among siblings
        /// lives in SubCatSortOrder.
        /// </summary>
        public void ResortCategory(int CatID, int Ref_CatID, int SortDirection)
        {
            //SortDirection == 0 is - be a child of it 

            Category cat = categoryDAO.FindById(CatID);
            // Both IDs must name existing categories, since fields of both results are read
            // without a null check.
            Category refCategory = categoryDAO.FindById(Ref_CatID);


            // The old path and depth are kept because cat's Node and Level are overwritten before
            // its descendants are looked up by oldNode and shifted by the depth change.
            string oldNode = cat.Node;
            int oldLevel = cat.Level;

            switch (SortDirection)
            {
                case 0://should be putting under someone
                    // Closes the gap the category leaves at its old position before it takes the
                    // reference's CatSortOrder: later branches, children and all, after a top-level
                    // category, its siblings after a nested one.
                    IList<Category> downlist = categoryDAO.FindCategoriesSortOrderAfter(cat);
                    foreach (Category downNode in downlist)
                    {
                        if (cat.Level == 1) downNode.CatSortOrder = downNode.CatSortOrder - 1;
                        else downNode.SubCatSortOrder = downNode.SubCatSortOrder - 1;
                    }
                    
                    // Cat lands one level below the reference, with the reference's path as its
                    // prefix and the reference's CatSortOrder, so it joins that top-level branch.
                    cat.Level = refCategory.Level + 1;
                    cat.Node = refCategory.Node + cat.CatID + ".";
                    
                    cat.CatSortOrder = refCategory.CatSortOrder;
                    // It goes last among the reference's children, as a new child does.
                    cat.SubCatSortOrder = categoryDAO.GetMaxSortOrder(refCategory) + 1;
                    cat.PCat = refCategory;
                    

                    
                        // Descendants under the old path swap that prefix for the new one: with
                        // oldNode "4.9." and new Node "2.9.", "4.9.11." becomes "2.9.11.". Level
                        // comes from the parent's in-memory Level, so a child is right when its
                        // parent is cat or was updated earlier in this loop.
                        IList<Category> descendants = categoryDAO.FindCategoriesByNode(oldNode);
                        foreach (Category node in descendants)
                        {
                            node.Node = node.Node.Replace(oldNode, cat.Node);
                            node.Level = node.PCat.Level + 1;
                            node.CatSortOrder = node.PCat.CatSortOrder;
                        }
                    

                    break;
                case 1: //should be putting up or after someone
                    #region Swap the SortOrder between the 2 siblings nodes
                    // With both at top level, CatSortOrder alone orders them, and each branch's
                    // descendants are set to follow their root.
                    if (cat.Level == refCategory.Level && refCategory.Level == 1)
                    {
                        // Moving forward, e.g. A1 B2 C3 D4 with A placed before D: A takes 3, the
                        // loop drops B to 1 and C to 2 and stops at D, giving B1 C2 A3 D4.
                        if (cat.CatSortOrder < refCategory.CatSortOrder)
                        {
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(cat);
                            afterlist.Remove(cat);
                            cat.CatSortOrder = refCategory.CatSortOrder - 1;

                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == refCategory.CatID) break;
                                node.CatSortOrder = node.CatSortOrder - 1;
                            }
                        }
                        else
                        {
                            // Moving backward, e.g. D placed before B in A1 B2 C3 D4: D takes 2, B
                            // goes to 3, entries listed after B up to D rise by one so C becomes
                            // 4, and B's descendants then take B's new value.
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(refCategory);
                            afterlist.Remove(refCategory);
                            cat.CatSortOrder = refCategory.CatSortOrder;
                            refCategory.CatSortOrder = refCategory.CatSortOrder + 1;

                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == cat.CatID) break;
                                node.CatSortOrder = node.CatSortOrder + 1;
                            }

                            IList<Category> sharedCatSortOrderNodes = categoryDAO.FindCategoriesByNode(refCategory.Node);
                            sharedCatSortOrderNodes.Remove(refCategory);
                            foreach (Category node in sharedCatSortOrderNodes)
                            {
                                node.CatSortOrder = refCategory.CatSortOrder;
                            }
                        }

                        // Cat's descendants take cat's final CatSortOrder whichever way it moved,
                        // so any shift the loops above gave them does not last.
                        IList<Category> sharedCatSortOrderNodes2 = categoryDAO.FindCategoriesByNode(cat.Node);
                        sharedCatSortOrderNodes2.Remove(cat);
                        foreach (Category node in sharedCatSortOrderNodes2)
                        {
                            node.CatSortOrder = cat.CatSortOrder;
                        }


                    }
                    else if (cat.Level == refCategory.Level)
                    {
                        // Same level below the top: the same forward and backward shifts as above,
                        // applied to SubCatSortOrder among same-level followers; parent, Node and
                        // CatSortOrder stay unchanged.
                        if (cat.SubCatSortOrder < refCategory.SubCatSortOrder)
                        {
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            afterlist.Remove(cat);
                            cat.SubCatSortOrder = refCategory.SubCatSortOrder - 1;

                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == refCategory.CatID) break;
                                node.SubCatSortOrder = node.SubCatSortOrder - 1;
                            }
                        }
                        else
                        {
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                            afterlist.Remove(refCategory);
                            cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                            refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;

                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == cat.CatID) break;
                                node.SubCatSortOrder = node.SubCatSortOrder + 1;
                            }
                        }
                    }//when target is different level 
                    #endregion
                    #region moving higher level up to a lower level cat 
                    else if (cat.Level < refCategory.Level) //moving higher level up to a lower level cat
                    {
                        // Cat is shallower than the reference and takes the reference's place
                        // among the reference's siblings, moving down to the reference's Level.
                        IList<Category> overalllist = categoryDAO.FindCategoriesSortOrderAfter(cat);
                        overalllist.Remove(cat);
                        foreach (Category node in overalllist)
                        {
                            // A top-level category leaves a gap among the branches, a deeper one
                            // among its siblings.
                            if (cat.Level == 1) node.CatSortOrder = node.CatSortOrder - 1; else node.SubCatSortOrder = node.SubCatSortOrder - 1;
                            // When the reference is among the shifted entries, its CatSortOrder is
                            // set from that entry, so cat, which copies the reference's value
                            // below, gets the value after the gap closes.
                            if (refCategory.CatID == node.CatID)
                            refCategory.CatSortOrder = node.CatSortOrder;
                        }

                        //Reset the Level and SortOrder by the target
                        cat.Level = refCategory.Level;
                        // Cat takes the reference's parent, path prefix, level, CatSortOrder and
                        // SubCatSortOrder slot; the reference is pushed back one further down.
                        cat.Node = refCategory.PCat.Node + cat.CatID + ".";

                        cat.CatSortOrder = refCategory.CatSortOrder;
                        cat.PCat = refCategory.PCat;
                        cat.SubCatSortOrder = refCategory.SubCatSortOrder;

                        //Sort Children Node
                        IList<Category> childrenHasSameSortOrder = categoryDAO.FindCategoriesByNode(oldNode);
                        childrenHasSameSortOrder.Remove(cat);
                        // Each descendant moves by the same depth change as cat: going from Level
                        // 2 to Level 4 adds 2, so a former Level 3 child becomes Level 5.
                        foreach (Category node in childrenHasSameSortOrder)
                        {
                            node.CatSortOrder = cat.CatSortOrder;
                            node.Level = node.Level + (refCategory.Level - oldLevel);

                            Category c = node;
                            List<int> nodes = new List<int>();
                            

                            // Node is rebuilt from the PCat chain rather than by prefix
                            // replacement: IDs are collected up to the self-parented top category,
                            // then written top first, so 12 under 9 under 2 yields "2.9.12.". The
                            // walk stops only at a category that is its own parent, and cat's new
                            // PCat is already set when it runs.
                            while (c.PCat.CatID != c.CatID)
                            {
                                nodes.Add(c.CatID);
                                c = c.PCat;
                            }
                            nodes.Add(c.CatID);
                            node.Node = "";
                            for (int i = nodes.Count - 1; i >= 0; i--) node.Node += nodes[i] + ".";
                        }

                        // The reference and its listed same-level followers move back one, e.g.
                        // the reference from 2 to 3 and followers at 3 and 4 to 4 and 5; cat took
                        // the reference's old value above.
                        IList<Category> afterlist2 = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                        afterlist2.Remove(refCategory);

                        refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;
                        foreach (Category node in afterlist2)
                        {                           
                            node.SubCatSortOrder = node.SubCatSortOrder + 1;
                        }
                    }       
                    #endregion
                    #region when to be a sibling
                    else if (cat.Level >= refCategory.Level)
                    {
                        if (refCategory.Level == 1)//Top Category Problem is different from the rest
                        {
                            // Cat leaves its parent to become a top-level branch in the
                            // reference's place. Its old same-level followers are read before its
                            // fields change, to close its old gap later. Every entry after the
                            // reference moves back one, so a reference at 3 leaves cat at 3, the
                            // reference at 4 and a former 4 at 5.
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(refCategory);
                            IList<Category> siblingsAfter = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(cat);
                            siblingsAfter.Remove(cat);
                            afterlist.Remove(refCategory);

                            foreach (Category node in afterlist) node.CatSortOrder = node.CatSortOrder + 1;

                            cat.CatSortOrder = refCategory.CatSortOrder;
                            cat.PCat = cat;
                            cat.Node = cat.CatID + ".";
                            cat.SubCatSortOrder = 1;
                            cat.Level = 1;

                            refCategory.CatSortOrder = refCategory.CatSortOrder + 1;
                            // The reference's descendants follow its new CatSortOrder, so its
                            // branch stays together.
                            IList<Category> ChildCategory = categoryDAO.FindCategoriesByNode(refCategory.Node);
                            ChildCategory.Remove(refCategory);
                            foreach (Category node in ChildCategory)
                            {
                                node.CatSortOrder = refCategory.CatSortOrder;
                            }

                            IList<Category> sortingChildArrays = categoryDAO.FindCategoriesByNode(oldNode);
                            sortingChildArrays.Remove(cat);
                            // Cat's descendants rise by the levels cat lost, e.g. from oldLevel 3
                            // to 1 a Level 4 child becomes Level 2. They also take cat's
                            // CatSortOrder and get their paths rebuilt.
                            foreach (Category node in sortingChildArrays)
                            {
                                node.CatSortOrder = cat.CatSortOrder;
                                node.Level = node.Level - (oldLevel - cat.Level);

                                Category c = node;
                                List<int> nodes = new List<int>();

                                while (c.PCat.CatID != c.CatID)
                                {
                                    nodes.Add(c.CatID);
                                    c = c.PCat;
                                }
                                nodes.Add(c.CatID);
                                node.Node = "";
                                for (int i = nodes.Count - 1; i >= 0; i--) node.Node += nodes[i] + ".";
                            }

                            // Cat's old siblings after it move up one to close the gap it left.
                            foreach (Category node in siblingsAfter)
                            {
                                node.SubCatSortOrder = node.SubCatSortOrder - 1;
                            }
                        }
                        else
                        {
                            // With a nested reference, a category is moved only when it is in the
                            // same top-level branch, that is with equal CatSortOrder; CatSortOrder
                            // then stays as it is for cat and its descendants.
                            if (cat.CatSortOrder == refCategory.CatSortOrder)
                            {
                                // The reference's followers are read before cat takes the
                                // reference's SubCatSortOrder slot, and cat's old followers before
                                // it leaves, so both lists reflect the old positions.
                                IList<Category> afterlist3 = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(refCategory);
                                IList<Category> siblingsAfter = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(cat);
                                siblingsAfter.Remove(cat);
                                afterlist3.Remove(refCategory);

                                foreach (Category node in afterlist3) node.SubCatSortOrder = node.SubCatSortOrder + 1;

                                cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                                cat.PCat = refCategory.PCat;
                                cat.Node = refCategory.PCat.Node + cat.CatID + ".";
                                cat.Level = refCategory.Level;

                                refCategory.SubCatSortOrder = refCategory.SubCatSortOrder + 1;

                                IList<Category> sortingChildArrays = categoryDAO.FindCategoriesByNode(oldNode);
                                sortingChildArrays.Remove(cat);
                                foreach (Category node in sortingChildArrays)
                                {                                    
                                    node.Level = node.Level - (oldLevel - cat.Level);

                                    Category c = node;
                                    List<int> nodes = new List<int>();

                                    while (c.PCat.CatID != c.CatID)
                                    {
                                        nodes.Add(c.CatID);
                                        c = c.PCat;
                                    }
                                    nodes.Add(c.CatID);
                                    node.Node = "";
                                    for (int i = nodes.Count - 1; i >= 0; i--) node.Node += nodes[i] + ".";
                                }


                                foreach (Category node in siblingsAfter)
                                {
                                    node.SubCatSortOrder = node.SubCatSortOrder - 1;
                                }
                            }
                        }
                    }
                    #endregion
                    break;
                case -1://should be putting after someone
                    // Placing after a top-level sibling that sorts later: items between move up
                    // one, the category takes the reference's slot, and the reference's branch
                    // moves back one. From after it, the items between move down one instead.
                    if (cat.Level == refCategory.Level && cat.Level == 1)
                    {
                        // Both lists are read before any value changes, while cat still holds its
                        // old CatSortOrder and Node.
                        IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(cat);
                        IList<Category> childrenHasSameSortOrder = categoryDAO.FindCategoriesByNode(cat.Node);
                        afterlist.Remove(cat);
                        childrenHasSameSortOrder.Remove(cat);
                        if (cat.CatSortOrder < refCategory.CatSortOrder)
                        {
                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == refCategory.CatID)
                                    break;
                                node.CatSortOrder = node.CatSortOrder - 1;

                            }

                            cat.CatSortOrder = refCategory.CatSortOrder;
                            refCategory.CatSortOrder = refCategory.CatSortOrder - 1;
                            // The reference's whole branch, found by its Node, takes the
                            // reference's lowered value.
                            foreach (Category node in categoryDAO.FindCategoriesByNode(refCategory.Node)) node.CatSortOrder = refCategory.CatSortOrder;
                        }
                        else
                        {
                            // Each listed entry after the reference whose CatSortOrder is below
                            // cat's old value moves back one, descendants included; cat then takes
                            // one more than the reference's value.
                            foreach (Category node in categoryDAO.FindCategoriesSortOrderAfter(refCategory))
                                if (node.CatSortOrder < cat.CatSortOrder) node.CatSortOrder = node.CatSortOrder + 1;
                            cat.CatSortOrder = refCategory.CatSortOrder + 1;
                        }
                        foreach (Category node in childrenHasSameSortOrder)
                        {
                            node.CatSortOrder = cat.CatSortOrder;
                        }
                    }
                    else if (cat.Level == refCategory.Level)
                    {
                        // Nested siblings are moved only within one top-level branch. E.g. a1 b2
                        // c3 with a placed after c: b drops to 1, the loop stops at c, then a
                        // takes 3 and c becomes 2.
                        if (cat.CatSortOrder == refCategory.CatSortOrder)
                        {
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(cat);
                            afterlist.Remove(cat);
                            foreach (Category node in afterlist)
                            {
                                if (node.CatID == refCategory.CatID)
                                    break;
                                node.SubCatSortOrder = node.SubCatSortOrder - 1;

                            }

                            cat.SubCatSortOrder = refCategory.SubCatSortOrder;
                            refCategory.SubCatSortOrder = refCategory.SubCatSortOrder - 1;
                        }
                    }
                    else if (cat.Level > refCategory.Level)
                    {
                        // Cat leaves its parent and becomes the top-level branch right after the
                        // reference: later branches move back one, cat takes the reference's value
                        // plus one, and its descendants rise by the levels cat lost and get
                        // rebuilt paths.
                        if (refCategory.Level == 1)//Top Category Problem is different from the rest
                        {
                            IList<Category> afterlist = categoryDAO.FindCategoriesSortOrderAfter(refCategory);
                            IList<Category> childrenHasSameSortOrder = categoryDAO.FindCategoriesByNode(cat.Node);
                            // Cat's same-level followers are read before its Level and
                            // SubCatSortOrder change, so the final loop works on its old position.
                            IList<Category> sortingAfterCategoryBySubCategorySortOrder = categoryDAO.FindCategoriesSortOrderAfterWithSameLevel(cat); 
                            childrenHasSameSortOrder.Remove(cat);

                            foreach (Category node in afterlist) node.CatSortOrder = node.CatSortOrder + 1;

                            cat.CatSortOrder = refCategory.CatSortOrder + 1;
                            cat.Level = 1;
                            cat.Node = cat.CatID + ".";
                            cat.PCat = cat;
                            cat.SubCatSortOrder = 1;
                                                        

                            foreach (Category node in childrenHasSameSortOrder)
                            {
                                node.CatSortOrder = cat.CatSortOrder;
                                node.Level = node.Level - (oldLevel - cat.Level);

                                Category c = node;
                                List<int> nodes = new List<int>();

                                while (c.PCat.CatID != c.CatID)
                                {
                                    nodes.Add(c.CatID);
                                    c = c.PCat;
                                }
                                nodes.Add(c.CatID);
                                node.Node = "";
                                for (int i = nodes.Count - 1; i >= 0; i--) node.Node += nodes[i] + ".";
                            }

                            foreach (Category node in sortingAfterCategoryBySubCategorySortOrder)
                            {
                                node.SubCatSortOrder = node.SubCatSortOrder - 1;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// To support api, delete by cat id
        /// 
        /// each category deleted must remain there 
        /// </summary>
        /// <param name="CatID"></param>
        public void DeleteCategory(int CatID)
        {
            // Unlike the Category overload, this one deletes no pages and does not call
            // MakeTransient on cat; it runs DeleteCategoriesByCategory and then shifts later sort
            // orders down one, as that overload does. An unknown CatID changes nothing.
            Category cat = categoryDAO.FindById(CatID);
            if (cat != null)
            {


                categoryDAO.DeleteCategoriesByCategory(cat);

                IList<Category> sortList = categoryDAO.FindCategoriesSortOrderAfter(cat);

                foreach (Category node in sortList)
                {
                    if (cat.Level == 1) node.CatSortOrder = node.CatSortOrder - 1;
                    else node.SubCatSortOrder = node.SubCatSortOrder - 1;

                }

            }
        }

        /// <summary>
        /// Same placement, Node building and page insertion as the two-argument overload, followed
        /// by storing the given language entries.
        /// </summary>
        public void AddCategoryWithDefaultPage(Category cat, Page page, IList<MultipleLang> multipleLangs)
        {
            try
            {
                if (cat.PCat != cat)
                {
                    cat.PCat = categoryDAO.FindById(cat.PCat.CatID);
                    cat.CatSortOrder = cat.PCat.CatSortOrder;
                    cat.SubCatSortOrder = categoryDAO.GetMaxSortOrder(cat.PCat) + 1;
                    cat.Level = cat.PCat.Level + 1;
                }
                else
                {
                    cat.CatSortOrder = categoryDAO.GetMaxSortOrder() + 1;
                    cat.SubCatSortOrder = 1;
                    cat.Level = 1;
                }
                cat.CreatedDate = DateTime.Now;

                page.Category = cat;
                page.SortOrder = 1;
                page.CreatedDate = DateTime.Now;



                cat = categoryDAO.MakePersistent(cat);

                if (cat.CatID == cat.PCat.CatID) cat.Node = cat.CatID + ".";
                else cat.Node = cat.PCat.Node + cat.CatID + ".";

                page = pageDAO.MakePersistent(page);

                // Entries are stored after the category and page, each stamped with the current
                // time; multipleLangs must not be null, or the foreach throws after the category
                // and page have already been stored.
                foreach (MultipleLang ml in multipleLangs)
                {
                    ml.CreatedDate = DateTime.Now;
                    multipleLangDAO.MakePersistent(ml);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }



}
