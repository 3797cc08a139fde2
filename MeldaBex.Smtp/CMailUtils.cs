/*
 * Text and network helpers that prepare an HTML body for MIME: reading a file or URL as text,
 * downloading to a temp file, collecting image sources, and rewriting src or href values. The list
 * from GetEmbeddedImageList is what GetBodyWithEmbeddedImageCid matches against, and list
 * positions become the img cid numbers. So the MIME parts and the body must use the same list in
 * the same order. Parsing is regex over raw text, and no method keeps state between calls.
 */
namespace MeldaBex.Smtp
{
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class CMailUtils
    {
        /// <summary>
        /// Copies the whole file in 1024-byte chunks into memory, then decodes it in one step.
        /// </summary>
        internal static string GetTextFromFile(string filename)
        {
            byte[] buffer;
            FileStream stream = File.OpenRead(filename);
            MemoryStream memoryStream = new MemoryStream();
            buffer = new byte[0x400];
            while (true)
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                memoryStream.Write(buffer, 0, count);
            }
            // ASCII decoding turns every byte above 127 into '?', so only 7-bit text comes through
            // intact.
            string text = Encoding.ASCII.GetString(memoryStream.ToArray());
            stream.Close();
            memoryStream.Close();
            return text;
        }

        /// <summary>
        /// Same chunked copy as GetTextFromFile, but reading from an HTTP response. A failing
        /// status makes GetResponse throw WebException before anything is read.
        /// </summary>
        internal static string GetTextFromUrl(string url)
        {
            byte[] buffer;
            MemoryStream stream = new MemoryStream();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream responseStream = response.GetResponseStream();
            buffer = new byte[0x400];
            while (true)
            {
                int count = responseStream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                stream.Write(buffer, 0, count);
            }
            byte[] data = stream.ToArray();
            stream.Close();
            responseStream.Close();
            response.Close();
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Unlike GetTextFromUrl, the response bytes are written to disk raw, with no decoding, so
        /// binary attachments survive.
        /// </summary>
        internal static string SaveTextFromUrl(string url)
        {
            byte[] buffer;
            string tempFileName = Path.GetTempFileName();
            // Path.GetTempFileName has already created an empty file, which is why FileMode.Open
            // succeeds.
            FileStream stream = File.Open(tempFileName, FileMode.Open);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch
            {
                // The caller gets no path to delete, so the file goes here.
                stream.Close();
                File.Delete(tempFileName);
                throw;
            }
            Stream responseStream = response.GetResponseStream();
            buffer = new byte[0x400];
            while (true)
            {
                int count = responseStream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                stream.Write(buffer, 0, count);
            }
            stream.Close();
            responseStream.Close();
            response.Close();
            return tempFileName;
        }

        /// <summary>
        /// Cuts at the last slash, so "a/b/page.htm" gives "a/b". A string without any slash is
        /// returned unchanged.
        /// </summary>
        internal static string GetBaseUrl(string url)
        {
            int length = url.LastIndexOf("/");
            if (length < 0)
            {
                return url;
            }
            return url.Substring(0, length);
        }

        /// <summary>
        /// Collects distinct image sources in the order they first appear. The regex captures
        /// either the text inside double quotes or a run of non-space characters. In the second
        /// case single quotes and a trailing '&gt;' can be part of the capture, which is why angle
        /// brackets are stripped first.
        /// </summary>
        internal static ArrayList GetEmbeddedImageList(string text)
        {
            Match match;
            Regex regex = new Regex("src\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            ArrayList list = new ArrayList();
            match = regex.Match(text);
            while (match.Success)
            {
                string source = match.Groups[1].Value;
                source = source.Replace("<", "");
                source = source.Replace(">", "");
                // The test runs on the stripped value, so a capture like 'logo.gif'> becomes
                // 'logo.gif' and matches the variant ending in .gif followed by a quote.
                if ((((source.EndsWith(".gif") | source.EndsWith(".gif'")) | source.EndsWith(".gif\"")) | source.EndsWith(".jpg")) | source.EndsWith(".jpg'") | source.EndsWith(".jpg \"") | source.EndsWith(".jpeg") | source.EndsWith(".jpeg'") | source.EndsWith(".jpeg'\"") | source.EndsWith(".bmp") | source.EndsWith(".bmp'") | source.EndsWith(".bmp\""))
                {
                    if (source.StartsWith("'") | source.StartsWith("\""))
                    {
                        // A value that opens with a quote is kept only if it also closes with one,
                        // and both quote characters are cut off. So 'logo.gif' is stored as
                        // logo.gif.
                        if ((source.EndsWith("'") | source.EndsWith("\"")) && !list.Contains(source.Substring(1, source.Length - 2)))
                        {
                            list.Add(source.Substring(1, source.Length - 2));
                        }
                    }
                    else if (!list.Contains(source.Substring(0, source.Length)))
                    {
                        list.Add(source.Substring(0, source.Length));
                    }
                }
                match = match.NextMatch();
            }
            return list;
        }

        /// <summary>
        /// Points each src value that is in the image list at "cid:img" plus its list index, the
        /// content ID its MIME part gets; other values stay as they are.
        /// </summary>
        internal static string GetBodyWithEmbeddedImageCid(string text, ArrayList images)
        {
            return ReplaceAttributeValues(text, "src", delegate(string value)
            {
                // Example: with images ["a.gif", "b.jpg"], src="b.jpg" becomes src="cid:img1",
                // while src="c.png" is left alone.
                return images.Contains(value) ? "cid:img" + images.IndexOf(value) : value;
            });
        }

        /// <summary>
        /// Makes each src and href value absolute against the address the body was read from.
        /// </summary>
        internal static string ReplaceUrlAbsolute(string text, string url)
        {
            return ReplaceAttributeValues(text, "src|href", delegate(string value)
            {
                return new Uri(new Uri(url), value).ToString();
            });
        }

        /// <summary>
        /// Finds the values of the named attributes the way GetEmbeddedImageList does (angle
        /// brackets dropped, and a pair of surrounding quotes) and puts the converted value in
        /// their place.
        /// </summary>
        private static string ReplaceAttributeValues(string text, string names, Converter<string, string> convert)
        {
            // names is placed into the pattern as is, so "src|href" works as an alternation.
            Regex regex = new Regex("(?:" + names + ")\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            StringBuilder builder = new StringBuilder();
            // copied marks how far the original text has already been appended to builder.
            int copied = 0;
            Match match = regex.Match(text);
            while (match.Success)
            {
                Group group = match.Groups[1];
                string value = group.Value.Replace("<", "").Replace(">", "");
                // The length check stops a lone quote character from being cut to a negative
                // length.
                if ((value.Length > 1) && (value.StartsWith("'") | value.StartsWith("\"")) && (value.EndsWith("'") | value.EndsWith("\"")))
                {
                    value = value.Substring(1, value.Length - 2);
                }
                // Empty values are skipped here and come through unchanged with the next span or
                // the final tail.
                if (value.Length > 0)
                {
                    builder.Append(text, copied, group.Index - copied);
                    // Replacing inside the captured text keeps any quotes or '>' around the value.
                    // For example, 'a.gif'> with value a.gif becomes 'cid:img0'>.
                    builder.Append(group.Value.Replace(value, convert(value)));
                    copied = group.Index + group.Length;
                }
                match = match.NextMatch();
            }
            // Copies whatever follows the last rewritten value, or the whole text if nothing was
            // rewritten.
            builder.Append(text, copied, text.Length - copied);
            return builder.ToString();
        }

        /// <summary>
        /// Rewrites only the first href ending in .css to cid:mcss. The MIME part for that
        /// stylesheet, from CMimeUtils.GetMimeCssPart, is then added after the body text. If no
        /// such href exists, the text is returned unchanged.
        /// </summary>
        internal static string GetBodyWithCssCid(string text)
        {
            Regex regex = new Regex("href\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
            Match match = regex.Match(text);
            StringBuilder builder = new StringBuilder();
            string strSource = "";
            int position = 0;
            int shift = 0;
            while (match.Success)
            {
                string href = match.Groups[1].Value;
                href = href.Replace("<", "");
                href = href.Replace(">", "");
                if ((href.EndsWith(".css") | href.EndsWith(".css'")) | href.EndsWith(".css\""))
                {
                    if (href.StartsWith("'") | href.StartsWith("\""))
                    {
                        if (href.EndsWith("'") | href.EndsWith("\""))
                        {
                            strSource = href.Substring(1, href.Length - 2);
                            // The +1 steps over the opening quote in the capture. With
                            // href='style.css', the insert and remove leave href='cid:mcss'.
                            position = (match.Groups[1].Index - shift) + 1;
                            text = text.Insert(position, "cid:mcss");
                            text = text.Remove(position + "cid:mcss".Length, href.Substring(1, href.Length - 2).Length);
                            // shift records how much shorter or longer the text got, because match
                            // positions still refer to the original string.
                            shift = ((href.Length - "cid:mcss".Length) + shift) - 2;
                        }
                    }
                    else
                    {
                        strSource = href.Substring(0, href.Length);
                        // An unquoted value is replaced in full, so href=main.css becomes
                        // href=cid:mcss.
                        position = match.Groups[1].Index - shift;
                        text = text.Insert(position, "cid:mcss");
                        text = text.Remove(position + "cid:mcss".Length, href.Substring(0, href.Length).Length);
                        shift = (href.Length - "cid:mcss".Length) + shift;
                    }
                    builder.Append(CMimeUtils.GetMimeCssPart(strSource, "mcss"));
                    // Stops after the first stylesheet, so one body carries at most one mcss part.
                    break;
                }
                match = match.NextMatch();
            }
            return (text + builder.ToString());
        }
    }
}
