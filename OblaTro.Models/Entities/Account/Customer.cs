/*
 * Entity types for a customer, the customer's typed accounts and contact records, and a
 * wholesaler's application, details and supplier references. Customer holds sets of Account and
 * CustomerInformation, and its getters look up the first entry of a requested type in those sets.
 * When a set is null, empty or has no match, the getters return 0 or an empty string rather than
 * throwing. Every member is virtual, so a subclass can override any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OblaTro.Models.Entities.Account
{
    public enum Gender
    {
        /// <summary>
        /// Male is 0, the enum default, so a Gender that is never assigned reads as Male.
        /// </summary>
        Male,
        Female
    }

    public enum CustomerInformationType
    {
        /// <summary>
        /// Numbering starts at 1, so Delivery_Information is 2 and the default value 0 matches no
        /// named member.
        /// </summary>
        Billing_Information = 1,
        Delivery_Information,
    }

    public enum AccountType
    {
        /// <summary>
        /// Normal is 1, so an AccountType left at its default of 0 matches no named member and
        /// finds no account in GetAccount.
        /// </summary>
        Normal = 1,
    }

    public enum ApplicationStatus        
    {
        New_Application,            // status = 0
        Pending,            // status = 1
        Approved,        // status = 2 
        Declined            // status = 3
    }

    public class Customer : User
    {
        public virtual ISet<CustomerInformation> CustomerInformations
        {
            get;
            set;
        }

        public virtual ISet<Account> Accounts
        {
            get;
            set;
        }

        public virtual bool AcceptNewsletter
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the first account whose type matches, or null when Accounts is null, empty or
        /// has no such account; the null check keeps Where from throwing on a missing set. If two
        /// accounts share a type, an ISet gives no order, so which one is returned is not fixed.
        /// </summary>
        public virtual Account GetAccount(AccountType AccountType)
        {
            if (this.Accounts != null && this.Accounts.Count > 0)
            {
                return this.Accounts.Where(a => a.AccountType == AccountType).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// A missing account yields 0, so callers cannot tell a missing account from one holding a
        /// zero balance.
        /// </summary>
        public virtual decimal GetBalance(AccountType AccountType)
        {
            Account account = GetAccount(AccountType);

            if (account != null)
            {
                return account.Balance;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same lookup and zero fallback as GetBalance, but reads Points.
        /// </summary>
        public virtual decimal GetPoints(AccountType AccountType)
        {
            Account account = GetAccount(AccountType);

            if (account != null)
            {
                return account.Points;
            }
            return 0;
        }

        /// <summary>
        /// A customer with no account of this type gets a rate of 0.
        /// </summary>
        public virtual decimal GetDiscountRate(AccountType AccountType)
        {
            Account account = GetAccount(AccountType);

            if (account != null)
            {
                return account.DiscountRate;
            }
            return 0;
        }

        /// <summary>
        /// Returns PointsRewardRate, not Points, with the same zero fallback.
        /// </summary>
        public virtual decimal GetPointsRate(AccountType AccountType)
        {
            Account account = GetAccount(AccountType);

            if (account != null)
            {
                return account.PointsRewardRate;
            }
            return 0;
        }

        /// <summary>
        /// Takes the first contact record of the given type; the result is an empty string when
        /// there is no record, but null when a record exists and its Email is null.
        /// </summary>
        public virtual string GetEmail(CustomerInformationType CustInfoType)
        {
            string email = String.Empty;

            if (this.CustomerInformations != null && this.CustomerInformations.Count > 0)
            {
                CustomerInformation custInfo = this.CustomerInformations.Where(c => c.CustomerInformationType == CustInfoType).FirstOrDefault();
                if (custInfo != null)
                {
                    email = custInfo.Email;
                }
            }

            return email;
        }

        /// <summary>
        /// Works like GetEmail but reads FullName, with the same empty-string versus null
        /// behaviour.
        /// </summary>
        public virtual string GetFullName(CustomerInformationType CustInfoType)
        {
            string fullName = String.Empty;

            if (this.CustomerInformations != null && this.CustomerInformations.Count > 0)
            {
                CustomerInformation custInfo = this.CustomerInformations.Where(c => c.CustomerInformationType == CustInfoType).FirstOrDefault();
                if (custInfo != null)
                {
                    fullName = custInfo.FullName;
                }
            }

            return fullName;
        }
    }

    /// <summary>
    /// Holds the balance, points and rates that Customer's getters read, and refers back to its
    /// owning Customer.
    /// </summary>
    public class Account
    {
        public virtual Guid ID { get; set; }
        public virtual decimal Balance { get; set; }
        public virtual decimal Points { get; set; }
        public virtual decimal DiscountRate { get; set; }
        public virtual decimal PointsRewardRate { get; set; }
        public virtual string  Memo { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual AccountType AccountType { get; set; }
        public virtual DateTime UpdatedTime { get; set; }
    }

    /// <summary>
    /// An application whose status was never set holds 0, which is New_Application.
    /// </summary>
    public class WholesalerApplication
    {
        public virtual Guid ID { get; set; }
        public virtual Customer Customer { get; set; }
        // 0 -> New Application, 1 -> Pending, 2 -> Approved, 3 -> Declined 
        public virtual ApplicationStatus ApplicationStatus { get; set; }

        public virtual string Memo { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual DateTime UpdatedTime { get; set; }

    }

    /// <summary>
    /// Street and postal addresses are kept in separate fields. DOB is nullable but Gender is not,
    /// so an unset Gender reads as Male.
    /// </summary>
    public class WholesalerInformation
    {
        public virtual Guid ID { get; set; }
        public virtual string CompanyType { get; set; }
        public virtual string Title { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string FamilyName { get; set; }
        public virtual DateTime? DOB { get; set; }
        public virtual Gender Gender { get; set; }
        public virtual string IDType { get; set; }
        public virtual string IDNum { get; set; }
        public virtual string Company { get; set; }
        public virtual string GSTNumber { get; set; }
        public virtual string Address { get; set; }
        public virtual string Suburb { get; set; }
        public virtual string City { get; set; }
        public virtual string PostCode { get; set; }
        public virtual string PostalAddress { get; set; }
        public virtual string PostalPostCode { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Fax { get; set; }
        public virtual string Email { get; set; }
        public virtual string Website { get; set; }        
        public virtual Customer Customer { get; set; }
        public virtual DateTime CreatedDate { get; set; }        

        public virtual ISet<WholesalerReference> WholesalerReferences { get; set; }
    }

    /// <summary>
    /// Each reference points back to the WholesalerInformation whose WholesalerReferences set
    /// contains it.
    /// </summary>
    public class WholesalerReference
    {
        public virtual Guid ID { get; set; }
        public virtual string Supplier { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Address { get; set; }
        public virtual WholesalerInformation WholesalerInformation { get; set; }
    }
}
