namespace OblaTro.Models.Entities.Sitemap
{
    /// <summary>
    /// A page that shows one item of the page it is the details page for, such as one news item.
    /// ItemNum is the number taken from the address and is not stored.
    /// </summary>
    public class DetailsPage : Page
    {
        public virtual Page PageDetailsFor { get; set; }
        public virtual int ItemNum { get; set; }

        public override bool IsDetailsPage()
        {
            return true;
        }
    }
}
