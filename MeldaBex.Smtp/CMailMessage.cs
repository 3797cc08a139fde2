/*
 * Collects everything a mail needs before sending: sender, recipients, subject, body or body
 * source, attachments, embedded images, and the names that tie recipients to a data source. It is
 * a settings holder with no checks. The constructor fills the collections and modes so a new
 * message works without setting them. Body, subject and most data-source settings start as null.
 */
namespace MeldaBex.Smtp
{
    using Microsoft.VisualBasic.CompilerServices;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class CMailMessage
    {
        private CSender m_Sender;
        /// <summary>
        /// The recipient, attachment and image lists are untyped ArrayLists. This class puts no
        /// limit on what they hold.
        /// </summary>
        private ArrayList m_Recipients;
        private string m_Subject;
        private CMailMessageFormat m_BodyFormat;
        private string m_Body;
        private string m_BodySource;
        private ArrayList m_Attachments;
        private ArrayList m_EmbeddedImageList;
        private CMailSendingMode m_SendMode;
        private CMailMessageImageMode m_ImageDisplayMode;
        /// <summary>
        /// The recipient data source and its member and field names are only stored here. Nothing
        /// in this class reads them.
        /// </summary>
        private object objRecipientDataSource;
        private string strRecipientDataMember;
        private string strRecipientDisplayNameField;
        private string strEmailField;
        private string strRecipientEmailField;

        /// <summary>
        /// Defaults are Text format, Normal sending and Links image mode, even though HTML is the
        /// zero member of its enum. The data member starts as an empty string, while the other
        /// recipient settings and body, subject and body source start null.
        /// </summary>
        public CMailMessage()
        {
            this.m_Sender = new CSender();
            this.m_Recipients = new ArrayList();
            this.m_BodyFormat = CMailMessageFormat.Text;
            this.m_Attachments = new ArrayList();
            this.m_EmbeddedImageList = new ArrayList();
            this.m_SendMode = CMailSendingMode.Normal;
            this.m_ImageDisplayMode = CMailMessageImageMode.Links;
            this.strRecipientDataMember = "";
        }

        /// <summary>
        /// The getter hands out the live list, so items added to it go straight into the message.
        /// The setter swaps the whole reference and also accepts null.
        /// </summary>
        public ArrayList Attachments
        {
            get
            {
                return this.m_Attachments;
            }
            set
            {
                this.m_Attachments = value;
            }
        }

        public string Body
        {
            get
            {
                return this.m_Body;
            }
            set
            {
                this.m_Body = value;
            }
        }

        public CMailMessageFormat BodyFormat
        {
            get
            {
                return this.m_BodyFormat;
            }
            set
            {
                this.m_BodyFormat = value;
            }
        }

        public string BodySource
        {
            get
            {
                return this.m_BodySource;
            }
            set
            {
                this.m_BodySource = value;
            }
        }

        /// <summary>
        /// The list is returned as is, so an image added through the getter is part of the message
        /// at once.
        /// </summary>
        public ArrayList EmbeddedImageList
        {
            get
            {
                return this.m_EmbeddedImageList;
            }
            set
            {
                this.m_EmbeddedImageList = value;
            }
        }

        public CMailMessageImageMode ImageDisplayMode
        {
            get
            {
                return this.m_ImageDisplayMode;
            }
            set
            {
                this.m_ImageDisplayMode = value;
            }
        }

        /// <summary>
        /// Same rule as the other collections: callers add to the returned list, and assigning a
        /// new list replaces it entirely.
        /// </summary>
        public ArrayList Recipients
        {
            get
            {
                return this.m_Recipients;
            }
            set
            {
                this.m_Recipients = value;
            }
        }

        public string RecipientDataMember
        {
            get
            {
                return this.strRecipientDataMember;
            }
            set
            {
                this.strRecipientDataMember = value;
            }
        }

        /// <summary>
        /// Accepts any object. GetObjectValue gives a boxed value type its own copy, and a
        /// reference object is stored as passed.
        /// </summary>
        public object RecipientDataSource
        {
            get
            {
                return this.objRecipientDataSource;
            }
            set
            {
                this.objRecipientDataSource = RuntimeHelpers.GetObjectValue(value);
            }
        }

        public string RecipientDisplayNameField
        {
            get
            {
                return this.strRecipientDisplayNameField;
            }
            set
            {
                this.strRecipientDisplayNameField = value;
            }
        }

        public string RecipientEmailField
        {
            get
            {
                return this.strRecipientEmailField;
            }
            set
            {
                this.strRecipientEmailField = value;
            }
        }

        /// <summary>
        /// Starts as a fresh CSender from the constructor. The setter stores whatever is assigned,
        /// null included.
        /// </summary>
        public CSender Sender
        {
            get
            {
                return this.m_Sender;
            }
            set
            {
                this.m_Sender = value;
            }
        }

        public CMailSendingMode SendMode
        {
            get
            {
                return this.m_SendMode;
            }
            set
            {
                this.m_SendMode = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.m_Subject;
            }
            set
            {
                this.m_Subject = value;
            }
        }
    }
}
