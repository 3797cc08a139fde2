/*
 * Wraps the location of one attachment and turns it into a local file path when the path is asked
 * for.
 */
namespace MeldaBex.Smtp
{
    using System;

    public class CMailAttachment
    {
        private string strfilename;

        public CMailAttachment(string source)
        {
            strfilename = source;
        }

        public object AttachmentSource
        {
            get
            {
                return strfilename;
            }
        }

        /// <summary>
        /// An http address is downloaded to a temp file and that file's path is returned, for the
        /// caller to use. Any other absolute URI or rooted file path is returned as given. A
        /// relative path makes the Uri constructor throw UriFormatException.
        /// </summary>
        internal string GetFilePathAndName()
        {
            Uri uri = new Uri((string)this.AttachmentSource);
            if (uri.Scheme.ToLower() == "http")
            {
                return CMailUtils.SaveTextFromUrl((string)this.AttachmentSource);
            }
            return (string)this.AttachmentSource;
        }
    }
}
