/*
 * An invoice for one Order. It holds an invoice number string, an integer serial number, the sent
 * date, the bill-to name and address parts, the payment term and a note.
 */
using System;

namespace OblaTro.Models.Entities.Module
{
    public class Invoice
    {
        public virtual Guid ID { get; set; }
        public virtual string InvoiceNum { get; set; }
        public virtual int SerialNo { get; set; }
        /// <summary>
        /// Sent date.
        /// </summary>
        public virtual DateTime InvoiceDate { get; set; }
        public virtual string BillToName { get; set; }
        public virtual string BillToAddress { get; set; }
        public virtual string BillToSuburb { get; set; }
        public virtual string BillToCity { get; set; }
        public virtual string Term { get; set; }
        public virtual Order Order { get; set; }
        public virtual string Note { get; set; }
    }
}
