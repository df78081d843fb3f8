/*
 * Declares mail sending: an automatic send to one address, a manual send to an address list from
 * the sender chosen by fromMailId, and a conversion that builds such a list.
 */
using Common;
using DataLayer;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;
using System.Net.Security;

namespace ServiceLayer
{
    public interface IMail
    {
        public string SendMailAuto(string toMail, string title, string text, int userId = 0, int shopId = 0, string fromMail = "");
        public string SendMailSendManual(IList<string> mailTo, string title, string text, int fromMailId);
        public IList<string> SendMailSendManualConvertMail(string toUser, bool memberNewsLettersMail, string moreMail);
    }
}
