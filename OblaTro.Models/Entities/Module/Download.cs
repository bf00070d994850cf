using System;

namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// A file offered for download, shown as a kind of content.
    /// </summary>
    public class Download : Content
    {
        public virtual string ShortDesc { get; set; }
        public virtual Item.Image CoverImage { get; set; }
        public virtual string FileSize { get; set; }
        public virtual string FileFormat { get; set; }
        public virtual string DownloadLink { get; set; }
        public virtual DateTime UploadedDate { get; set; }
    }
}
