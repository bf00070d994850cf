/*
 * Models system users. User holds the shared key, level, user number, type, group, active flag and
 * creation time. Staff extends it with personal, job and pay details. Because Staff inherits every
 * User property, a Staff object can be used wherever a User is expected. No property checks its
 * value.
 */
using System;

namespace OblaTro.Models.Entities.Account
{
    public class User
    {
        public virtual Guid ID { get; set; }
        public virtual int Level { get; set; }
        public virtual int UserNum { get; set; }
        public virtual UserType UserType { get; set; }  //Admin,Member,Staff.
        public virtual UserGroup UserGroup { get; set; }
        public virtual bool Active { get; set; }
        public virtual DateTime CreatedDate { get; set; }
    }

    public class Staff : User
    {
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string MobilePhone { get; set; }
        public virtual DateTime DOB { get; set; }
        public virtual string CompanyPhone { get; set; }
        public virtual string Email { get; set; }
        public virtual string Address { get; set; }
        public virtual string DepartmentName { get; set; }
        public virtual string Position { get; set; }
        public virtual JobType JobType { get; set; }
        public virtual string BankAccount { get; set; }
        /// <summary>
        /// This PaymentType is the one from the Module namespace, qualified because that namespace
        /// is not imported here.
        /// </summary>
        public virtual Module.PaymentType PaymentType { get; set; }
        public virtual PaymentCycle PaymentCycle { get; set; }
        public virtual int PayDay { get; set; }
        public virtual decimal PayAmount { get; set; }  //Hourly, Salary.
    }
}
