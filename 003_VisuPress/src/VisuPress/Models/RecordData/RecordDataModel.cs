/*
 * Holds one stored record file as bytes, together with its id, the patient account number, a file
 * name and a last-change time. CopyTo updates a second instance with the same keys and gives it
 * its own copy of the bytes.
 */
using System;

namespace VisuPress.Models.RecordData
{
	public class RecordDataModel
	{
		public RecordDataModel()
		{
			this.Id = null;
			this.AccountNumber = null;
			this.RecordData = null;
			this.Filename = null;
			this.LastModified = null;
		}

		/// <summary>
		/// lastModified is not nullable here, so instances built this way always carry a timestamp.
		/// Only the parameterless constructor leaves it null.
		/// </summary>
		public RecordDataModel(string recordId, string accountNumber, byte[] recordData, string filename, DateTimeOffset lastModified)
		{
			this.Id = recordId;
			this.AccountNumber = accountNumber;
			this.RecordData = recordData;
			this.Filename = filename;
			this.LastModified = lastModified;
		}

		/// <summary>
		/// Both Id and AccountNumber must already match. RecordData is copied into a new array of
		/// the same length, so changing bytes on either instance afterwards leaves the other
		/// unchanged. A null array stays null, and an empty array becomes a new empty array.
		/// </summary>
		public void CopyTo(RecordDataModel other)
		{
			if (other.Id != this.Id)
				throw new Exception("Primary key 'Id' does not match!");

			if (other.AccountNumber != this.AccountNumber)
				throw new Exception("Reference key 'Accountnumber' does not match!");

			other.AccountNumber = this.AccountNumber;

			if (this.RecordData != null)
			{
				other.RecordData = new byte[this.RecordData.Length];
				Array.Copy(this.RecordData, other.RecordData, this.RecordData.Length);
			}
			else
			{
				other.RecordData = null;
			}

			other.Id = this.Id;

			other.Filename = this.Filename;
			other.LastModified = this.LastModified;
		}

		/// <summary>
		/// Id of the document
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Reference to patient
		/// </summary>
		public virtual string AccountNumber { get; set; }

		public string Filename { get; set; }

		/// <summary>
		/// Binary data that shall be stored
		/// </summary>
		public byte[] RecordData { get; set; }

		public DateTimeOffset? LastModified { get; set; }
	}
}
