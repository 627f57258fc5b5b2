using System.Runtime.Serialization;
using System.ComponentModel;

namespace VisuPress.CoreTypes
{
  /// <summary>
  /// Specifies the inner function of a network package.
  /// </summary>
  [DataContract]
  public enum VisuPressFunctionType : int
  {
    /// <summary>
    /// Indicates that an error occurred.
    /// </summary>
    [Description("ErrorResponse")]
    [EnumMember(Value = "ErrorResponse")]
    ErrorResponse = -2,

    /// <summary>
    /// Indicates that the package is empty.
    /// </summary>
    [Description("EmptyResponse")]
    [EnumMember(Value = "EmptyResponse")]
    EmptyResponse = -1,

    /// <summary>
    /// The contained information cancels a subscription.
    /// </summary>
    [Description("UnsubscriptionResponse")]
    [EnumMember(Value = "UnsubscriptionResponse")]
    UnsubscriptionResponse = 0,

    /// <summary>
    /// The contained information registers a subscription for an inter app service.
    /// </summary>
    [Description("SubscriptionResponse")]
    [EnumMember(Value = "SubscriptionResponse")]
    SubscriptionResponse = 1,

    /// <summary>
    /// The contained information wants to open a customer list.
    /// </summary>
    [Description("OpenCustomerList")]
    [EnumMember(Value = "OpenCustomerList")]
    OpenCustomerList = 2,

    /// <summary>
    /// The contained information wants to open a master data page for the designated customer.
    /// </summary>
    [Description("OpenCustomersMasterDataView")]
    [EnumMember(Value = "OpenCustomersMasterDataView")]
    OpenCustomersMasterDataView = 3,

    /// <summary>
    /// The contained information wants to open a list of all measurement records (id list).
    /// </summary>
    [Description("OpenCustomersRecordList")]
    [EnumMember(Value = "OpenCustomersRecordList")]
    OpenCustomersRecordList = 4,

    /// <summary>
    /// The contained information wants to open the default view of the designated record.
    /// </summary>
    [Description("OpenCustomersRecordDataView")]
    [EnumMember(Value = "OpenCustomersRecordDataView")]
    OpenCustomersRecordDataView = 5,

    /// <summary>
    /// The contained information wants to open a selected live measurement.
    /// </summary>
    [Description("OpenCustomersMeasuringView")]
    [EnumMember(Value = "OpenCustomersMeasuringView")]
    OpenCustomersMeasuringView = 6,

    /// <summary>
    /// The contained information wants to open a selected previous measurement for download.
    /// </summary>
    [Description("OpenCustomersDownloadView")]
    [EnumMember(Value = "OpenCustomersDownloadView")]
    OpenCustomersDownloadView = 7,
  }
}
