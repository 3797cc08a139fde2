/*
 * Option sets for body format, image referencing, sending mode and recipient type. For each, the
 * member numbered zero is what an unset field of that type holds.
 */
namespace MeldaBex.Smtp
{
    public enum CMailMessageFormat
    {
        HTML = 0,
        Text = 1
    }

    public enum CMailMessageImageMode
    {
        Links = 0,
        Embeded = 1
    }

    public enum CMailSendingMode
    {
        Normal = 0,
        MailingList = 1
    }

    public enum CRecipientType
    {
        Normal = 0,
        CC = 1,
        BCC = 2
    }
}
