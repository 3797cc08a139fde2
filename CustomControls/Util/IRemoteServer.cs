using CookComputing.XmlRpc;

namespace Util
{
	/// <summary>
	/// The remote XML-RPC server that XMLRPCServerTool calls.
	/// </summary>
	[XmlRpcUrl("http://www.example-software.example/xmlrpc.php")]
	public interface IRemoteServer
	{
		[XmlRpcMethod("mivelin.sendMail")]
		string SendMail(EmailStruct args, ImageFileStruct[] images, DataFileStruct[] attachments);

		[XmlRpcMethod("mivelin.echo")]
		string Echo(string s);

		[XmlRpcMethod("mivelin.checkUpdate")]
		CheckUpdateResponseStruct CheckUpdate(CheckUpdateQueryStruct args);
	}

	/// <summary>
	/// An image embedded in the mail, referred to in the body by its content id.
	/// </summary>
	public struct ImageFileStruct
	{
		public string cid;
		public string filename;
		public byte[] data;
	}

	/// <summary>
	/// A file attached to the mail.
	/// </summary>
	public struct DataFileStruct
	{
		public string filename;
		public byte[] data;
	}

	public struct CheckUpdateQueryStruct
	{
	}

	public struct CheckUpdateResponseStruct
	{
	}
}
