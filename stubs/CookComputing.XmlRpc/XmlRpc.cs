// Stand-in for the XML-RPC.NET client library (CookComputing.XmlRpc), which is not available here.
// Only what the project calls: XmlRpcProxyGen.Create(typeof(I)) gives a proxy for an interface whose
// [XmlRpcMethod] calls are posted to the interface's [XmlRpcUrl] with HttpWebRequest (so
// WebRequest.DefaultWebProxy applies). Strings, ints, booleans, doubles, dates, byte[] (base64),
// arrays and structs (public fields, by name) go both ways; a <fault> becomes XmlRpcFaultException.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public class XmlRpcUrlAttribute : Attribute
	{
		public XmlRpcUrlAttribute(string uri) { Uri = uri; }
		public string Uri { get; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class XmlRpcMethodAttribute : Attribute
	{
		public XmlRpcMethodAttribute(string method) { Method = method; }
		public string Method { get; }
	}

	// Mono requires an exception thrown through a RealProxy to be serializable.
	[Serializable]
	public class XmlRpcFaultException : Exception
	{
		public XmlRpcFaultException(int faultCode, string faultString) : base("Server returned a fault exception: [" + faultCode + "] " + faultString)
		{
			FaultCode = faultCode;
			FaultString = faultString;
		}
		public int FaultCode { get; }
		public string FaultString { get; }
	}

	public class XmlRpcProxyGen
	{
		public static object Create(Type itf)
		{
			return new XmlRpcProxy(itf).GetTransparentProxy();
		}
	}

	class XmlRpcProxy : RealProxy
	{
		const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";
		readonly string url;

		public XmlRpcProxy(Type itf) : base(itf)
		{
			url = ((XmlRpcUrlAttribute)Attribute.GetCustomAttribute(itf, typeof(XmlRpcUrlAttribute))).Uri;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			try
			{
				MethodInfo mi = (MethodInfo)call.MethodBase;
				XmlRpcMethodAttribute attr = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(mi, typeof(XmlRpcMethodAttribute));
				ParameterInfo[] pars = mi.GetParameters();

				StringBuilder sb = new StringBuilder();
				using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
				{
					w.WriteStartElement("methodCall");
					w.WriteElementString("methodName", attr.Method);
					w.WriteStartElement("params");
					for (int i = 0; i < pars.Length; i++)
					{
						w.WriteStartElement("param");
						WriteValue(w, call.Args[i], pars[i].ParameterType);
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteEndElement();
				}
				byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n" + sb);

				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				req.Method = "POST";
				req.ContentType = "text/xml";
				req.ContentLength = body.Length;
				using (Stream s = req.GetRequestStream())
					s.Write(body, 0, body.Length);
				XmlDocument doc = new XmlDocument();
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				using (Stream s = resp.GetResponseStream())
					doc.Load(s);

				XmlElement fault = (XmlElement)doc.SelectSingleNode("/methodResponse/fault/value");
				if (fault != null)
				{
					Fault f = (Fault)ReadValue(fault, typeof(Fault));
					throw new XmlRpcFaultException(f.faultCode, f.faultString);
				}
				object ret = ReadValue((XmlElement)doc.SelectSingleNode("/methodResponse/params/param/value"), mi.ReturnType);
				return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
			}
			catch (Exception ex)
			{
				return new ReturnMessage(ex, call);
			}
		}

		struct Fault
		{
			public int faultCode;
			public string faultString;
		}

		static void WriteValue(XmlWriter w, object v, Type t)
		{
			w.WriteStartElement("value");
			if (t == typeof(string))
				w.WriteElementString("string", (string)v);
			else if (t == typeof(int))
				w.WriteElementString("i4", ((int)v).ToString(CultureInfo.InvariantCulture));
			else if (t == typeof(bool))
				w.WriteElementString("boolean", (bool)v ? "1" : "0");
			else if (t == typeof(double))
				w.WriteElementString("double", ((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (t == typeof(DateTime))
				w.WriteElementString("dateTime.iso8601", ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture));
			else if (t == typeof(byte[]))
				w.WriteElementString("base64", Convert.ToBase64String((byte[])v));
			else if (t.IsArray)
			{
				w.WriteStartElement("array");
				w.WriteStartElement("data");
				foreach (object o in (Array)v)
					WriteValue(w, o, t.GetElementType());
				w.WriteEndElement();
				w.WriteEndElement();
			}
			else
			{
				w.WriteStartElement("struct");
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					w.WriteStartElement("member");
					w.WriteElementString("name", f.Name);
					WriteValue(w, f.GetValue(v), f.FieldType);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}

		static object ReadValue(XmlElement value, Type t)
		{
			XmlElement e = value.SelectSingleNode("*") as XmlElement;
			// A value with no type element is a string.
			string text = e == null ? value.InnerText : e.InnerText;
			if (t == typeof(string))
				return text;
			if (t == typeof(int))
				return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
			if (t == typeof(bool))
				return text.Trim() == "1";
			if (t == typeof(double))
				return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
			if (t == typeof(DateTime))
				return DateTime.ParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture);
			if (t == typeof(byte[]))
				return Convert.FromBase64String(text.Trim());
			if (t.IsArray)
			{
				XmlNodeList items = e.SelectNodes("data/value");
				Array a = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					a.SetValue(ReadValue((XmlElement)items[i], t.GetElementType()), i);
				return a;
			}
			object s = Activator.CreateInstance(t);
			foreach (XmlElement m in e.SelectNodes("member"))
			{
				// Response members with no matching public field are skipped, and fields the
				// response leaves out keep their defaults; XML-RPC.NET, by default, throws for a
				// missing member.
				FieldInfo f = t.GetField(m["name"].InnerText.Trim(), BindingFlags.Public | BindingFlags.Instance);
				if (f != null)
					f.SetValue(s, ReadValue(m["value"], f.FieldType));
			}
			return s;
		}
	}
}
