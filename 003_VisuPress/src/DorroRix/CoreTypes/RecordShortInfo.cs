/*
 * Builds a short summary of a RecordInfoCore for listings. It copies the identifying fields and
 * adds link paths made from a base and the record id.
 */
using System;

namespace VisuPress.CoreTypes
{
    public class RecordShortInfo
    {
        public RecordShortInfo()
        {
        }

        public RecordShortInfo(RecordInfoCore fullInfo, string linkBaseUrl)
        {
            AccountNumber = fullInfo.AccountNumber;
            RecordDescription = fullInfo.RecordDescription;
            LastModified = fullInfo.LastModified;
            RecordStart = fullInfo.RecordStart;
            OriginalTimeStamp = fullInfo.OriginalTimeStamp;
            RemarksShortString = fullInfo.RemarksShortString;    
            Id = fullInfo.Id;
            Version = fullInfo.Version.ToString();
            RecordInfoTypeId = fullInfo.RecordInfoTypeId;

            // Paths are joined with "/": for base B and Id 42, Details is B/42/info and RecordData
            // is B/42.
            var detailsLinkUrl = linkBaseUrl + "/" + Id + "/info";
            var dataLinkUrl = linkBaseUrl + "/" + Id;
            // ChildRecords and PdfReport stay null unless the record reports child records or a
            // PDF report, so null means that resource is absent.
            string childRecordsLinkUrl = null;
            string pdfReportLinkUrl = null;
            if(fullInfo.HasChildRecords) { childRecordsLinkUrl = linkBaseUrl + "/" + Id + "/childrecords"; }
            if (fullInfo.HasPdfReport) { pdfReportLinkUrl = linkBaseUrl + "/" + Id + "/pdfreport"; }

            Links = new RecordShortInfoLinks
            {
                Details = detailsLinkUrl,
                RecordData = dataLinkUrl,
                ChildRecords = childRecordsLinkUrl,
                PdfReport = pdfReportLinkUrl
            };
        }

        public string AccountNumber { get; set; }

        public string RecordDescription { get; set; }

        public DateTime LastModified { get; set; }

        public DateTime RecordStart { get; set; }

        public DateTime? OriginalTimeStamp { get; set; }

        public string Id { get; set; }

        public string RemarksShortString { get; set; }
        
        public string Version { get; set; }

        public string RecordInfoTypeId { get; set; }

        /// <summary>
        /// Set only by the mapping constructor; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        public RecordShortInfoLinks Links { get; set; }
    }

    public class RecordShortInfoLinks
    {
        public string Details { get; set; }
        public string RecordData { get; set; }
        public string ChildRecords { get; set; }
        public string PdfReport { get; set; }
    }
}
