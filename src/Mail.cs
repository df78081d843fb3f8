/*
 * Sends HTML mail over SMTP using account settings stored in the ConnectionsMail table, and builds
 * recipient lists. SendMailAuto picks an active account, either the default one or the one whose
 * address matches fromMail, and can wrap the text in that account's template. It sends one message
 * and writes a MailSendAuto row, and it also writes a row and a log entry when an exception is
 * caught. SendMailSendManual sends the same message to every address through one account chosen by
 * id. SendMailSendManualConvertMail gathers addresses from newsletter members, a comma-separated
 * string and user groups, and the result can be fed to SendMailSendManual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Text;
using Common;
using Domain;
using Microsoft.EntityFrameworkCore;
using ServiceLayer;

namespace ServiceLayer
{
    public class Mail : IMail
    {
        private readonly DataLayer.DbContextSite _db;
        private readonly IHelperFile _helperFile;

        /// <summary>
        /// helperFile is assigned and checked before db; each is passed to
        /// HelperStatic.CheckArgumentIsNull with its parameter name.
        /// </summary>
        public Mail(DataLayer.DbContextSite db, IHelperFile helperFile)
        {
            _helperFile = helperFile;
            HelperStatic.CheckArgumentIsNull(_helperFile, "helperFile");

            _db = db;
            HelperStatic.CheckArgumentIsNull(_db, "db");
        }

        //*******************
        public string SendMailAuto(string toMail, string title, string text, int userId = 0, int shopId = 0, string fromMail = "")
        //*******************
        {
            //**ارسال ایمیل از پست الکترونیکی پیش فرض - از بین تنظیم های ارسال ایمیل
            var connectionsMail = _db.ConnectionsMail.FirstOrDefault(c => c.Active && c.DefaultItem);
            // The default-account query runs before this try, so an exception from it reaches the
            // caller instead of the catch block.
            try
            {
                //**ارسال ایمیل از پست الکترونیکی بر حسب مقدار ورودی که اگر صفر نباشد از تنظیمات ارسال ایمیل با ایمیل منتخب خوانده می شود
                if (fromMail != "")
                {
                    // A non-empty fromMail replaces the default account even when no active
                    // account has that address; connectionsMail is then null and the method
                    // returns "f" without sending or recording.
                    connectionsMail = _db.ConnectionsMail.FirstOrDefault(c => c.Active && c.MailAddress == fromMail);
                }

                if (connectionsMail != null)
                {
                    //**متن اتوماتیک دار تنظیمات ارسال ایمیل
                    if (!string.IsNullOrEmpty(connectionsMail.TextAuto) && connectionsMail.TextAuto.Contains("TextMail"))
                    {
                        // Only the literal placeholder "TextMail" in the template is replaced. The
                        // wrapped text is what gets sent and what is stored in the MailSendAuto
                        // row.
                        text = connectionsMail.TextAuto.Replace("TextMail", text);
                    }

                    //**SmtpClient: دسترس شبکه
                    using var smtp = new SmtpClient();
                    // Credentials come from the stored address and password, and SSL is switched
                    // on for every account.
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new NetworkCredential(connectionsMail.MailAddress, connectionsMail.Password);
                    smtp.Port = connectionsMail.Port;
                    smtp.Host = connectionsMail.Host;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = true;

                    //***************
                    using var mailMessage = new MailMessage(connectionsMail.MailAddress, toMail)//فرستنده و گیرنده
                    {
                        Subject = title,
                        Body = text,
                        IsBodyHtml = true,
                        Priority = MailPriority.High,
                        BodyEncoding = Encoding.UTF8
                    };

                    //***************
                    smtp.Send(mailMessage);//ارسال ایمیل 

                    //**ثبت ایمیل های خودکاری که ارسال می شوند در سرور
                    var model = new MailSendAuto { DateTime = DateTimeOffset.Now, From = connectionsMail.MailAddress, To = toMail, Text = text };
                    // Zero means no id was given, so ShopId and UserId keep their defaults. For
                    // example, shopId 0 and userId 7 set only UserId.
                    if (shopId != 0)
                    {
                        model.ShopId = shopId;
                    }
                    if (userId != 0)
                    {
                        model.UserId = userId;
                    }
                    _db.MailSendAuto.Add(model);
                    // This row is written only after smtp.Send returns.
                    _db.SaveChanges();

                    // "t" and "f" are the method's only results.
                    return "t";
                }
                return "f";
            }
            catch (Exception e)
            {
                //**ثبت ایمیل های خودکاری که ارسال می شوند در سرور
                var model = new MailSendAuto { DateTime = DateTimeOffset.Now, From = connectionsMail?.MailAddress, To = toMail, Text = text };
                // The failure row has the same fields as the success row. connectionsMail can be
                // null here, which is why From uses ?. above.
                if (shopId != 0)
                {
                    model.ShopId = shopId;
                }
                if (userId != 0)
                {
                    model.UserId = userId;
                }
                _db.MailSendAuto.Add(model);
                _db.SaveChanges();

                // The log joins the error message, recipient, title, body and both ids with
                // "</br>" separators and writes them to ~/mail.txt.
                _helperFile.Log("send mail       ****" + e.Message + "</br>" + toMail + "</br>" + title + "</br>" + text + "</br> shopId:" + shopId.ToString() + "</br> userId:" + userId.ToString() + "</br>", "~/mail.txt");
                return "f";
            }
        }

        //*******************
        public string SendMailSendManual(IList<string> mailTo, string title, string text, int fromMailId)
        //*******************
        {
            try
            {
                // The account is chosen by id alone; unlike SendMailAuto, there is no Active
                // check.
                var connectionsMail = _db.ConnectionsMail.FirstOrDefault(c => c.Id == fromMailId);
                if (connectionsMail != null)
                {
                    //**SmtpClient: دسترس شبکه
                    using var smtp = new SmtpClient
                    {
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(connectionsMail.MailAddress, connectionsMail.Password),
                        Port = connectionsMail.Port,
                        Host = connectionsMail.Host,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        EnableSsl = true
                    };

                    // One SmtpClient serves all recipients, and each recipient gets a separate
                    // message. An exception on one address stops the loop, so earlier addresses
                    // have already been sent when the method returns "f".
                    foreach (var item in mailTo)
                    {
                        //***************
                        using var mailMessage = new MailMessage(connectionsMail.MailAddress, item)//فرستنده و گیرنده
                        {
                            Subject = title,
                            Body = text,
                            IsBodyHtml = true,
                            Priority = MailPriority.High,
                            BodyEncoding = Encoding.UTF8
                        };

                        //***************
                        smtp.Send(mailMessage);//ارسال ایمیل 
                    }
                }

                // Returns "t" whenever the account exists, so an empty mailTo list still gives
                // "t".
                return connectionsMail != null ? "t" : "f";
            }
            catch (Exception e)
            {
                // The recipients are logged as one comma-joined string.
                _helperFile.Log("send mail       ****" + e.Message + "</br>" + string.Join(",", mailTo) + "</br>" + title + "</br>" + text + "</br></br>", "~/mail.txt");
                return "f";
            }
        }

        //***تبدیل لیست توزیع ایمیل ها به لیست ایمیل
        public IList<string> SendMailSendManualConvertMail(string toUser, bool memberNewsLettersMail, string moreMail)
        {
            // Addresses accumulate in order: newsletter members first, then moreMail, then users.
            IList<string> addresses = new List<string>();

            //****اگر عضو های خبرنامه انتخاب شده باشند همگی به لیست ایمیل ها اضافه می شوند
            if (memberNewsLettersMail)
            {
                // Newsletter addresses are added without a duplicate check, so repeated member
                // addresses stay in the list.
                foreach (var item in _db.MemberNewsLettersMail.AsNoTracking())
                {
                    addresses.Add(item.Mail);
                }
            }

            //****اضافه کردن ایمیل های وارد شده جدید
            var moreMailSplit = moreMail.Split(",", StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in moreMailSplit)
            {
                // Each All call scans the whole list, so the duplicate check is a linear search
                // per address.
                if (addresses.All(c => c != item))
                {
                    addresses.Add(item);
                }
            }

            //****اضافه کردن ایمیل های کاربران
            if (!string.IsNullOrEmpty(toUser))
            {
                // The toUser tokens are matched with Contains. When the first token is present,
                // the two group checks in the else branch are skipped.
                if (toUser.Contains("همه کاربران"))
                {
                    foreach (var item in _db.User.AsNoTracking().Where(c => c.Mail != null && c.Mail != ""))
                    {
                        if (addresses.All(c => c != item.Mail))
                        {
                            addresses.Add(item.Mail);
                        }
                    }
                }
                else
                {
                    if (toUser.Contains("مدیران"))
                    {
                        // Selects users who have a non-empty Mail and at least one of the listed
                        // Administrator flags.
                        foreach (var item in _db.User.AsNoTracking().Where(c => c.Mail != null && c.Mail != "" && (c.Administrator.Notification || c.Administrator.Developer || c.Administrator.Shop || c.Administrator.Product || c.Administrator.Content || c.Administrator.FormMakerGet || c.Administrator.AdminMain || c.Administrator.Admin || c.Administrator.Comment)))
                        {
                            if (addresses.All(c => c != item.Mail))
                            {
                                addresses.Add(item.Mail);
                            }
                        }
                    }
                    // This check is independent of the one above, so both groups are added when
                    // toUser contains both tokens.
                    if (toUser.Contains("همکاران"))
                    {
                        foreach (var item in _db.User.AsNoTracking().Where(c => c.Mail != null && c.Mail != "" && c.Colleague))
                        {
                            if (addresses.All(c => c != item.Mail))
                            {
                                addresses.Add(item.Mail);
                            }
                        }
                    }
                }
            }

            // The list is returned as a fixed-size array, so a caller that calls Add on the
            // returned IList gets NotSupportedException.
            return addresses.ToArray();
        }

    }
}
