/*
 * Holds one area record tying a listing to a city and suburb by a Guid ID, with each field read
 * and written only through its virtual property.
 */
using System;

namespace Lantera.Models.Entities.Module {
	public class ListingArea {

		private Guid id;
		private Listing listing;
		private City city;
		private Suburb suburb;

		/// <summary>
		/// Sets nothing, so listing, city and suburb stay null until assigned.
		/// </summary>
		public ListingArea() {
		}

		public virtual Guid ID {
			get => id;
			set => id = value;
		}

		public virtual Listing Listing {
			get => listing;
			set => listing = value;
		}

		public virtual City City {
			get => city;
			set => city = value;
		}

		public virtual Suburb Suburb {
			get => suburb;
			set => suburb = value;
		}
	}
}
