/*
 * A plain data holder: eight string fields, each behind a read/write property with no checks, so
 * any value, null included, is stored as given. GetProductFromHtml sets every property in one
 * object initializer and uses empty strings for anything the pages did not yield.
 */
namespace OblaTro.Util
{
    /// <summary>
    /// Holds one product read from a shop page by GetProductFromHtml; each field is a string
    /// exactly as taken from the page.
    /// </summary>
    public class ProductObject
    {
        private string _Title;
        private string _DetailLink;
        /// <summary>
        /// Both image links are built from the same FORM_GOODS_ID value, one in the small folder
        /// and one in the big folder.
        /// </summary>
        private string _SmlImgLink;
        private string _BigImgLink;
        /// <summary>
        /// Taken from the "Item：" row of the detail page.
        /// </summary>
        private string _Barcode;
        /// <summary>
        /// Taken from the "Features：" row.
        /// </summary>
        private string _ShortDesc;
        /// <summary>
        /// Holds HTML markup, the inner HTML of a GoodsDetailsWarp div, not plain text.
        /// </summary>
        private string _FullDesc;
        /// <summary>
        /// Kept as text, so it must be parsed before any arithmetic.
        /// </summary>
        private string _Price;

        public string Title
        {
            get { return this._Title; }
            set { this._Title = value; }
        }
        public string DetailLink
        {
            get { return this._DetailLink; }
            set { this._DetailLink = value; }
        }
        public string SmlImgLink
        {
            get { return this._SmlImgLink; }
            set { this._SmlImgLink = value; }
        }
        public string BigImgLink
        {
            get { return this._BigImgLink; }
            set { this._BigImgLink = value; }
        }
        public string Barcode
        {
            get { return this._Barcode; }
            set { this._Barcode = value; }
        }
        public string ShortDesc
        {
            get { return this._ShortDesc; }
            set { this._ShortDesc = value; }
        }
        public string FullDesc
        {
            get { return this._FullDesc; }
            set { this._FullDesc = value; }
        }
        public string Price
        {
            get { return this._Price; }
            set { this._Price = value; }
        }
    }
}
