/*
 * Holds one product licence and converts it to and from its key form: three characters of product
 * ID, six of sales order ID, then a signed day count from referenceDate, where -1 means no expiry.
 * A licence that is not activated can still be usable for ActivationChallengeData.DaysToRemind
 * days, counted from ActivationDateTime. IsActive, ActiveByInitialCourtesyTime,
 * InactiveByInitialCourtesyTimeElapsed, IsExpired and ExpiryDate all measure time against
 * LicenseManager.Now.
 */
using System;
using System.Globalization;

namespace Melmevo.Licensing
{
	/// <summary>
	/// Container for license data. Transforms license key to its readable form and vice versa.
	/// </summary>
	[Serializable()]
	public class LicenseData
	{
		/// <summary>
		/// Day zero of the encoded expiry: a key whose count is 365 expires 365 days after this
		/// date, and ToString subtracts it back out.
		/// </summary>
		private static DateTime referenceDate = new DateTime(2010, 1, 1);

		private string productID;

		private string salesOrderId;

		private DateTime? expiryDate;

		private bool isActivated;

		private DateTime? activationDateTime;



		private ActivationChallengeData activationChallengeData;

		/// <summary>
		/// Construct new license data.
		/// </summary>
		/// <param name="productId">3-character product identifier.</param>
		/// <param name="salesOrderId">6-character sales order identifier.</param>
		/// <param name="expiryDate">License expiry date.
		/// <value>NULL</value> value is used for non-restricted usage (forever).</param>
		/// <exception cref="ArgumentException">Thrown if product code or sales order ID have invalid format.</exception>
		public LicenseData(string productId, string salesOrderId, DateTime? expiryDate)
		{
			if (productId == null || productId.Length != 3)
			{
				throw new ArgumentException("productId must be of length 3", "productId");
			}

			if (salesOrderId.Trim().Length != 6)
			{
				throw new ArgumentException("salesOrderId must be of length 6", "salesOrderId");
			}
			productId = productId.PadLeft(3, '0');
			this.productID = productId;
			this.salesOrderId = salesOrderId;
			this.expiryDate = expiryDate;
		}

		/// <summary>
		/// Create license data from a license key and activate it.
		/// </summary>
		/// <param name="value">License key to parse.</param>
		/// <param name="activationDateTime">The date from which to invoke the activation period.</param>
		public LicenseData(string value, bool isActivated, DateTime? activationDateTime)
		{
			productID = value.Substring(0, 3);
			salesOrderId = value.Substring(3, 6);
			// Everything after the ninth character is the day count, so the count may have any
			// number of digits. For example, a count of 100 gives referenceDate plus 100 days.
			int tmp = Convert.ToInt32(value.Substring(9), CultureInfo.InvariantCulture);
			if (tmp == -1)
				expiryDate =  null;
			else
				expiryDate = referenceDate.Add(new TimeSpan(tmp, 0, 0, 0));
			this.isActivated = isActivated;
			this.activationDateTime = activationDateTime;
		}

		/// <summary>
		/// Builds a licence from a key that is not activated yet; its courtesy period runs for
		/// data.DaysToRemind days from registrationDateTime.
		/// </summary>
		public LicenseData(string value, ActivationChallengeData data, DateTime? registrationDateTime)
		{
			productID = value.Substring(0, 3);
			salesOrderId = value.Substring(3, 6);
			int tmp = Convert.ToInt32(value.Substring(9), CultureInfo.InvariantCulture);
			if (tmp == -1)
				expiryDate = null;
			else
				expiryDate = referenceDate.Add(new TimeSpan(tmp, 0, 0, 0));
			this.activationChallengeData = data;
			isActivated = false;
			this.activationDateTime = registrationDateTime;
		}


		internal LicenseData(string productId, string salesOrderId, DateTime? expiryDate, bool isactive)
		{
			if (productId == null || productId.Length != 3)
			{
				throw new ArgumentException("productId must be of length 3", "productId");
			}

			if (salesOrderId.Trim().Length != 6)
			{
				throw new ArgumentException("salesOrderId must be of length 6", "salesOrderId");
			}
			productId = productId.PadLeft(3, '0');
			this.productID = productId;
			this.salesOrderId = salesOrderId;
			this.expiryDate = expiryDate;
			this.isActivated = isactive;

		}

		/// <summary>
		/// 3-character product identifier.
		/// </summary>
		public string ProductId
		{
			get
			{
				return productID;
			}
		}

		/// <summary>
		/// 6-character sales order identifier.
		/// </summary>
		public string SalesOrderId
		{
			get
			{
				return salesOrderId;
			}
		}

		/// <summary>
		/// Expiry date for a license. NULL value is used for non-restricted (forever) license.
		/// </summary>
		public DateTime? ExpiryDate
		{
			get
			{
				// During the courtesy period the reported expiry is the end of that period, not
				// the key's date. With DaysToRemind 30 and 10.5 days elapsed, dayCount is 19.5 and
				// the result is Now plus 18.5 days.
				if (ActiveByInitialCourtesyTime)
				{
					double dayCount = activationChallengeData.DaysToRemind - (LicenseManager.Now.Value - this.ActivationDateTime.Value).TotalDays;
					return LicenseManager.Now.Value.AddDays(dayCount-1);
				}
				else
				{
					return expiryDate;
				}
			}
		}

		/// <summary>
		/// Check whether license is active at the moment.
		/// </summary>
		public bool IsActive
		{
			get
			{
				// The key's expiry is compared by calendar day, so the licence is still active on
				// its expiry date. Only after that check does an unactivated licence fall back to
				// the courtesy test, which counts fractional days since ActivationDateTime.
				if (!expiryDate.HasValue || LicenseManager.Now.Value.Date <= expiryDate)
				{
					if (!isActivated)
					{
						if (this.ActivationDateTime.HasValue)
						{
							return (LicenseManager.Now.Value - this.ActivationDateTime.Value).TotalDays <= this.activationChallengeData.DaysToRemind;
						}
						else
						{
							return false;
						}

					}

					return true;
				}
				return false;
			}
		}

		public bool ActiveByInitialCourtesyTime
		{
			get
			{
				// True only for an unactivated licence that has a start date and is within
				// DaysToRemind days of it; unlike IsActive, this ignores the key's expiry.
				if (!isActivated)
				{
					if (this.ActivationDateTime.HasValue)
					{
						return (LicenseManager.Now.Value - this.ActivationDateTime.Value).TotalDays <= this.activationChallengeData.DaysToRemind;
					}
					else
					{
						return false;
					}

				}

				return false;
			}
		}

		public bool InactiveByInitialCourtesyTimeElapsed
		{
			get
			{

				// Counts whole calendar days since first use and becomes true once that count
				// exceeds DaysToRemind, so with 30 reminder days it is true on day 31. It stays
				// false for expired keys, for licences without a start date or challenge data, and
				// when DaysToRemind is zero.
				if (!IsExpired && this.ActivationDateTime.HasValue && this.activationChallengeData != null && this.activationChallengeData.DaysToRemind != 0)
				{
					var daysFromFirstUse = (int)(LicenseManager.Now.Value.Date - this.ActivationDateTime.Value.Date).TotalDays;
					return (this.activationChallengeData.DaysToRemind < daysFromFirstUse);
				}

				return false;


			}
		}

		public DateTime? ActivationDateTime
		{
			get
			{
				return activationDateTime;
			}
		}

		public bool IsExpired
		{
			get
			{
				if (!expiryDate.HasValue)
				{
					return false;
				}


				// Compares against today's date, so the expiry day itself does not count as
				// expired.
				return expiryDate.Value < LicenseManager.Now.Value.Date;
			}
		}

		public ActivationChallengeData ActivationChallengeData
		{
			get => activationChallengeData;
		}

		public override string ToString()
		{
			// Rebuilds the key form from the stored expiry, truncating fractional days, and
			// ignores any courtesy-period date.
			string returnValue = ProductId + SalesOrderId + (expiryDate.HasValue ? ((int)(expiryDate.Value - referenceDate).TotalDays).ToString(CultureInfo.InvariantCulture) : "-1");
			return returnValue;
		}
	}
}
