/*
 * Models the catalogue. Product is the searchable item, and ProductRelatedProductList,
 * ProductCategory and ProductImage link it to related products, further categories and images,
 * each with its own sort order. Price and Point give per-role amounts for a product and carry
 * lookup methods that scan a supplied list. Comment, Address and the Country, Region, City, Suburb
 * chain are plain records alongside; a City links to a Country and, where one exists, a Region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iesi.Collections.Generic;
using NHibernate.Search.Attributes;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// NHibernate Search indexes Product in the index named Product and uses ID as the document
    /// key.
    /// </summary>
    [Indexed(Index = "Product")]
    public class Product
    {
        [DocumentId]
        public virtual Guid ID { get; set; }
        public virtual int ProductNum { get; set; }
        /// <summary>
        /// Barcode, Title, ShortDescription and Description are tokenized for full-text search but
        /// not stored in the index, so their values must be read from the loaded entity rather than
        /// from search hits.
        /// </summary>
        [Field(NHibernate.Search.Attributes.Index.Tokenized, Store = Store.No)]
        public virtual string Barcode { get; set; }
        [Field(NHibernate.Search.Attributes.Index.Tokenized, Store = Store.No)]
        public virtual string Title { get; set; }
        [Field(NHibernate.Search.Attributes.Index.Tokenized, Store = Store.No)]
        public virtual string ShortDescription { get; set; }
        [Field(NHibernate.Search.Attributes.Index.Tokenized, Store = Store.No)]
        public virtual string Description { get; set; }
        /// <summary>
        /// Besides this single Category, ProductCategory rows can link the product to further
        /// categories with display dates and a sort order.
        /// </summary>
        public virtual Sitemap.Category Category { get; set; }
        public virtual bool DispInHomepage { get; set; }
        public virtual string AccessRoles { get; set; }
        public virtual Item.Image Image { get; set; }
        public virtual int StockNum { get; set; }
        public virtual string Memo { get; set; }
        public virtual bool IsPackage { get; set; }
        public virtual bool Visible { get; set; }   //True = Disp. False = Not Disp.
        public virtual DateTime CreatedDate { get; set; }
    }

    public class ProductRelatedProductList
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual Product RelatedProduct { get; set; }
        public virtual int SortOrder { get; set; }
    }

    public class ProductCategory
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual Sitemap.Category Category { get; set; }
        /// <summary>
        /// DispDateFrom and DispDateEnd bound the period during which the product shows in that
        /// category.
        /// </summary>
        public virtual DateTime DispDateFrom { get; set; }
        public virtual DateTime DispDateEnd { get; set; }
        public virtual int SortOrder { get; set; }
    }

    public class ProductImage
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual Item.Image Image { get; set; }
        public virtual int SortOrder { get; set; }
    }

    public class Price
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual string Role { get; set; }    //Guest,RegisterMember.
        public virtual decimal AmountExclGST { get; set; }
        public virtual DateTime DateFrom { get; set; }
        public virtual DateTime DateEnd { get; set; }

        /// <summary>
        /// Returns the first entry in PriceList with the same product ID, an ordinal-equal Role
        /// (two nulls count as equal), and a window containing the current time with both ends
        /// inclusive. Returns null if nothing matches, and list order decides between overlapping
        /// windows. The method ignores the instance it is called on. Product and each entry's
        /// Product must be non-null, and DateTime.Now is read twice, once per bound.
        /// </summary>
        public virtual Price GetPrice(Product Product, string Role, IList<Price> PriceList)
        {
            return (from p in PriceList
                    where
                        p.Product.ID == Product.ID &&
                        string.Equals(p.Role, Role) &&
                        DateTime.Now >= p.DateFrom && p.DateEnd >= DateTime.Now
                    select p).FirstOrDefault();
        }
    }

    public class Point
    {
        public virtual Guid ID { get; set; }
        public virtual Product Product { get; set; }
        public virtual string Role { get; set; }    //Guest,RegisterMember.
        public virtual decimal Amount { get; set; }

        /// <summary>
        /// Matches the same way as GetPrice but with no date window: returns the first Point with
        /// the same product ID and an ordinal-equal Role, or null if none matches.
        /// </summary>
        public virtual Point GetPoint(Product Product, string Role, IList<Point> PointList)
        {
            return (from p in PointList
                    where
                        p.Product.ID == Product.ID &&
                        string.Equals(p.Role, Role)
                    select p).FirstOrDefault();
        }
    }

    public class Comment
    {
        public virtual int CommentID { get; set; }
        public virtual string Title { get; set; }
        public virtual string Body { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual bool Active { get; set; }

        /// <summary>
        /// CustomerName 將用於 validate，若不為 null，則表示此列註解為公眾輸入的。
        /// </summary>
        public virtual string CustomerName { get; set; } 
    }

    public class Address
    {
        public virtual Guid ID { get; set; }
        public virtual string AddressLine { get; set; }
        public virtual Suburb Suburb { get; set; }
        public virtual City City { get; set; }
        public virtual string GettingThereInstruction { get; set; }
        public virtual string PostCode { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class Country
    {
        public virtual int CountryID { get; set; }
        public virtual string Name { get; set; }
        /// <summary>
        /// Country keeps Cities directly as well as through Regions, since a City's Region may be
        /// absent.
        /// </summary>
        public virtual ISet<Region> Regions { get; set; }
        public virtual ISet<City> Cities { get; set; }
    }

    public class Region
    {
        public virtual int RegionID { get; set; }
        public virtual string Name { get; set; }
        public virtual Country Country { get; set; }
        public virtual ISet<City> Cities { get; set; }
    }

    public class City
    {
        public virtual int CityID { get; set; }
        public virtual string Name { get; set; }
        public virtual Region Region { get; set; }  //No Region For Some Country.
        public virtual Country Country { get; set; }
        public virtual ISet<Suburb> Suburbs { get; set; }
    }

    public class Suburb
    {
        public virtual int SuburbID { get; set; }
        public virtual string Name { get; set; }
        public virtual City City { get; set; }
    }
}
