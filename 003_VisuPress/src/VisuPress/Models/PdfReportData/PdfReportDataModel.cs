/*
 * Holds one stored PDF report as bytes, together with its id, the patient account number, a file
 * name and a last-change time. CopyTo overwrites a second instance that has the same Id and
 * AccountNumber.
 */
using System;

namespace VisuPress.Models.PdfReportData
{
	public class PdfReportDataModel
	{
		/// <summary>
		/// Everything starts as null, including LastModified. The other constructor always supplies
		/// a timestamp.
		/// </summary>
		public PdfReportDataModel()
		{
			this.Id = null;
			this.AccountNumber = null;
			this.ReportData = null;
			this.Filename = null;
			this.LastModified = null;
		}

		public PdfReportDataModel(string recordId, string accountNumber, byte[] recordData, string filename, DateTimeOffset lastModified)
		{
			this.Id = recordId;
			this.AccountNumber = accountNumber;
			this.ReportData = recordData;
			this.Filename = filename;
			this.LastModified = lastModified;
		}

		/// <summary>
		/// Both keys must already match, or an exception is thrown before anything changes.
		/// ReportData is assigned by reference, so both instances share one byte array afterwards.
		/// </summary>
		public void CopyTo(PdfReportDataModel other)
		{
			if (other.Id != this.Id)
				throw new Exception("Primary key 'Id' does not match!");

			if (other.AccountNumber != this.AccountNumber)
				throw new Exception("Reference key 'Accountnumber' does not match!");

			other.AccountNumber = this.AccountNumber;
			other.ReportData = this.ReportData;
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
		public byte[] ReportData { get; set; }

		public DateTimeOffset? LastModified { get; set; }
	}
}
