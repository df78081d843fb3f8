/*
 * Sends text messages through an HTTP GET gateway using credentials stored in ConnectionsSms rows,
 * and gathers recipient numbers. Automatic sends pick the active default connection, or an active
 * one matching a given sender number, append that connection's TextAuto footer and record the
 * message in SmsSendAuto. Manual sends go to a list of numbers and keep no record.
 * SendSmsManualConvertNumber builds such a list from newsletter subscribers, typed numbers and
 * user groups. All database work goes through one injected DbContextSite, and two lookups turn
 * gateway codes into Persian descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain;
using Common;
using DataLayer;
using Microsoft.EntityFrameworkCore;
namespace ServiceLayer
{
    public class SmsMabna : ISmsMabna
    {
        /// <summary>
        /// Shared by every method; records added in SendSmsAuto remain tracked by this context
        /// after SaveChanges.
        /// </summary>
        private readonly DbContextSite _db;

        public SmsMabna(DbContextSite db)
        {
            _db = db;
        }

        public string SendSmsAuto(string toNumber, string text, int userId = 0, int shopId = 0, string fromNumber = "")
        {
            // The default is looked up first, and a non-empty fromNumber then replaces it, so if
            // no active connection has that number, connectSms is null and nothing is sent or
            // logged, even when a default exists.
            ConnectionsSms connectSms = _db.ConnectionsSms.FirstOrDefault(c => c.Active && c.DefaultItem);
            if (fromNumber != "")
            {
                connectSms = _db.ConnectionsSms.FirstOrDefault(c => c.Active && c.Number == fromNumber);
            }
            if (connectSms != null)
            {
                // Every value is URL-escaped, with null treated as empty, and the message gets a
                // newline plus TextAuto; the gateway's reply is not read, so the logging below
                // does not depend on it.
                HelperStatic.WebApiGet("http://smswbs.ir/tools/urlservice/newsend/?username=" + Uri.EscapeDataString(connectSms.UserName ?? "") + "&password=" + Uri.EscapeDataString(connectSms.Password ?? "") + "&from=" + Uri.EscapeDataString(connectSms.Number ?? "") + "&to=" + Uri.EscapeDataString(toNumber ?? "") + "&message=" + Uri.EscapeDataString(text + "\n" + connectSms.TextAuto));
                SmsSendAuto newSms = null;
                try
                {
                    newSms = new SmsSendAuto
                    {
                        DateTime = DateTime.Now,
                        FromNumber = connectSms.Number,
                        ToNumber = toNumber,
                        Text = text + "\n" + connectSms.TextAuto
                    };
                    // Zero stands for no shop or user, so these properties are left unset instead
                    // of being given 0.
                    if (shopId != 0)
                    {
                        newSms.ShopId = shopId;
                    }
                    if (userId != 0)
                    {
                        newSms.UserId = userId;
                    }
                    _db.SmsSendAuto.Add(newSms);
                    _db.SaveChanges();
                }
                catch (Exception)
                {
                    // The rejected entity is detached so the next SaveChanges does not try it
                    // again, and a copy without ShopId and UserId is saved instead; an exception
                    // there reaches the caller.
                    _db.Entry(newSms).State = EntityState.Detached;
                    _db.SmsSendAuto.Add(new SmsSendAuto
                    {
                        DateTime = DateTime.Now,
                        FromNumber = connectSms.Number,
                        ToNumber = toNumber,
                        Text = text + "\n" + connectSms.TextAuto
                    });
                    _db.SaveChanges();
                }
            }

            // Always an empty string, whether or not a connection was found.
            return "";

        }

        public string SendSmsManual(IList<string> toNumber, string text, int fromNumberId)
        {
            // Matched by id only, without the Active check used in SendSmsAuto; an unknown id
            // sends nothing.
            ConnectionsSms connectSms = _db.ConnectionsSms.FirstOrDefault(c => c.Id == fromNumberId);
            if (connectSms != null)
            {
                // One request per number; the text goes out as given, with no footer and no
                // database record.
                foreach (string phoneNumber in toNumber)
                {
                    HelperStatic.WebApiGet("http://smswbs.ir/tools/urlservice/newsend/?username=" +
                                   Uri.EscapeDataString(connectSms.UserName ?? "") + "&password=" + Uri.EscapeDataString(connectSms.Password ?? "") + "&from=" + Uri.EscapeDataString(connectSms.Number ?? "") +
                                   "&to=" + Uri.EscapeDataString(phoneNumber ?? "") + "&message=" +
                                   Uri.EscapeDataString(text ?? ""));
                }
            }

            return "";
        }

        public IList<string> SendSmsManualConvertNumber(string toUser, bool memberNewsLettersSms, string morePhoneNumbers)
        {
            IList<string> toNumber = new List<string>();
            // Subscriber mobiles are added unchecked, so duplicates among them stay; every later
            // source skips numbers already in the list.
            if (memberNewsLettersSms)
            {
                foreach (MemberNewsLettersSms model in _db.MemberNewsLettersSms.AsNoTracking())
                {
                    toNumber.Add(model.Mobile);
                }
            }
            // morePhoneNumbers must not be null. Empty parts are dropped but nothing is trimmed:
            // "a,,a, b" adds "a" once and " b" with its space.
            foreach (string item in morePhoneNumbers.Split(",", StringSplitOptions.RemoveEmptyEntries))
            {
                if (toNumber.All(c => c != item))
                {
                    toNumber.Add(item);
                }
            }
            // Groups are matched by substring, so one value can name several. The all-users phrase
            // takes precedence and skips both group checks, while the managers and colleagues
            // checks can both apply.
            if (!string.IsNullOrEmpty(toUser))
            {
                //همه
                if (toUser.Contains("همه کاربران"))
                {
                    foreach (User model in _db.User.AsNoTracking())
                    {
                        if (toNumber.All(c => c != model.Mobile))
                        {
                            toNumber.Add(model.Mobile);
                        }
                    }
                }
                else
                {
                    if (toUser.Contains("مدیران"))
                    {
                        // A user counts as a manager if any one of these Administrator flags is
                        // set.
                        foreach (User model in _db.User.AsNoTracking().Where(c => c.Administrator.Developer || c.Administrator.Shop || c.Administrator.Notification || c.Administrator.Product || c.Administrator.Content || c.Administrator.FormMakerGet || c.Administrator.AdminMain || c.Administrator.Admin || c.Administrator.Comment))
                        {
                            if (toNumber.All(c => c != model.Mobile))
                            {
                                toNumber.Add(model.Mobile);
                            }
                        }
                    }
                    if (toUser.Contains("همکاران"))
                    {
                        foreach (User model in _db.User.AsNoTracking().Where(c => c.Colleague))
                        {
                            if (toNumber.All(c => c != model.Mobile))
                            {
                                toNumber.Add(model.Mobile);
                            }
                        }
                    }
                }
            }
            return toNumber.ToArray();
        }

        /// <summary>
        /// Maps a gateway result code string to a Persian description; any unlisted code, null
        /// included, gives an empty string.
        /// </summary>
        private string DescriptionErrorCode(string code)
        {
            string description = "";
            switch (code)
            {
                case "0":
                    description = "اجرا موفق درخواست";
                    break;
                case "1":
                    description = "کاربر شناسایی نشد";
                    break;
                case "2":
                    description = "تعداد شماره ها بیشتر از 60 عدد میباشد";
                    break;
                case "3":
                    description = "خطای ارسال(شرح  در زمان بروز خطا)";
                    break;
                case "4":
                    description = "تعداد پارامترها یکسان نیست";
                    break;
                case "5":
                    description = "شماره ارسال متعلق به شما نیست";
                    break;
                case "-1":
                    description = "شناسه مورد نظر یافت نشد!";
                    break;
            }

            return description;
        }

        /// <summary>
        /// Maps a delivery status from 1 to 6 to a Persian description; any other value gives an
        /// empty string.
        /// </summary>
        public string DesribtionStatusCode(int statusCode)
        {
            string description = "";
            switch (statusCode)
            {
                case 1:
                    description = "در حال ارسال";
                    break;
                case 2:
                    description = "مشکل مخابراتی";
                    break;
                case 3:
                    description = "رسیده به مخابرات";
                    break;
                case 4:
                    description = "رسیده به گوشی";
                    break;
                case 5:
                    description = "نرسیده به گوشی";
                    break;
                case 6:
                    description = "بلک لیست";
                    break;
            }

            return description;
        }
    }
}
