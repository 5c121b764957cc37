// The web reference nsService: the client's proxy of the service at CSAHWS/service.asmx, with the
// members that the client calls. Its KeyValueObject is the one of CommObject/.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace nsService
{
	[WebServiceBinding(Name="serviceSoap", Namespace="http://tempuri.org/")]
	[XmlInclude(typeof(KeyValueObject)), XmlInclude(typeof(object[]))]
	public class service : SoapHttpClientProtocol
	{
		public service()
		{
			this.Url = "http://localhost:8080/CSAHWS/service.asmx";
		}

		[SoapDocumentMethod("http://tempuri.org/sendClassForWork")]
		public CommObject sendClassForWork()
		{
			return (CommObject) this.Invoke("sendClassForWork", new object[0])[0];
		}

		[SoapDocumentMethod("http://tempuri.org/takeResult")]
		public string takeResult(CommObject result)
		{
			return (string) this.Invoke("takeResult", new object[] { result })[0];
		}

		[SoapDocumentMethod("http://tempuri.org/takeResultGenerateWork")]
		public CommObject takeResultGenerateWork(CommObject result)
		{
			return (CommObject) this.Invoke("takeResultGenerateWork", new object[] { result })[0];
		}
	}

	[XmlType(Namespace="http://tempuri.org/")]
	public class CommObject
	{
		public object[] parameterList;
		public string displayStr;
	}
}
