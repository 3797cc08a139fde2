/*
 * Holds one image reference for a mail body: where the image comes from and the content ID its
 * MIME part is given. Both are plain strings that can be set freely.
 */
namespace MeldaBex.Smtp
{
    public class CEmbeddedImage
    {
        private string m_source;
        private string m_cid;

        public CEmbeddedImage()
        {
        }

        public string ImageSource
        {
            get
            {
                return this.m_source;
            }
            set
            {
                this.m_source = value;
            }
        }

        public string Cid
        {
            get
            {
                return this.m_cid;
            }
            set
            {
                this.m_cid = value;
            }
        }
    }
}
