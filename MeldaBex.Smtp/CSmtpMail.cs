/*
 * Sends mail over a raw SMTP connection: CSmtpMail.Send opens a TcpClient to the server described
 * by CSmtpServer, greets it, logs in when a user ID is set, then either sends one message to all
 * recipients or a separate message per recipient. CSender and CRecipient supply the addresses, and
 * their ToString form "D<E>" feeds the headers and, in mailing-list mode, the envelope too. Each
 * command is written by SendText, and most replies are checked by GetServerStatusCode, which
 * compares the first three characters with the code each step expects and throws otherwise. The
 * recipient table, the To and Cc header text and the tag line are instance fields shared across
 * these calls during a Send, so two sends running at once on one instance would share them.
 */
using System;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Net.Sockets;
using System.Data;
using Microsoft.VisualBasic;

namespace MeldaBex.Smtp
{
/// <summary>
/// Sender of a message: its Email feeds MAIL FROM in the normal mode, and its ToString feeds the
/// From header and, in mailing-list mode, MAIL FROM as well.
/// </summary>
public class CSender
{
  string m_DisplayName;
  string m_Email;
  public CSender()
  {
  }
  public string DisplayName
  {
    set
    {
      m_DisplayName = value;
    }
    get
    {
      return m_DisplayName;
    }
  }
  public string Email
  {
    set
    {
      m_Email = value;
    }
    get
    {
      return m_Email;
    }
  }
  /// <summary>
  /// Gives "D&lt;E&gt;" with no space for display name D and email E, or "&lt;E&gt;" when the name
  /// is empty. A null name also yields "&lt;E&gt;", because null concatenates as an empty string.
  /// </summary>
  public override string ToString()
  {
    if (DisplayName == "")
    {
      return "<" + Email + ">";
    }
    else
    {
      return DisplayName + "<" + Email + ">";
    }
  }
}

/// <summary>
/// In the normal sending mode, Type decides whether the recipient gets a To header line, a Cc line
/// or no header line at all.
/// </summary>
public class CRecipient
{
  string m_DisplayName;
  string m_Email;
  CRecipientType m_Type;

  public string DisplayName
  {
    set
    {
      m_DisplayName = value;
    }
    get
    {
      return m_DisplayName;
    }
  }

  public string Email
  {
    set
    {
      m_Email = value;
    }
    get
    {
      return m_Email;
    }
  }
  public CRecipientType Type
  {
    set
    {
      m_Type = value;
    }
    get
    {
      return m_Type;
    }
  }
  public CRecipient()
  {
    // Only the type has a default here; DisplayName and Email stay null until set.
    m_Type = CRecipientType.Normal;
  }
  public CRecipient(string email)
  {
    m_Type = CRecipientType.Normal;
    this.DisplayName = "";
    this.Email = email;
    this.Type = CRecipientType.Normal;
  }
  public CRecipient(string email, CRecipientType type)
  {
    m_Type = CRecipientType.Normal;
    this.DisplayName = "";
    this.Email = email;
    this.Type = type;
  }
  public CRecipient(string displayname, string email)
  {
    m_Type = CRecipientType.Normal;
    this.DisplayName = displayname;
    this.Email = email;
    this.Type = CRecipientType.Normal;
  }
  public CRecipient(string displayname, string email, CRecipientType type)
  {
    m_Type = CRecipientType.Normal;
    this.DisplayName = displayname;
    this.Email = email;
    this.Type = type;
  }
  /// <summary>
  /// Same format as CSender.ToString. SendSingle relies on the "&lt;" that both branches always
  /// contain to cut out the envelope address.
  /// </summary>
  public override string ToString()
  {
    if (DisplayName == "")
    {
      return "<" + Email + ">";
    }
    else
    {
      return DisplayName + "<" + Email + ">";
    }
  }
}

/// <summary>
/// Connection settings read by CSmtpMail.Send, Login and ReadStream.
/// </summary>
public class CSmtpServer
{
  string m_ServerName;
  int m_Port;
  int m_Timeout;
  string m_UserID;
  string m_Password;

  public CSmtpServer()
  {
    //Initialize to default values.
    m_ServerName = "localhost";
    m_Port = 25;
    // Seconds, not milliseconds: ReadStream compares it with the elapsed seconds while waiting for
    // each reply, so the default waits up to six minutes.
    m_Timeout = 360;
  }
  public string ServerName
  {
    set
    {
      m_ServerName = value;
    }
    get
    {
      return m_ServerName;
    }
  }
  public int Port
  {
    set
    {
      m_Port = value;
    }
    get
    {
      return m_Port;
    }
  }
  public int Timeout
  {
    set
    {
      m_Timeout = value;
    }
    get
    {
      return m_Timeout;
    }
  }
  /// <summary>
  /// Leaving this null or empty skips AUTH LOGIN entirely. Once it is set, Password must be set
  /// too, because Login turns both into ASCII bytes and then into base64.
  /// </summary>
  public string UserID
  {
    set
    {
      m_UserID = value;
    }
    get
    {
      return m_UserID;
    }
  }
  public string Password
  {
    set
    {
      m_Password = value;
    }
    get
    {
      return m_Password;
    }
  }
}

/// <summary>
/// LicenseManager.Validate, which Provider.Authenticate calls at the start of each Send, finds the
/// provider through this attribute.
/// </summary>
[System.ComponentModel.LicenseProvider(typeof(MeldaBex.Smtp.Provider))]
public class CSmtpMail : ILicensedComponent
{
  CSmtpServer m_SmtpServerConfig;
  string m_LastError;
  /// <summary>
  /// Created anew by each Send and closed in its finally block; SendText and ReadStream use the
  /// client and its stream in between.
  /// </summary>
  TcpClient client;
  NetworkStream clientstream;
  /// <summary>
  /// Recipient rows copied from the message's data source by ValidateDataSource and read by both
  /// sending modes.
  /// </summary>
  DataTable objDatatable;
  /// <summary>
  /// Header lines built up while SendNormal issues RCPT TO. Send clears both before each send, so
  /// earlier recipients are not repeated.
  /// </summary>
  string strTo;
  string strCc;
  string strLicenseKey;
  /// <summary>
  /// Empty unless a send found no license; in that case both sending modes append it to the body.
  /// </summary>
  string strTagLine;

  public CSmtpServer SmtpServerConfig
  {
    get
    {
      return m_SmtpServerConfig;
    }
    set
    {
      m_SmtpServerConfig = value;
    }
  }
  /// <summary>
  /// Empty after a successful Send, otherwise the message of the exception that stopped it. Send
  /// reports failure only through this property.
  /// </summary>
  public string LastError
  {
    get
    {
      return m_LastError;
    }
    set
    {
      m_LastError = value;
    }
  }
  public CSmtpMail()
  {
    m_SmtpServerConfig = new CSmtpServer();
    m_LastError = "";
    this.objDatatable = new System.Data.DataTable();
    this.strTo = "";
    this.strCc = "";
    this.strLicenseKey = "";
    this.strTagLine = "";
  }

  /// <summary>
  /// Runs the AUTH LOGIN exchange. The server must answer 334 to the command and 334 to the base64
  /// user name, then 235 to the base64 password. Any other reply, a timeout included, throws and
  /// ends the send.
  /// </summary>
  private object Login()
  {
    //Reference: RFC2821

    string strUserPass;
    string strUserID = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.SmtpServerConfig.UserID));
    strUserPass = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(this.SmtpServerConfig.Password));
    this.SendText("AUTH LOGIN\r\n");

    if (GetServerStatusCode() != "334")
    {
      throw (new System.Exception("Authentication failed!"));
    }
    this.SendText(strUserID + "\r\n");

    if (GetServerStatusCode() != "334")
    {
      throw (new System.Exception("Authentication failed!"));
    }
    this.SendText(strUserPass + "\r\n");

    if (GetServerStatusCode() != "235")
    {
      throw (new System.Exception("Authentication failed!"));
    }
    return null;
  }

  /// <summary>
  /// Runs a whole session in order: license check, connect and expect 220, HELO and expect 250,
  /// login when a user ID is set, loading of the recipient table, the chosen sending mode, then
  /// QUIT, whose reply is not read. Errors raised inside the try block are stored in LastError, and
  /// the connection is closed in every case.
  /// </summary>
  public void Send(CMailMessage message)
  {

    MeldaBex.Smtp.License license = MeldaBex.Smtp.Provider.Authenticate(this.GetType(), this);
    if (license == null)
    {
      this.strTagLine = "\r\nThis email is sent through an unlicensed copy of MeldaBex Smtp. Licensed version does not show this message. Visit us at http://www.smtp-mailer.example for licensing information.\r\n";
    }


    //reference RFC821 Send command
    this.client = new System.Net.Sockets.TcpClient();
    // These socket timeouts are in milliseconds, three minutes each. They are separate from the
    // reply wait, which ReadStream limits with the server Timeout.
    client.SendTimeout = 180000;
    client.SendBufferSize = 100000;
    client.ReceiveBufferSize = 100000;
    client.ReceiveTimeout = 180000;
    client.LingerState.Enabled = true;
    client.LingerState.LingerTime = 0;
    client.NoDelay = true;

    this.strTo = "";
    this.strCc = "";
    try
    {
      client.Connect(SmtpServerConfig.ServerName, SmtpServerConfig.Port);
      this.clientstream = client.GetStream();
      if (GetServerStatusCode() != "220")
      {
        throw (new System.Exception("Error communicating server!"));
      }
      this.SendText("HELO " + System.Net.Dns.GetHostName() + "\r\n");
      if (GetServerStatusCode() != "250")
      {
        throw (new System.Exception("Error communicating server!"));
      }
      if (!string.IsNullOrEmpty(SmtpServerConfig.UserID))
      {
        this.Login();
      }
      // The table must be filled before either mode runs, because both read objDatatable whenever
      // the message has a data source.
      if (message.RecipientDataSource != null)
      {
        this.ValidateDataSource(message);
      }
      if (message.SendMode == CMailSendingMode.Normal)
      {
        this.SendNormal(message);
      }
      else
      {
        this.SendAsMailingList(message);
      }
      this.SendText("QUIT\r\n");
      this.LastError = "";
    }

    catch (System.Exception e)
    {
      this.LastError = e.Message;
    }
    finally
    {
      this.CloseClient();
    }
  }

  /// <summary>
  /// Delivers in one transaction: one MAIL FROM, a RCPT TO for each address, then a single DATA
  /// block with the headers, the MIME body, the embedded images and the attachments.
  /// </summary>
  private object SendNormal(CMailMessage message)
  {
    // See RFC821 

    this.SendText("MAIL FROM: <" + StripLineBreaks(message.Sender.Email) + ">\r\n");
    if (GetServerStatusCode() != "250")
    {
      throw (new System.Exception("Error communicating server!"));
    }

    //send the recipients addresses

    object objReturn = null;
    string strMimeHeaders = null;
    string strStatusCode;
    int i;
    string strBodyPart;
    Uri objUri;
    ArrayList arrImages;
    CEmbeddedImage objEmbeddedImage;
    int j;
    StringBuilder objSB;
    int k;

    if (message.RecipientDataSource == null)
    {
      foreach (CRecipient objRecipient in message.Recipients)
      {
        this.SendText("RCPT TO: <" + StripLineBreaks(objRecipient.Email) + ">\r\n");
        // Only Normal and CC recipients appear in the headers. A recipient of any other type still
        // gets the mail through RCPT TO but is named in no header.
        if (objRecipient.Type == CRecipientType.Normal)
        {
          this.strTo = this.strTo + "To: " + StripLineBreaks(objRecipient.ToString()) + "\r\n";
        }
        if (objRecipient.Type == CRecipientType.CC)
        {
          this.strCc = this.strCc + "Cc: " + StripLineBreaks(objRecipient.ToString()) + "\r\n";
        }

        strStatusCode = GetServerStatusCode();
        // A 550 reply (mailbox rejected) is let through, so one refused address does not stop
        // delivery to the rest.
        if ((strStatusCode != "250") & (strStatusCode != "550"))
        {
          throw (new System.Exception("Error communicating server!"));
        }
      }
    }
    else
    {
      // With a data source, every row is treated as a To recipient, and its display name column is
      // written before the address in the header.
      for (i = 0; i <= this.objDatatable.Rows.Count - 1; i++)
      {
        this.SendText("RCPT TO: <" + StripLineBreaks(Convert.ToString(this.objDatatable.Rows[i][message.RecipientEmailField])) + ">\r\n");
        strStatusCode = GetServerStatusCode();
        if ((strStatusCode != "250") & (strStatusCode != "550"))
        {
          throw (new System.Exception("Error communicating server!"));
        }

        this.strTo = this.strTo + "To: " +
        StripLineBreaks(Convert.ToString(this.objDatatable.Rows[i][message.RecipientDisplayNameField])) +
        "<" + StripLineBreaks(Convert.ToString(this.objDatatable.Rows[i][message.RecipientEmailField])) + ">\r\n";
      }
    }


    //send DATA command to begin actual transfer of data
    this.SendText("DATA\r\n");
    if (GetServerStatusCode() != "354")
    {
      throw (new System.Exception("Error communicating server!"));
    }
    //(At this stage we can start sending the actual data of the message)
    //After all the data is sent, we end the session by sending a '.<CR><LF>' message alone
    this.SendText("Date: " + DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
    this.SendText("From: " + StripLineBreaks(message.Sender.ToString()) + "\r\n");
    if (this.strTo != "")
    {
      this.SendText(this.strTo);
    }
    if (this.strCc != "")
    {
      this.SendText(this.strCc);
    }
    this.SendText("Subject: " + StripLineBreaks(message.Subject) + "\r\n");
    // The MIME preamble ends with the first part's Content-Type line, so the body text that
    // follows becomes that part.
    strMimeHeaders = strMimeHeaders + CMimeUtils.GetMimeHeader(message.BodyFormat);

    if (!string.IsNullOrEmpty(message.BodySource))
    {
      // new Uri needs an absolute URI, so a relative path throws and the send ends with LastError
      // set. A scheme other than file or http leaves Body as the caller set it.
      objUri = new Uri(message.BodySource);
      if (objUri.Scheme.ToLower() == "file")
      {
        message.Body = CMailUtils.GetTextFromFile(message.BodySource);
      }
      if (objUri.Scheme.ToLower() == "http")
      {
        message.Body = CMailUtils.GetTextFromUrl(message.BodySource);
        message.Body = CMailUtils.ReplaceUrlAbsolute(message.Body, message.BodySource);
      }
      message.Body = message.Body + "\r\n" + this.strTagLine;
      if (message.ImageDisplayMode == CMailMessageImageMode.Embeded)
      {
        arrImages = CMailUtils.GetEmbeddedImageList(message.Body);
        message.Body = CMailUtils.GetBodyWithEmbeddedImageCid(message.Body, arrImages);
        objEmbeddedImage = new CEmbeddedImage();
        // Images get content IDs img0, img1 and so on, in the order of arrImages, the same list
        // given to GetBodyWithEmbeddedImageCid. One CEmbeddedImage can be reused because each part
        // is built before its fields change.
        for (j = 0; j <= arrImages.Count - 1; j++)
        {
          objEmbeddedImage.ImageSource = arrImages[j].ToString();
          objEmbeddedImage.Cid = "img" + j;
          message.Body = message.Body + CMimeUtils.GetMimeEmbeddedImagePart(objEmbeddedImage);
        }
        message.Body = CMailUtils.GetBodyWithCssCid(message.Body);
      }
    }
    else
    {
      // Without a body source, the caller's EmbeddedImageList is used as given, and each image
      // keeps the Cid it already carries.
      message.Body = message.Body + "\r\n" + this.strTagLine;
      objSB = new StringBuilder();
      if (message.ImageDisplayMode == CMailMessageImageMode.Embeded)
      {
        for (k = 0; k <= message.EmbeddedImageList.Count - 1; k++)
        {
          objSB.Append(CMimeUtils.GetMimeEmbeddedImagePart((CEmbeddedImage)message.EmbeddedImageList[k]));
        }
        message.Body = message.Body + objSB.ToString();
      }
    }
    strBodyPart = strMimeHeaders + message.Body;
    // Each attachment is read from disk whole and added as a base64 part after a line break.
    for (i = 0; i <= message.Attachments.Count - 1; i++)
    {
      strBodyPart = strBodyPart + "\r\n";
      string strAttachMime;
      strAttachMime = CMimeUtils.GetMimeAttachmentBodyPart
          ((CMailAttachment)(message.Attachments[i]));
      strBodyPart = strBodyPart + strAttachMime;
    }
    // A line that starts with a dot gets one more, so that no line of the message ends the data.
    strBodyPart = strBodyPart.Replace("\r\n.", "\r\n..") + "\r\n" + "." + "\r\n";
    this.SendText(strBodyPart);
    // The reply to the end-of-data line tells whether the server took the message.
    if (GetServerStatusCode() != "250")
    {
      throw (new System.Exception("Error communicating server!"));
    }
    return objReturn;
  }

  /// <summary>
  /// Runs one full transaction for one recipient on the open connection: MAIL FROM, one RCPT TO,
  /// DATA, the headers and body, then the end-of-data line. The envelope addresses are cut from the
  /// first "&lt;" onward, so "D&lt;E&gt;" gives "&lt;E&gt;". A sender or recipient without "&lt;"
  /// makes IndexOf return -1, and Substring then throws.
  /// </summary>
  private object SendSingle(string sender, string recipient, CRecipientType recipienttype, string subject, string body, CMailMessageFormat bodyformat, System.Collections.ArrayList attachments)
  {
    //This function doesn't process the message body before sending
    //again. Its done only once before the initial call to the function.

    sender = StripLineBreaks(sender);
    recipient = StripLineBreaks(recipient);
    subject = StripLineBreaks(subject);

    //Send the sender address
    this.SendText("MAIL FROM: " + sender.Substring(sender.IndexOf("<")) + "\r\n");
    if (GetServerStatusCode() != "250")
    {
      throw (new System.Exception("Error communicating server!"));
    }
    //Send the recipient address
    this.SendText("RCPT TO: " + recipient.Substring(recipient.IndexOf("<")) + "\r\n");
    object objReturn = null;
    string strStatusCode = GetServerStatusCode();
    // As in SendNormal, both 250 and 550 let the code go on to DATA.
    if ((strStatusCode != "250") & (strStatusCode != "550"))
    {
      throw (new System.Exception("Error communicating server!"));
    }
    //send DATA command to begin actual transfer of data
    this.SendText("DATA\r\n");
    if (GetServerStatusCode() != "354")
    {
      throw (new System.Exception("Error communicating server!"));
    }
    //(At this stage we can start sending the actual data of the message)
    //After all the data is sent, we end the session by sending a '.<CR><LF>' message alone
    this.SendText("Date: " + DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", System.Globalization.CultureInfo.InvariantCulture) + "\r\n");
    this.SendText("From: " + sender + "\r\n");
    // This header always says To, whatever type the recipient has.
    this.SendText("To: " + recipient + "\r\n");
    this.SendText("Subject: " + subject + "\r\n");
    StringBuilder strBodyPart = new StringBuilder();

    strBodyPart.Append(CMimeUtils.GetMimeHeader(bodyformat));
    strBodyPart.Append(body + "\r\n");

    for (int i = 0; i <= attachments.Count - 1; i++)
    {
      strBodyPart.Append(CMimeUtils.GetMimeAttachmentBodyPart(
               (CMailAttachment)(attachments[i])));
    }

    // Replace runs over the whole built text, the MIME header included, before the end-of-data
    // line is appended.
    strBodyPart.Replace("\r\n.", "\r\n..");
    strBodyPart.Append("\r\n" + "." + "\r\n");
    this.SendText(strBodyPart.ToString());
    if (GetServerStatusCode() != "250")
    {
      throw (new System.Exception("Error communicating server!"));
    }
    return objReturn;
  }

  /// <summary>
  /// Prepares the body once, with the same steps as SendNormal, then calls SendSingle once per
  /// recipient or data row, so each person gets a separate message that names only them. A failure
  /// for one recipient throws out of the loop, and no later recipient gets the message.
  /// </summary>
  private object SendAsMailingList(CMailMessage message)
  {
    object objReturn = null;
    StringBuilder strBodyPart = new StringBuilder();

    Uri objUri;
    ArrayList arrImages;
    CEmbeddedImage objEmbeddedImage;
    int i;
    StringBuilder objSB;
    int j;
    int k;

    if (!string.IsNullOrEmpty(message.BodySource))
    {
      objUri = new Uri(message.BodySource);
      if (objUri.Scheme.ToLower() == "file")
      {
        message.Body = CMailUtils.GetTextFromFile(message.BodySource);
      }
      if (objUri.Scheme.ToLower() == "http")
      {
        message.Body = CMailUtils.GetTextFromUrl(message.BodySource);
        message.Body = CMailUtils.ReplaceUrlAbsolute(message.Body, message.BodySource);
      }
      message.Body = message.Body + "\r\n" + this.strTagLine;
      if (message.ImageDisplayMode == CMailMessageImageMode.Embeded)
      {
        arrImages = CMailUtils.GetEmbeddedImageList(message.Body);
        message.Body = CMailUtils.GetBodyWithEmbeddedImageCid(message.Body, arrImages);
        objEmbeddedImage = new CEmbeddedImage();
        for (i = 0; i <= arrImages.Count - 1; i++)
        {
          objEmbeddedImage.ImageSource = arrImages[i].ToString();
          objEmbeddedImage.Cid = "img" + i;
          message.Body = message.Body + CMimeUtils.GetMimeEmbeddedImagePart(objEmbeddedImage);
        }
        message.Body = CMailUtils.GetBodyWithCssCid(message.Body);
      }
    }
    else
    {
      message.Body = message.Body + "\r\n" + this.strTagLine;
      objSB = new StringBuilder();
      if (message.ImageDisplayMode == CMailMessageImageMode.Embeded)
      {
        for (j = 0; j <= message.EmbeddedImageList.Count - 1; j++)
        {
          objSB.Append(CMimeUtils.GetMimeEmbeddedImagePart((CEmbeddedImage)message.EmbeddedImageList[j]));
        }
        message.Body = message.Body + objSB.ToString();
      }

    }
    if (message.RecipientDataSource == null)
    {
      foreach (CRecipient objRecipient in message.Recipients)
      {
        SendSingle(message.Sender.ToString(), objRecipient.ToString(), objRecipient.Type, message.Subject,
            message.Body, message.BodyFormat, message.Attachments);
      }
    }
    else
    {
      for (k = 0; k <= this.objDatatable.Rows.Count - 1; k++)
      {
        // The row's display name and email columns are joined as "D<E>", the form SendSingle cuts
        // the address from. The raw values go in as they are, and SendSingle strips their line
        // breaks.
        SendSingle(message.Sender.ToString(),
           this.objDatatable.Rows[k][message.RecipientDisplayNameField] + "<" +
           this.objDatatable.Rows[k][message.RecipientEmailField] + ">",
           CRecipientType.Normal, message.Subject, message.Body, message.BodyFormat, message.Attachments);
      }
    }

    return objReturn;
  }

  /// <summary>
  /// Encodes with ASCII, so any character outside ASCII is sent as "?", which matches the us-ascii
  /// charset the MIME parts declare.
  /// </summary>
  private void SendText(string strMsg)
  {
    Byte[] bytearray = System.Text.Encoding.ASCII.GetBytes(strMsg);
    this.clientstream.Write(bytearray, 0, bytearray.Length);
    this.clientstream.Flush();
  }
  /// <summary>
  /// Removing CR and LF stops a value from starting a new header line or SMTP command. A null value
  /// stays null, and later concatenation turns it into an empty string.
  /// </summary>
  private static string StripLineBreaks(string value)
  {
    if (value == null)
    {
      return null;
    }
    return value.Replace("\r", "").Replace("\n", "");
  }
  private void CloseClient()
  {
    if (client != null)
    {
      client.Close();
    }
  }
  /// <summary>
  /// Copies the recipient source into objDatatable. The type test is exact, so only DataSet,
  /// DataTable and DataView themselves take their branches; any other object must be an
  /// IDataReader. Any failure, a failed cast included, becomes "Invalid datasource!" without the
  /// original message.
  /// </summary>
  private void ValidateDataSource(CMailMessage objCMailMessage)
  {
    try
    {
      if (objCMailMessage.RecipientDataSource.GetType() == typeof(System.Data.DataSet))
      {
        System.Data.DataSet objDataSet = (System.Data.DataSet)(objCMailMessage.RecipientDataSource);
        if (string.IsNullOrEmpty(objCMailMessage.RecipientDataMember))
        {
          // With no data member set, the first table of the set is used.
          objDatatable = objDataSet.Tables[0];
        }
        else
        {
          objDatatable = objDataSet.Tables[objCMailMessage.RecipientDataMember];
        }
      }
      else if (objCMailMessage.RecipientDataSource.GetType() == typeof(System.Data.DataTable))
      {
        objDatatable = (System.Data.DataTable)(objCMailMessage.RecipientDataSource);
      }
      else if (objCMailMessage.RecipientDataSource.GetType() == typeof(System.Data.DataView))
      {
        System.Data.DataView objDataView = (System.Data.DataView)(objCMailMessage.RecipientDataSource);
        // Rows come from the view's whole underlying table, not only from the rows the view shows.
        objDatatable = objDataView.Table;
      }
      else
      {
        //If we are here then it has to be datareader
        System.Data.IDataReader objIDataReader = (System.Data.IDataReader)(objCMailMessage.RecipientDataSource);
        try
        {
          System.Data.DataTable objDatatblSchema = objIDataReader.GetSchemaTable();
          // The rows go into a table of this send's own, not into an earlier send's or the caller's.
          objDatatable = new System.Data.DataTable();
          for (int i = 0; i <= objDatatblSchema.Rows.Count - 1; i++)
          {
            System.Data.DataColumn objDatacol = new System.Data.DataColumn();
            // The first column of a reader's schema table holds each column's name. One column is
            // made per reader column, in the reader's order.
            objDatacol.ColumnName = objDatatblSchema.Rows[i][0].ToString();
            objDatatable.Columns.Add(objDatacol);
          }
          while (objIDataReader.Read())
          {
            System.Data.DataRow objDatarow = objDatatable.NewRow();
            for (int i = 0; i <= objDatatable.Columns.Count - 1; i++)
            {
              // Values are copied by position, matching the column order built above.
              objDatarow[i] = objIDataReader.GetValue(i);
            }
            objDatatable.Rows.Add(objDatarow);
          }
        }
        finally
        {
          // The reader is closed even when copying fails. Because it has been read to the end, it
          // cannot feed a second Send.
          objIDataReader.Close();
        }
      }
    }
    catch (System.Exception e)
    {
      throw new System.Exception("Invalid datasource!");
    }
  }
  /// <summary>
  /// Waits for the server to send anything by polling DataAvailable, without sleeping, until
  /// SmtpServerConfig.Timeout seconds have passed, then makes one Read of up to ReceiveBufferSize
  /// bytes. It decodes and returns the whole buffer, so zero characters follow the reply, and
  /// callers look only at the first three characters. On timeout it returns "TIMEOUT".
  /// </summary>
  private string ReadStream()
  {
    Byte[] b;

    //returns timeout if no response within timeout value
    double startSeconds;
    double elapsedSeconds;
    TimeSpan objTspan;

    // Seconds since a fixed point, not since midnight, so a wait across midnight still times out.
    objTspan = new TimeSpan(DateTime.UtcNow.Ticks);
    startSeconds = objTspan.TotalSeconds;
    b = new byte[this.client.ReceiveBufferSize + 1];
    while (this.clientstream.DataAvailable == false)
    {
      objTspan = new TimeSpan(DateTime.UtcNow.Ticks);
      elapsedSeconds = objTspan.TotalSeconds - startSeconds;
      if (elapsedSeconds > SmtpServerConfig.Timeout)
      {
        return "TIMEOUT";
      }
    }
    if (this.clientstream.DataAvailable == true)
    {
      this.clientstream.Read(b, 0, this.client.ReceiveBufferSize);
      return (System.Text.Encoding.ASCII.GetString(b));
    }
    else
    {
      return "TIMEOUT";
    }


  }
  /// <summary>
  /// Strings.Left returns the first three characters, or the whole text if it is shorter. A reply
  /// of "250 OK" gives "250". A timeout gives "TIM", which matches no expected code, so the caller
  /// throws.
  /// </summary>
  private string GetServerStatusCode()
  {
    string strStatusCode;
    string strResponseData;
    strResponseData = this.ReadStream();
    strStatusCode = Strings.Left(strResponseData, 3);

    return strStatusCode;
  }

  /// <summary>
  /// Checked on every Send: Provider.GetLicense reads it through ILicensedComponent and grants a
  /// license only when it matches the provider's key.
  /// </summary>
  public string LicenseKey
  {
    get
    {
      return this.strLicenseKey;
    }
    set
    {
      this.strLicenseKey = value;
    }
  }
}
}
