/*
 * Holds one patient's master data, with most members marked with DataMember names. CopyTo updates
 * another instance that has the same account number, CreateCustomerLinks builds and stores image
 * and record URLs from a base address, and PropertiesToIgnoreForWebAPI supplies a fixed list of
 * names to leave out of the web model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;

namespace VisuPress.Models.MasterData.Human
{
	public class HumanPatientDataModel
	{
		[DataMember(Name = "Version")] public double Version { get; set; } = 4d;

		[DataMember(Name = "Id")] public Guid Id { get; set; } = Guid.NewGuid();

		[DataMember(Name = "AccountNumber")] public string AccountNumber { get; set; }

		[DataMember(Name = "FormOfAddress")] public int FormOfAddress { get; set; }
		[DataMember(Name = "Title")] public int Title { get; set; }
		[DataMember(Name = "GivenName")] public string GivenName { get; set; }
		[DataMember(Name = "FamilyName")] public string FamilyName { get; set; }
		[DataMember(Name = "Birthday")] public DateTime Birthday { get; set; }

		[DataMember(Name = "Street")] public string Street { get; set; }
		[DataMember(Name = "HouseNumber")] public string HouseNumber { get; set; }
		[DataMember(Name = "PostalCode")] public string PostalCode { get; set; }
		[DataMember(Name = "City")] public string City { get; set; }
		[DataMember(Name = "State")] public int State { get; set; }
		[DataMember(Name = "StateString")] public string StateString { get; set; }
		[DataMember(Name = "Country")] public string Country { get; set; }

		[DataMember(Name = "TelephoneNumber")] public string TelephoneNumber { get; set; }
		[DataMember(Name = "MobileNumber")] public string MobileNumber { get; set; }
		[DataMember(Name = "EmailAddress")] public string EmailAddress { get; set; }

		[DataMember(Name = "Height")] public ushort Height { get; set; }
		[DataMember(Name = "Weight")] public double Weight { get; set; }

		[DataMember(Name = "ShoeSizeCodes")] public ShoeSizeCodes ShoeSizeCodes { get; set; }

		[DataMember(Name = "LastUsedDeviceSetConfiguration")]
		public string LastUsedDeviceSetConfiguration { get; set; }

		[DataMember(Name = "Insoles")] public string Insoles { get; set; }

		/// <summary>
		/// This is a public field, not a property. CopyTo assigns it as it is, while ShoeSizeCodes
		/// is passed through a constructor.
		/// </summary>
		[DataMember(Name = "PersonalImage")] public ImageDataCore PersonalImage;

		[DataMember(Name = "HealthInsurance")] public string HealthInsurance { get; set; }
		[DataMember(Name = "HealthInsuranceId")] public string HealthInsuranceId { get; set; }
		[DataMember(Name = "DateOfExpireInsuranceCard")] public DateTime DateOfExpireInsuranceCard { get; set; }
		[DataMember(Name = "InsuredClassification")] public int InsuredClassification { get; set; }
		[DataMember(Name = "InsuredClassificationString")] public string InsuredClassificationString { get; set; }
		[DataMember(Name = "ExtendedInsuredClassification")]
		public string ExtendedInsuredClassification { get; set; }
		[DataMember(Name = "Gender")] public int Gender { get; set; }
		[DataMember(Name = "ExtendedInsuranceCardId")]
		public string ExtendedInsuranceCardId { get; set; }
		[DataMember(Name = "RemarkList")]
		public virtual List<RemarkItemCore> RemarkList { get; set; } = new List<RemarkItemCore>();


		/// <summary>
		/// Carries no DataMember attribute. Only CreateCustomerLinks replaces it, and CopyTo does
		/// not copy it.
		/// </summary>
		public CustomerLinks Links = new CustomerLinks();

		[DataMember(Name = "TagList")]
		public virtual List<string> TagList { get; set; } = new List<string>();

		/// <summary>
		/// The property initializers already set Version and Id. The constructor sets them again,
		/// so the Guid kept is the one created here, and ShoeSizeCodes starts as a new instance
		/// rather than null.
		/// </summary>
		public HumanPatientDataModel()
		{
			this.Version = 4.0;
			this.Id = Guid.NewGuid();
			RemarkList = new List<RemarkItemCore>();
			TagList = new List<string>();
			ShoeSizeCodes = new ShoeSizeCodes();
		}

		/// <summary>
		/// Overwrites the target's fields with this instance's values, but only when both have the
		/// same AccountNumber. A fresh model with a null AccountNumber therefore accepts only a
		/// source whose AccountNumber is also null. The lists are copied into new lists holding the
		/// same elements, so adding or removing items on one side later does not change the other.
		/// Links is left untouched.
		/// </summary>
		public void CopyTo(HumanPatientDataModel other)
		{
			// A null target fails here with a NullReferenceException before anything is copied.
			if (other.AccountNumber != this.AccountNumber)
				throw new Exception("Primary key 'Accountnumber' does not match!");

			other.AccountNumber = this.AccountNumber;
			other.Version = this.Version;

			other.Id = this.Id;

			other.FormOfAddress = this.FormOfAddress;
			other.Title = this.Title;
			other.GivenName = this.GivenName;
			other.FamilyName = this.FamilyName;
			other.Birthday = this.Birthday;

			other.Street = this.Street;
			other.HouseNumber = this.HouseNumber;
			other.PostalCode = this.PostalCode;
			other.City = this.City;
			other.State = this.State;
			other.StateString = this.StateString;
			other.Country = this.Country;

			other.TelephoneNumber = this.TelephoneNumber;
			other.MobileNumber = this.MobileNumber;
			other.EmailAddress = this.EmailAddress;

			other.Height = this.Height;
			other.Weight = this.Weight;

			other.ShoeSizeCodes = new ShoeSizeCodes(this.ShoeSizeCodes);

			other.LastUsedDeviceSetConfiguration = this.LastUsedDeviceSetConfiguration;
			other.Insoles = this.Insoles;

			other.PersonalImage = this.PersonalImage;

			other.HealthInsurance = this.HealthInsurance;
			other.HealthInsuranceId = this.HealthInsuranceId;
			other.DateOfExpireInsuranceCard = this.DateOfExpireInsuranceCard;
			other.InsuredClassification = this.InsuredClassification;
			other.InsuredClassificationString = this.InsuredClassificationString;
			other.ExtendedInsuredClassification = this.ExtendedInsuredClassification;
			other.Gender = this.Gender;
			other.ExtendedInsuranceCardId = this.ExtendedInsuranceCardId;

			// A null list on the source is carried over as null, not replaced by an empty list.
			if (this.RemarkList != null)
			{
				other.RemarkList = this.RemarkList.ToList();
			}
			else
			{
				other.RemarkList = null;
			}

			if (this.TagList != null)
				other.TagList = this.TagList.ToList();
			else
				other.TagList = null;
		}

		/// <summary>
		/// creates the links to read images and records for the client
		/// </summary>
		public CustomerLinks CreateCustomerLinks(string linkBaseUrl, bool hasImage = false, bool hasRecords = false)
		{
			// Builds each link as base + '/' + AccountNumber + suffix. For example, base 'B' and
			// account '42' with both flags give 'B/42/image' and 'B/42/records'. A base ending in
			// '/' gives a double slash, and a null account gives 'B//image'.
			string link4Image = null;
			string link4Records = null;

			if (hasImage)
			{
				link4Image = linkBaseUrl + "/" + this.AccountNumber + "/image";
			}

			if (hasRecords)
			{
				link4Records = linkBaseUrl + "/" + this.AccountNumber + "/records";
			}

			// With both flags false, the method returns null and Links keeps its previous value.
			if (link4Image == null && link4Records == null)
			{
				return null;
			}

			var customerLinks = new CustomerLinks()
			{
				Image = link4Image,
				Records = link4Records
			};

			// The stored object and the returned object are the same instance, so a caller's later
			// changes show up in Links.
			this.Links = customerLinks;

			return customerLinks;
		}

		/// <summary>
		/// properties that should not be contained in the customer model for the interface to the web
		/// </summary>
		/// <returns>string[]. The 'Names' of the properties as used in the script.</returns>
		public string[] PropertiesToIgnoreForWebAPI()
		{
			// Returns a new array on every call. The entries are plain names that are not checked
			// against this class's members, and several of them, such as CareLevel, are not
			// declared here.
			return new string[]
			{
				"PersonalImageFile",
				"PersonalImage",
				"CountryIndex",
				"ShoeSize",
				"Remarks",
				"LastUsedSolePairId",
				"CareInsurance",
				"CareInsuranceId",
				"OtherInsurance",
				"OtherInsuranceId",
				"CareLevel"
			};
		}

		/// <summary>
		/// Static and shared by all instances, and set once when the type initializes.
		/// ToUniversalTime gives the value Utc kind, so the implicit conversion to DateTimeOffset
		/// uses a zero offset.
		/// </summary>
		protected static DateTimeOffset EMPTYDATE = DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1);
	}
}
