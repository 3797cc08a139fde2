// Stand-in for the maker's XML-RPC mail server, the server behind Util.IRemoteServer. It answers
// mivelin.sendMail, mivelin.echo and mivelin.checkUpdate on 127.0.0.1:PORT, also when reached as an
// HTTP proxy (request line with the absolute URL), and delivers each mail by SMTP to SMTPHOST:SMTPPORT.
// Start: mono stubs/MailServer/bin/MailServer.exe PORT SMTPHOST:SMTPPORT
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Util;

public class MailServer
{
	// The password EmailStruct encrypts its fields with, together with the struct's iv.
	const string PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";

	string smtpHost;
	int smtpPort;

	public static void Main(string[] args)
	{
		string[] smtp = args[1].Split(':');
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("MailServer listening on 127.0.0.1:" + args[0] + ", relaying to " + args[1]);
		new MailServer { smtpHost = smtp[0], smtpPort = int.Parse(smtp[1]) }.Serve(listener);
	}

	/// <summary>Answers one HTTP request a connection until the listener is stopped.</summary>
	public void Serve(TcpListener listener)
	{
		while (true)
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				try { Answer(client.GetStream()); }
				catch (Exception e) { Console.WriteLine("MailServer: " + e.Message); }
			}
		}
	}

	void Answer(NetworkStream stream)
	{
		int length = 0;
		string line;
		while ((line = ReadLine(stream)).Length > 0)
			if (line.ToLower().StartsWith("content-length:")) length = int.Parse(line.Substring(15).Trim());
		byte[] body = new byte[length];
		for (int read = 0; read < length; ) read += stream.Read(body, read, length - read);

		string reply;
		try
		{
			XmlDocument call = new XmlDocument();
			call.LoadXml(Encoding.UTF8.GetString(body));
			ArrayList args = new ArrayList();
			foreach (XmlElement value in call.SelectNodes("/methodCall/params/param/value")) args.Add(Parse(value));
			string method = call.SelectSingleNode("/methodCall/methodName").InnerText.Trim();
			Console.WriteLine("MailServer: " + method);
			object result;
			if (method == "mivelin.echo") result = args[0];
			else if (method == "mivelin.checkUpdate") result = new Hashtable();
			else if (method == "mivelin.sendMail") result = SendMail((Hashtable)args[0], (ArrayList)args[1], (ArrayList)args[2]);
			else throw new Exception("Unknown method " + method);
			reply = "<params><param>" + Write(result) + "</param></params>";
		}
		catch (Exception e)
		{
			Hashtable fault = new Hashtable();
			fault["faultCode"] = 1;
			fault["faultString"] = e.Message;
			reply = "<fault>" + Write(fault) + "</fault>";
		}
		byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><methodResponse>" + reply + "</methodResponse>");
		byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + xml.Length + "\r\nConnection: close\r\n\r\n");
		stream.Write(head, 0, head.Length);
		stream.Write(xml, 0, xml.Length);
	}

	static string ReadLine(Stream stream)
	{
		StringBuilder line = new StringBuilder();
		int c;
		while ((c = stream.ReadByte()) >= 0 && c != '\n') if (c != '\r') line.Append((char)c);
		return line.ToString();
	}

	string SendMail(Hashtable mail, ArrayList images, ArrayList attachments)
	{
		byte[] iv = (byte[])mail["iv"];
		MailMessage message = new MailMessage();
		message.From = new MailAddress(Decrypt(mail["fromAddr"], iv), Decrypt(mail["fromName"], iv));
		ArrayList toAddr = (ArrayList)mail["toAddr"], toName = (ArrayList)mail["toName"];
		for (int i = 0; i < toAddr.Count; i++) message.To.Add(new MailAddress(Decrypt(toAddr[i], iv), Decrypt(toName[i], iv)));
		message.Subject = Decrypt(mail["subject"], iv);

		// The body names each embedded image by its bare content id. The images go as inline parts
		// (Mono's SmtpClient puts an AlternateView with attachments outside the MIME parts).
		string html = Decrypt(mail["body"], iv);
		foreach (Hashtable image in images)
		{
			html = html.Replace("\"" + image["cid"] + "\"", "\"cid:" + image["cid"] + "\"");
			string type = "image/" + Path.GetExtension((string)image["filename"]).TrimStart('.');
			Attachment inline = new Attachment(new MemoryStream((byte[])image["data"]), (string)image["filename"], type);
			inline.ContentId = (string)image["cid"];
			inline.ContentDisposition.Inline = true;
			message.Attachments.Add(inline);
		}
		message.Body = html;
		message.IsBodyHtml = true;
		message.BodyEncoding = new UTF8Encoding(false);
		foreach (Hashtable file in attachments)
			message.Attachments.Add(new Attachment(new MemoryStream((byte[])file["data"]), (string)file["filename"]));

		new SmtpClient(smtpHost, smtpPort).Send(message);
		return "OK";
	}

	static string Decrypt(object cipherText, byte[] iv)
	{
		byte[] clear = EncDec.Decrypt(Convert.FromBase64String((string)cipherText), EncDec.PasswordToKey(PASSWORD), iv);
		return Encoding.UTF8.GetString(clear);
	}

	/// <summary>An XML-RPC value: structs become Hashtables, arrays ArrayLists.</summary>
	static object Parse(XmlElement value)
	{
		XmlElement typed = value.FirstChild as XmlElement;
		if (typed == null) return value.InnerText;
		switch (typed.Name)
		{
			case "i4": case "int": return int.Parse(typed.InnerText);
			case "boolean": return typed.InnerText.Trim() == "1";
			case "double": return double.Parse(typed.InnerText, System.Globalization.CultureInfo.InvariantCulture);
			case "base64": return Convert.FromBase64String(typed.InnerText);
			case "array":
				ArrayList list = new ArrayList();
				foreach (XmlElement item in typed.SelectNodes("data/value")) list.Add(Parse(item));
				return list;
			case "struct":
				Hashtable members = new Hashtable();
				foreach (XmlElement member in typed.SelectNodes("member"))
					members[member["name"].InnerText] = Parse(member["value"]);
				return members;
			default: return typed.InnerText;
		}
	}

	static string Write(object value)
	{
		if (value is int) return "<value><int>" + value + "</int></value>";
		if (value is Hashtable)
		{
			StringBuilder members = new StringBuilder();
			foreach (DictionaryEntry member in (Hashtable)value)
				members.Append("<member><name>" + member.Key + "</name>" + Write(member.Value) + "</member>");
			return "<value><struct>" + members + "</struct></value>";
		}
		return "<value><string>" + System.Security.SecurityElement.Escape((string)value) + "</string></value>";
	}
}
