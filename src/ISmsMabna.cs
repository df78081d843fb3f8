/*
 * Declares SMS sending in the same shape as the mail contract: an automatic send to one number, a
 * manual send to a number list from the sender chosen by fromNumberId, and a conversion that
 * builds that list.
 */
using Common;
using DataLayer;
using Microsoft.EntityFrameworkCore;
using Domain;

namespace ServiceLayer
{
    public interface ISmsMabna
    {
        public string SendSmsAuto(string toNumber, string text, int userId = 0, int shopId = 0, string fromNumber = "");
        public string SendSmsManual(IList<string> toNumber, string text, int fromNumberId);
        public IList<string> SendSmsManualConvertNumber(string toUser, bool memberNewsLettersSms, string morePhoneNumbers);
    }
}
