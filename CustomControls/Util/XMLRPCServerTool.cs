using System;
using System.Windows.Forms;
using System.Net;

using CookComputing.XmlRpc;

namespace Util
{
	/// <summary>
	/// Performs the remote XML-RPC calls to the server.
	/// </summary>
	public class XMLRPCServerTool
	{
		public XMLRPCServerTool()
		{
		} // XMLRPCServerTool()


		/// <summary>
		/// A server fault is rethrown as a plain Exception carrying only the fault string. Network
		/// errors propagate after their response is closed.
		/// </summary>
		public static string SendMail(EmailStruct args, 
			ImageFileStruct[] images, DataFileStruct[] attachments)
		{
			try
			{
				// Create an object to use for the remote call.
				IRemoteServer client = 
				(IRemoteServer)XmlRpcProxyGen.Create(typeof(IRemoteServer));

				// Call SendMail on the remote machine.
				return client.SendMail(args, images, attachments);
			}
			catch(XmlRpcFaultException fault)
			{
				throw new System.Exception(fault.FaultString);
			}
			catch(WebException webEx)
			{ 
				if ( webEx.Response != null )
				{ 
					// Closing the error response releases its connection before the exception
					// leaves this method.
					webEx.Response.Close(); 
				} 

				throw webEx;
			}
		} // SendMail()


		/// <summary>
		/// This method never throws. Any failure comes back as the reply text, so a caller tells
		/// success from failure only by comparing the reply with the string it sent.
		/// </summary>
		public static string Echo(string s)
		{
			string replystring;

			try
			{
				// Create an object to use for the remote call.
				IRemoteServer client = 
				(IRemoteServer)XmlRpcProxyGen.Create(typeof(IRemoteServer));

				// Call Echo on the remote machine.
				replystring = client.Echo(s);
			}
			catch(XmlRpcFaultException fault)
			{
				// A fault reply is formatted as the fault code, a space, then the fault string.
				replystring = fault.FaultCode + " " + fault.FaultString;
			}

			catch(WebException webEx)
			{	
				replystring = webEx.Message;
				if ( webEx.Response != null )
				{ 
					webEx.Response.Close(); 
				} 
			}

			catch (Exception ex)
			{
				replystring = ex.Message;
			}

			return replystring;
		} // Echo()


		/// <summary>
		/// Failures are not thrown. Any caught error makes this method return a default response
		/// struct instead.
		/// </summary>
		public static CheckUpdateResponseStruct CheckUpdate(CheckUpdateQueryStruct args)
		{
			string errMsg = "";
			try
			{
				// Create an object to use for the remote call.
				IRemoteServer client = 
					(IRemoteServer)XmlRpcProxyGen.Create(typeof(IRemoteServer));

				// Call CheckUpdate on the remote machine.
				return client.CheckUpdate(args);
			}
			catch(XmlRpcFaultException fault)
			{
				errMsg = fault.FaultCode + " " + fault.FaultString;
			}

			catch(WebException webEx)
			{	
				errMsg = webEx.Message;
				if ( webEx.Response != null )
				{ 
					webEx.Response.Close(); 
				} 
			}

			catch (Exception ex)
			{
				errMsg = ex.Message;
			}

			// This line is reached only after one of the catch blocks has handled a failure.
			return new CheckUpdateResponseStruct();
		} // CheckUpdate()


	} // XMLRPCServerTool{}
}
