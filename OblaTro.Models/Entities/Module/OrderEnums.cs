using OblaTro.Models.Entities.Account;

namespace OblaTro.Models.Entities.Module
{
    // Order Status Related.

    public enum OrderStatus
    {
        /// <summary>
        /// Enums in this file start at 1, so 0 means unset; the numeric values are what get stored,
        /// so keep existing members in order.
        /// </summary>
        New_Order = 1, // only user action
        Pending,	// admin operation
        Processed,    //admin operation
        Cancelled,    //admin operation
    }

    public enum ShippingStatus
    {
        In_Wharehouse = 1, //status = 1, admin operation
        Pending,        // status = 2, admin operation
        On_The_Way,        // status = 3, admin Operation
        Arrived,        // status = 4, only user action
        Returned,        // status = 5, only user action
    }

    // Payment Related.

    public enum PaymentStatus
    {
        Unpaid = 1, //only Admin operation
        Partly_Paid,
        Paid,
        Refund
    }

    public enum PaymentType
    {
        Credit_Card = 1,	// 1 -> credit card
        Cheque,		// 2 -> cheque
        Cash,		    // 3 -> cash
        Bank_Transfer,
        /// <summary>
        /// Terms lets a warehouse customer pay later instead of at checkout.
        /// </summary>
        Terms,      //Warehouse customer pay by terms.
        Other       //Customer use pay pal, Or other online pay methods.
    }


    // Shipping Details Related.

    public enum ShippingType
    {
        Email = 1, //package status = 1
        Parcel_Delivery, // package status = 2
        Pick_Up        // package status = 3 
    }

    public enum ShippingChargeCalcMethod
    {
        /// <summary>
        /// Selects which order figure (item count, weight or price) drives the shipping charge.
        /// </summary>
        Calculate_by_item_number = 1,
        Calculate_by_weight,
        Calculate_by_price
    }

    public enum SearchType
    {
        Keyword = 1,   // 1-by Keyword
        ProductID       // 2-by Product id
    }
}
