using System;
using System.Collections;
using System.Collections.Generic;
using OblaTro.Models.Entities.Sitemap;
using OblaTro.Models.Interface.PersistInterface;
using NHibernate;

namespace OblaTro.Persists
{
    public class CategoryDAOImpl : GenericNHibernateDAO<Category,int>, CategoryDAO
    {
        public CategoryDAOImpl(IUnitOfWork IUnitOfWork) : base(IUnitOfWork) { }
        public CategoryDAOImpl() { }

        public IList<Category> FindByParentCategory(Category cat)
        {
            // This matches CatID as a whole part of Node: a dot is put before Node, so CatID 5
            // gives "%.5.%", which matches ".5." and ".3.5." but not ".15.".
            return _IUnitOfWork.Session.CreateQuery("select from Category c where concat('.', c.Node) like :Cat order by c.SubCatSortOrder")
                         .SetString("Cat", "%." + cat.CatID + ".%")
                         .List<Category>();
        }

        public IList<Category> FindCategoriesByName(string Name)
        {
            return _IUnitOfWork.Session.CreateQuery("select from Category c where c.Name =:Name")
                .SetString("Name", Name)
                .List<Category>();
        }

        public int GetMaxSortOrder(Category cat)
        {
            // Highest sub-sort order among the children of the given parent; SetEntity compares by
            // the parent's identifier.
            return _IUnitOfWork.Session.CreateQuery("select max(c.SubCatSortOrder) from Category c where c.PCat =:PCat")
                                       .SetEntity("PCat", cat)
                                       .UniqueResult<int>();
        }

        public int GetMaxSortOrder()
        {
            // Highest top-level sort order over every category.
            return _IUnitOfWork.Session.CreateQuery("select max(c.CatSortOrder) from Category c")
                                       .UniqueResult<int>();
        }


        /// <summary>
        /// Finds all category after the given sort order.
        /// </summary>
        /// <param name="cat">
        /// A <see cref="Category"/>
        /// </param>
        /// <returns>
        /// A <see cref="IList{Category}"/>
        /// </returns>
        public IList<Category> FindCategoriesSortOrderAfter(Category cat)
        {
            // Level 1 compares CatSortOrder; any other level compares SubCatSortOrder among the
            // categories of the same parent.
            if (cat.Level == 1)
            {
                return _IUnitOfWork.Session.CreateQuery("select from Category c where c.CatSortOrder > :SortOrder order by c.CatSortOrder asc")
                                       .SetInt32("SortOrder", cat.CatSortOrder)
                                       .List<Category>();

            }
            else
            {
                return _IUnitOfWork.Session.CreateQuery("select from Category c where c.PCat = :PCat and c.SubCatSortOrder > :SubCatSortOrder order by c.SubCatSortOrder asc")
                                       .SetEntity("PCat", cat.PCat)
                                       .SetInt32("SubCatSortOrder", cat.SubCatSortOrder)
                                       .List<Category>();
            }
        }


        /// <summary>
        /// Finds all category after the given sort order with same level.
        /// </summary>
        /// <param name="cat">
        /// A <see cref="Category"/>
        /// </param>
        /// <returns>
        /// A <see cref="IList{Category}"/>
        /// </returns>
        public IList<Category> FindCategoriesSortOrderAfterWithSameLevel(Category cat)
        {
            // Level 1 stays among level-1 categories; deeper levels keep to the same Level and the
            // same parent.
            if (cat.Level == 1)
            {
                return _IUnitOfWork.Session.CreateQuery("select from Category c where c.Level = 1 and c.CatSortOrder > :SortOrder order by c.CatSortOrder asc")
                                       .SetInt32("SortOrder", cat.CatSortOrder)
                                       .List<Category>();
            }
            else
            {
                return _IUnitOfWork.Session.CreateQuery("select from Category c where c.Level =:Level and c.PCat = :PCat and c.SubCatSortOrder > :SubCatSortOrder order by c.SubCatSortOrder asc")
                                       .SetInt32("Level", cat.Level)
                                       .SetEntity("PCat", cat.PCat)
                                       .SetInt32("SubCatSortOrder", cat.SubCatSortOrder)
                                       .List<Category>();
            }
        }


        public IList<Category> FindCategoriesByNode(string Node)
        {
            // Prefix match: the category with this Node and every Node starting with it, top-level
            // order first, then sub order.
            return _IUnitOfWork.Session.CreateQuery("select from Category c where c.Node like :Node order by c.CatSortOrder asc, c.SubCatSortOrder asc ")
                                       .SetString("Node", Node + "%")
                                       .List<Category>();
        }

        public void DeleteCategoriesByCategory(Category cat)
        {
            // This form loads every match and deletes them one by one, including cat itself since
            // its own Node starts with the prefix; rows go at flush.
            foreach (Category c in _IUnitOfWork.Session.CreateQuery("select from Category c where c.Node like :Node").SetString("Node", cat.Node + "%").List<Category>()) _IUnitOfWork.Session.Delete(c);
        }

        //find all cats with provided cat ids 
        public IList<Category> FindCategories(int[] CatIDs)
        {
            // Each ID becomes a bound parameter; unknown or repeated IDs add no extra rows.
            return _IUnitOfWork.Session.CreateQuery("select from Category c where c.CatID in (:CatIDs)").SetParameterList("CatIDs", CatIDs).List<Category>();
        }

    }
}
