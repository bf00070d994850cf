/*
 * Finds a single invoice by its number or by its order's number, and flushes the session when
 * asked.
 */
using System;
using OblaTro.Models.Entities.Module;
using OblaTro.Models.Interface;
using OblaTro.Models.Interface.PersistInterface;
using Lantevik.Generic.Persists.NHibernate;

namespace OblaTro.Persists
{
    public class InvoiceDAOImpl : GenericNHibernateDAO<Invoice, Guid>, InvoiceDAO
    {
        public Invoice FindByInvoiceNum(string InvoiceNum)
        {
            // UniqueResult returns null when no invoice matches and throws if more than one does.
            return Session.CreateQuery("select from Invoice i where i.InvoiceNum =:InvoiceNum").SetString("InvoiceNum", InvoiceNum).UniqueResult<Invoice>();
        }

        public Invoice FindByOrder(int OrderNum)
        {
            // The path i.Order.OrderNum makes NHibernate join through the Order association to
            // compare the order number.
            return Session.CreateQuery("select from Invoice i where i.Order.OrderNum = :OrderNum").SetInt32("OrderNum", OrderNum).UniqueResult<Invoice>();
        }

        public void Commit()
        {
            // Flush pushes pending session changes to the database but does not commit a
            // transaction.
            Session.Flush();
        }
    }
}
