using System;
using System.IO;
using System.Text;

namespace MeldaBex.Smtp
{
internal class CMimeUtils
{

  public CMimeUtils()
  {
  }
  /// <summary>
  /// Every part uses the fixed boundary "NextMimePart", so body text must not contain a line
  /// "--NextMimePart". The two lines before the first boundary are a preamble that only readers
  /// without MIME support show.
  /// </summary>
  internal static object GetMimeHeader(CMailMessageFormat format)
  {
    StringBuilder objSB = new StringBuilder();
    objSB.Append("MIME-Version: 1.0\r\n");
    objSB.Append("Content-Type: multipart/related; boundary=\"NextMimePart\"\r\n");
    objSB.Append("Content-Transfer-Encoding: 7bit\r\n\r\n");
    objSB.Append("This message is in MIME format. Since your mail reader does not understand\r\n");
    objSB.Append("this format, some or all of this message may not be legible.\r\n");
    objSB.Append("\r\n--NextMimePart\r\n");
    if (format == CMailMessageFormat.Text)
    {
      objSB.Append("Content-Type: text/plain; charset=us-ascii\r\n\r\n");
    }
    else if (format == CMailMessageFormat.HTML)
    {
      objSB.Append("Content-Type: text/html; charset=us-ascii\r\n\r\n");
    }
    return objSB.ToString();
  }
  /// <summary>
  /// The whole file is read into memory, and its base64 is wrapped at 100 characters per line. For
  /// example, 250 characters become lines of 100, 100 and 50. The part's name comes from
  /// AttachmentSource, while the data is read from GetFilePathAndName.
  /// </summary>
  internal static string GetMimeAttachmentBodyPart(CMailAttachment attach)
  {
    byte[] b;
    FileStream objFs;
    int i;


    StringBuilder objSB = new StringBuilder();
    string strFile;
    string strfilename;
    strFile = attach.GetFilePathAndName();
    objFs = new FileStream(strFile, FileMode.Open, FileAccess.Read);
    strfilename = System.IO.Path.GetFileName(attach.AttachmentSource.ToString());
    b = new byte[(int)(System.Convert.ChangeType(objFs.Length - 1, typeof(int))) + 1];
    objFs.Read(b, 0, (int)(System.Convert.ChangeType(objFs.Length, typeof(int))));

    string s = null;
    s = s + "\r\n--NextMimePart\r\n";
    s = s + "Content-Type: application/octet-stream; name=" + "\"" + strfilename + "\"" + "\r\n";
    s = s + "Content-Transfer-Encoding: base64\r\n";
    s = s + "Content-Disposition: attachment; filename=" + "\"" + strfilename + "\"" + "\r\n\r\n";

    string strreturn = null;
    strreturn = s;
    string strFileChunk = null;
    s = Convert.ToBase64String(b);

    for (i = 0; i <= s.Length - 1; i += 100)
    {
      if ((s.Length - (i + 100)) < 0)
      {
        strFileChunk = s.Substring(i, s.Length - i);
      }
      else
      {
        strFileChunk = s.Substring(i, 100);
      }
      strreturn = strreturn + strFileChunk;
      strreturn = strreturn + "\r\n";
    }
    //chunking implemented

    objFs.Close();
    return strreturn;

  }
  /// <summary>
  /// pCssPath must be an absolute URI. The http scheme is fetched from the web and any other scheme
  /// is read as a file. The text is encoded as quoted-printable in lines of 100 characters of the
  /// text each, ended by soft line breaks; its equals signs and line breaks are written as escapes.
  /// </summary>
  internal static string GetMimeCssPart(string pCssPath, string pCid)
  {
    int i;
    string strCssPartHeader = "";
    strCssPartHeader = strCssPartHeader + "\r\n--NextMimePart\r\n";
    strCssPartHeader = strCssPartHeader + "Content-ID: <" + pCid + ">\r\n";
    strCssPartHeader = strCssPartHeader + "Content-Type: text/css; charset=us-ascii\r\n";
    strCssPartHeader = strCssPartHeader + "Content-Transfer-Encoding: quoted-printable\r\n\r\n";

    string strCssText;
    string strRetVal = null;

    Uri objUri = new Uri(pCssPath);
    if (objUri.Scheme.ToLower() == "http")
    {
      strCssText = CMailUtils.GetTextFromUrl(pCssPath);
    }
    else
    {
      strCssText = CMailUtils.GetTextFromFile(pCssPath);
    }

    for (i = 0; i <= strCssText.Length - 1; i += 100)
    {
      if ((strCssText.Length - (i + 100)) < 0)
      {
        strRetVal = strRetVal + strCssText.Substring (i,(strCssText.Length - i)).Replace("=", "=3D").Replace("\r", "=0D").Replace("\n", "=0A");
      }
      else
      {
        strRetVal = strRetVal + strCssText.Substring(i,100).Replace("=", "=3D").Replace("\r", "=0D").Replace("\n", "=0A");
      }
      strRetVal = strRetVal + "=\r\n";
    }
    return strCssPartHeader + strRetVal;

  }

  /// <summary>
  /// The image file is read whole and sent in base64 under its content ID, which the body points
  /// to with "cid:". An http source is downloaded to a temporary file first.
  /// </summary>
  internal static string GetMimeEmbeddedImagePart(CEmbeddedImage image)
  {
    string strFile = image.ImageSource;
    if (strFile.ToLower().StartsWith("http://"))
    {
      strFile = CMailUtils.SaveTextFromUrl(strFile);
    }
    // The type comes from the extension: gif, jpeg (also for .jpg) or bmp.
    string strType = Path.GetExtension(image.ImageSource).TrimStart('.').ToLower();
    if (strType == "jpg")
    {
      strType = "jpeg";
    }
    StringBuilder objSB = new StringBuilder();
    objSB.Append("\r\n--NextMimePart\r\n");
    objSB.Append("Content-Type: image/" + strType + "\r\n");
    objSB.Append("Content-Transfer-Encoding: base64\r\n");
    objSB.Append("Content-ID: <" + image.Cid + ">\r\n\r\n");
    objSB.Append(Convert.ToBase64String(File.ReadAllBytes(strFile), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
    return objSB.ToString();
  }

}
}
