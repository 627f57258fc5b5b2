using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
	/// <summary>
	/// contains all request information that the requester wants to specify
	/// </summary>
	[DataContract(Name = "FunctionCallInfo")]
	public class FunctionCallInfo
	{
		/// <summary>
		/// The default request type is EmptyResponse, and the parameter map is never null.
		/// </summary>
		public FunctionCallInfo()
		{
			this.RequestType = VisuPressFunctionType.EmptyResponse;
			this.SubscriberId = "";
			this.RequestParameter = new Dictionary<string, string>();
		}

		/// <summary>
		/// A null parameter map is replaced by an empty one; a map passed in is kept and not
		/// copied, so the caller's later changes show here.
		/// </summary>
		public FunctionCallInfo(VisuPressFunctionType requestType, string subscriberId, Dictionary<string, string> requestParameter = null)
		{
			this.RequestType = requestType;
			this.SubscriberId = subscriberId;
			if (requestParameter == null)
				this.RequestParameter = new Dictionary<string, string>();
			else
				this.RequestParameter = requestParameter;
		}

		/// <summary>
		/// Id of the application. obligatory!
		/// </summary>
		[DataMember(Name = "SubscriberId")]
		public string SubscriberId { get; set; }

		/// <summary>
		/// the definition of the request type
		/// </summary>
		[DataMember(Name = "RequestType")]
		public VisuPressFunctionType RequestType { get; set; }

		/// <summary>
		/// additional parameter to specify the request
		/// </summary>
		[DataMember(Name = "RequestParameter")]
		public Dictionary<string, string> RequestParameter { get; set; }
	}
}
