/*
 * Holds the PDF report options as plain properties and converts them to and from JSON text.
 * FromJson deserializes the saved text and falls back to a fresh default object when the text is
 * empty, reads as null or throws a JsonException. It then rebuilds the personal info list so that
 * there is one entry per id in PersonalInfoOptionIds, in that order. ToJson writes the object
 * back, so a round trip keeps the saved choices.
 */
using System.Collections.Generic;
using Helpers;
using Newtonsoft.Json;

namespace VPP_PdfReport
{
    /// <summary>
    /// The report options the user chose in PdfOptionsScreen; kept as JSON in the setting PDFSettings.
    /// </summary>
    public class PdfReportSettings
    {
        /// <summary>
        /// Ids of the patient details the report can show; "PatientImage" also sets PersonalDataImageIsChecked.
        /// </summary>
        public static readonly string[] PersonalInfoOptionIds =
            { "AccountNumber", "Name", "Birthday", "Address", "Telephone", "Email", "Height", "Weight", "ShoeSize", "HealthInsurance", "PatientImage" };

        public bool PersonalDataRemarksIsChecked { get; set; } = false;
        public bool PersonalDataImageIsChecked { get; set; } = false;
        public List<OptionItem> PersonalInfosOptionsForReport { get; set; } = new List<OptionItem>();

        public bool ActualFrameCheckBoxIsChecked { get; set; } = false;
        /// <summary>
        /// Of the frame options, only the max and average frames are on by default.
        /// </summary>
        public bool MaxFrameCheckBoxIsChecked { get; set; } = true;
        public bool AvgFrameCheckBoxIsChecked { get; set; } = true;
        public bool DiffFrameCheckBoxIsChecked { get; set; } = false;
        public bool MasspointCheckBoxIsChecked { get; set; } = false;
        public bool ButterflyCheckBoxIsChecked { get; set; } = false;

        public bool AnalyseRemarksIsChecked { get; set; } = false;
        public bool DiagnosisRemarkIsChecked { get; set; } = false;
        public bool LiveMarkerFramesCheckBoxIsChecked { get; set; } = false;
        public bool AnalyseMarkerFramesCheckBoxIsChecked { get; set; } = false;
        public bool ReferenceMarkerCheckBoxIsChecked { get; set; } = false;
        public bool ReferenceMarkerTextCheckBoxIsChecked { get; set; } = false;

        public bool CompareLeftFootCheckboxIsChecked { get; set; } = true;
        public bool CompareRightFootCheckboxIsChecked { get; set; } = true;
        public bool CompareMaxFrameCheckBoxIsChecked { get; set; } = true;
        public bool CompareAvgFrameCheckBoxIsChecked { get; set; } = true;
        public bool CompareReferenceMarkerCheckBoxIsChecked { get; set; } = false;
        public bool CompareReferenceMarkerTextCheckBoxIsChecked { get; set; } = false;

        public bool PdfHeaderItemAImageIsChecked { get; set; } = false;
        /// <summary>
        /// The header image paths and signature texts default to empty strings rather than null.
        /// </summary>
        public string PdfHeaderItemAImageFile { get; set; } = "";
        public bool PdfHeaderItemASignatureIsChecked { get; set; } = false;
        public string PdfHeaderItemASignature { get; set; } = "";
        public bool PdfHeaderItemBImageIsChecked { get; set; } = false;
        public string PdfHeaderItemBImageFile { get; set; } = "";
        public bool PdfHeaderItemBSignatureIsChecked { get; set; } = false;
        public string PdfHeaderItemBSignature { get; set; } = "";

        public ImageCompressionModePDF ImageCompressionModePDF { get; set; } = ImageCompressionModePDF.FAST;

        /// <summary>
        /// Reads the options saved as JSON; an empty or unreadable text gives the defaults. Every
        /// personal info option is present afterwards, once, in the order of PersonalInfoOptionIds.
        /// </summary>
        public static PdfReportSettings FromJson(string json)
        {
            PdfReportSettings settings = null;
            try
            {
                // Without Replace, Json.NET would add the saved items to the list the property
                // initializer created instead of replacing it. The JSON text "null" yields null
                // here, which the fallback below also covers.
                settings = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<PdfReportSettings>(json,
                               new JsonSerializerSettings() { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught; any other exception leaves this method.
                VisuPress.Logging.Logger.LogException("PdfReportSettings.FromJson(...) failed!", ex);
            }
            settings = settings ?? new PdfReportSettings();

            List<OptionItem> options = new List<OptionItem>();
            foreach (string id in PersonalInfoOptionIds)
            {
                // The ?. covers a list saved as JSON null, and null entries are skipped. Find
                // takes the first match, so duplicate ids collapse to one entry, and saved ids not
                // in PersonalInfoOptionIds are dropped.
                OptionItem saved = settings.PersonalInfosOptionsForReport?.Find(it => it != null && it.OptionId == id);
                // The second argument is true for every id except PatientImage. For example, if
                // only Name was saved, Name keeps its saved item, Email gets (Email, true) and
                // PatientImage gets (PatientImage, false).
                options.Add(saved ?? new OptionItem(id, id != "PatientImage"));
            }
            settings.PersonalInfosOptionsForReport = options;
            return settings;
        }

        public string ToJson()
        {
            // Serializes every public property with the default settings, so FromJson can read the
            // result back.
            return JsonConvert.SerializeObject(this);
        }
    }
}
