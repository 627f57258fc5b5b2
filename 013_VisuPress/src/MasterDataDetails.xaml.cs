/*
 * Form page for one customer record. Page_Loaded fills the controls from m_EditedMasterData, which
 * is either the active customer or a freshly initialised new one. Saving first checks the required
 * fields, then copies the trimmed inputs into that object, stores it through the collection and
 * makes it active. Cancel reloads the active customer from storage and then runs Page_Loaded again
 * to refill the form.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Creates a customer (no customer active) or edits the active one. Saving stores it in the
    /// master data collection and makes it the active customer.
    /// </summary>
    public partial class MasterDataDetails : VisuPressAppPage, IVisuPressPage, ITranslation
    {
        /// <summary>
        /// Holds the same reference as CurrentMasterData when editing. Save therefore writes the
        /// inputs into the active customer object even when storing afterwards fails.
        /// </summary>
        private HumanPatientData m_EditedMasterData;

        public MasterDataDetails()
        {
            // These run before InitializeComponent so that bindings created from the XAML already
            // resolve against the page.
            VisuPressPageType = VisuPressPageType.MasterDataDetails;
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// The name of the resource set the labels below are looked up in.
        /// </summary>
        public string TranslationResourceName => "MasterDataDetailsPage";

        #region View texts
        /// <summary>
        /// Each label is looked up on every read, so it reflects the current language.
        /// </summary>
        public string AccountNumber_Label => GetPageStringResource(nameof(AccountNumber_Label));
        public string GivenName_Label => GetPageStringResource(nameof(GivenName_Label));
        public string FamilyName_Label => GetPageStringResource(nameof(FamilyName_Label));
        public string Birthday_Label => GetPageStringResource(nameof(Birthday_Label));
        public string Street_Label => GetPageStringResource(nameof(Street_Label));
        public string PostalCode_Label => GetPageStringResource(nameof(PostalCode_Label));
        public string City_Label => GetPageStringResource(nameof(City_Label));
        public string TelephoneNumber_Label => GetPageStringResource(nameof(TelephoneNumber_Label));
        public string EmailAddress_Label => GetPageStringResource(nameof(EmailAddress_Label));
        public string Tags_Label => GetPageStringResource(nameof(Tags_Label));
        public string Remarks_Label => GetPageStringResource(nameof(Remarks_Label));
        public string SaveButton_Content => GetPageStringResource(nameof(SaveButton_Content));
        public string CancelButton_Content => GetPageStringResource(nameof(CancelButton_Content));
        #endregion

        /// <summary>
        /// Shows the active customer, or an empty form for a new one.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load and from Cancel, so the form always shows the current active
            // customer or a new blank one.
            m_EditedMasterData = CurrentMasterData;
            if (m_EditedMasterData == null)
            {
                IVisuPressSettings settings = VPResX.Settings.Default;
                // A new customer gets a new Guid each time the form is reset, including after
                // Cancel.
                m_EditedMasterData = new HumanPatientData() { Guid = Guid.NewGuid() };
                m_EditedMasterData.InitializeCoreData(ref settings);
            }
            AccountNumberTextBox.Text = m_EditedMasterData.AccountNumber;
            GivenNameTextBox.Text = m_EditedMasterData.GivenName;
            FamilyNameTextBox.Text = m_EditedMasterData.FamilyName;
            // Birthday is stored as a round-trip string; only its date part is shown. For example,
            // "1980-05-17T00:00:00.0000000+00:00" shows as 17 May 1980.
            BirthdayDatePicker.SelectedDate = HumanPatientData.IsEmptyDate(m_EditedMasterData.Birthday) ? (DateTime?)null
                : DateTimeOffset.Parse(m_EditedMasterData.Birthday, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).Date;
            StreetTextBox.Text = m_EditedMasterData.Street;
            PostalCodeTextBox.Text = m_EditedMasterData.PostalCode;
            CityTextBox.Text = m_EditedMasterData.City;
            TelephoneNumberTextBox.Text = m_EditedMasterData.TelephoneNumber;
            EmailAddressTextBox.Text = m_EditedMasterData.EmailAddress;
            TagsTextBox.Text = string.Join(" ", m_EditedMasterData.TagList);
            RemarksTextBox.Text = m_EditedMasterData.Remarks;
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the account number and family name are required; whitespace alone counts as
            // missing, and nothing is changed before the return.
            if (string.IsNullOrWhiteSpace(AccountNumberTextBox.Text) || string.IsNullOrWhiteSpace(FamilyNameTextBox.Text))
            {
                await new MessageDialog(GetPageStringResource("MissingInputDialogText"), GetPageStringResource("MissingInputDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation).ShowAsync();
                return;
            }
            m_EditedMasterData.AccountNumber = AccountNumberTextBox.Text.Trim();
            m_EditedMasterData.GivenName = GivenNameTextBox.Text.Trim();
            m_EditedMasterData.FamilyName = FamilyNameTextBox.Text.Trim();
            // With no date selected, Birthday keeps its earlier value; clearing the picker does
            // not clear the stored date.
            if (BirthdayDatePicker.SelectedDate.HasValue)
            {
                // The picked date is stored as midnight UTC in round-trip format, which
                // Page_Loaded parses back to the same date.
                m_EditedMasterData.Birthday = new DateTimeOffset(BirthdayDatePicker.SelectedDate.Value.Date, TimeSpan.Zero).ToString("O");
            }
            m_EditedMasterData.Street = StreetTextBox.Text.Trim();
            m_EditedMasterData.PostalCode = PostalCodeTextBox.Text.Trim();
            m_EditedMasterData.City = CityTextBox.Text.Trim();
            m_EditedMasterData.TelephoneNumber = TelephoneNumberTextBox.Text.Trim();
            m_EditedMasterData.EmailAddress = EmailAddressTextBox.Text.Trim();
            // Spaces, commas and semicolons separate tags, each tag gets exactly one leading "#",
            // and duplicates are dropped: "foot, #run;foot" becomes "#foot", "#run".
            m_EditedMasterData.TagList = TagsTextBox.Text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(tag => "#" + tag.TrimStart('#')).Distinct().ToList();
            // Remarks are kept untrimmed, unlike every other field.
            m_EditedMasterData.Remarks = RemarksTextBox.Text;

            // Only a successful save makes this object active and switches the submenu to this
            // page's item.
            if (await CurrentMasterDataCollection.SaveDataAsync(m_EditedMasterData))
            {
                CurrentMasterData = m_EditedMasterData;
                VisuPressMainWindow.NavigationMenu.SubMenu.Activate("MasterDataDetails_MenuItem");
            }
            else
            {
                // Logs by Id, which a new customer's data object supplies.
                await Logger.LogErrorAsync("Saving master data " + m_EditedMasterData.Id + " failed!");
                await new ErrorMessageDialog(GetPageStringResource("SaveFailedDialogText"), GetPageStringResource("SaveFailedDialogTitle")).ShowAsync();
            }
        }

        /// <summary>
        /// Drops the changes: an edited customer is read again from where it is stored.
        /// </summary>
        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A new customer has nothing stored to reload, so only the form is reset.
            if (CurrentMasterData != null)
            {
                await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
            }
            // Refills the controls from CurrentMasterData as it stands after the reload.
            Page_Loaded(sender, e);
        }
    }
}
