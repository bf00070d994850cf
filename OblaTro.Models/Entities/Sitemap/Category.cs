/*
 * A node in a category tree: PCat links to the parent, SubCats to the children, and Pages to the
 * pages held by the category, with sort orders and display flags alongside. The top-level
 * constructor makes a category its own parent, and the child constructor takes the parent as an
 * argument. No constructor fills SubCats or Pages, sets Level or Node, or adds a child to its
 * parent's SubCats.
 */
using System;
using System.Collections.Generic;
using OblaTro.Models.Entities.Item;

namespace OblaTro.Models.Entities.Sitemap
{
    public class Category
    {
        public virtual int CatID
        {
            get;
            set;
        }
       
        /// <summary>
        /// A category built by the top-level constructor points to itself here, so code that walks
        /// up the tree must stop when PCat equals the current category, not only on null.
        /// </summary>
        public virtual Category PCat
        {
            get;
            set;
        }

        /// <summary>
        /// Null until assigned, because no constructor creates it.
        /// </summary>
        public virtual ISet<Category> SubCats
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }

        public virtual string Desc
        {
            get;
            set;
        }
         
        public virtual Image Image
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor sets this, so it stays 0 unless assigned.
        /// </summary>
        public virtual int Level
        {
            get;
            set;
        }

        /// <summary>
        /// No constructor sets this, so it stays null unless assigned.
        /// </summary>
        public virtual string Node
        {
            get;
            set;
        }        

        public virtual int CatSortOrder
        {
            get;
            set;
        }

        public virtual int SubCatSortOrder
        {
            get;
            set;
        }

        /// <summary>
        /// Switch, whether this category can display in sitemap or not 
        /// </summary>
        public virtual bool CanShowInSitemap
        {
            get;
            set;
        }

        public virtual ISet<Page> Pages
        {
            get;
            set;
        }

        public virtual DateTime CreatedDate
        {
            get;
            set;
        }

        public virtual bool Visible
        {
            get;
            set;
        }
        public virtual bool Active
        {
            get;
            set;
        }

        public virtual bool ShowInMainMenu
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves every member at its default: CatID 0 and all references null.
        /// </summary>
        public Category()
        {
        }

        /// <summary>
        /// Sets only the key; PCat, Name and the collections stay null.
        /// </summary>
        public Category(int CatID)
        {
            this.CatID = CatID;
        }

        /// <summary>
        /// Assigning PCat = this marks the category as top-level by making it its own parent
        /// instead of leaving the link null.
        /// </summary>
        public Category(string Name, string Desc, int CatSortOrder, int SubCatSortOrder, DateTime CreatedDate, bool Visible, bool Active)
        {
            this.PCat = this;
            this.Name = Name;
            this.Desc = Desc;
            this.CatSortOrder = CatSortOrder;
            this.SubCatSortOrder = SubCatSortOrder;
            this.CreatedDate = CreatedDate;
            this.Visible = Visible;
            this.Active = Active;
        }

        /// <summary>
        /// The parent's SubCats is not updated here, so the two sides of the link match only if the
        /// caller also adds the child to that set.
        /// </summary>
        public Category(Category PCat, string Name, string Desc, int CatSortOrder, int SubCatSortOrder, DateTime CreatedDate, bool Visible, bool Active)
        {
            this.PCat = PCat;
            this.Name = Name;
            this.Desc = Desc;
            this.CatSortOrder = CatSortOrder;
            this.SubCatSortOrder = SubCatSortOrder;
            this.CreatedDate = CreatedDate;
            this.Visible = Visible;
            this.Active = Active;
        }
        
    }
    /// <summary>
    /// Pairs a category with a subcategory plus a SortOrder; nothing here checks that SubCategory
    /// lies under Category.
    /// </summary>
    public class PopularCategory
    {
        public virtual Guid ID { get; set; }
        public virtual Category Category { get; set; }
        public virtual Category SubCategory { get; set; }
        public virtual int SortOrder { get; set; }
    }	
    
}
