/*
 * Drives the SMS, mail and push services against the Outside endpoints, which record each
 * delivery. The tests check both the delivered content and the rows the services log. The helper
 * accounts are active and have fixed credentials. Each test makes unique mobiles, addresses or
 * endpoint ids, so its own records can be picked out of the shared capture lists.
 */
using Domain;

namespace ServiceLayer.Tests;

public class MessagingTests(SiteFixture site) : SiteTest(site)
{
    private ConnectionsSms AddSmsAccount(string number, bool defaultItem)
    {
        // The password contains '&', and the asserted delivery shows TextAuto appended to
        // automatic texts after a newline.
        var account = new ConnectionsSms { Active = true, DefaultItem = defaultItem, Number = number, UserName = "shop", Password = "p&ss", TextAuto = "لغو11" };
        Db.Add(account);
        Db.SaveChanges();
        return account;
    }

    private ConnectionsMail AddMailAccount(string address, bool defaultItem, string textAuto = null)
    {
        var account = new ConnectionsMail { Active = true, DefaultItem = defaultItem, MailAddress = address, Password = "secret", Host = "localhost", Port = Outside.SmtpPort, TextAuto = textAuto };
        Db.Add(account);
        Db.SaveChanges();
        return account;
    }

    [Fact]
    public void AutomaticSmsReachesTheGatewayAndIsRecorded()
    {
        var sms = Get<ISmsMabna>();
        // A default account exists, but naming the other account's number makes the service send
        // with that account's credentials.
        AddSmsAccount("3000" + Random.Shared.Next(1000), true);
        var other = AddSmsAccount("5000" + Random.Shared.Next(1000), false);
        var mobile = NewMobile();

        sms.SendSmsAuto(mobile, "سفارش شما ثبت شد & ارسال شد", 0, 0, other.Number);

        var received = Outside.Sms.Single(c => c.To == mobile);
        // The delivered text is the message, then a newline, then the sending account's TextAuto.
        Assert.Equal(("shop", "p&ss", other.Number, "سفارش شما ثبت شد & ارسال شد\nلغو11"), (received.UserName, received.Password, received.From, received.Message));
        var row = Db.SmsSendAuto.Single(c => c.ToNumber == mobile);
        // The logged text matches the delivered one, and zero user and shop ids are stored as
        // null.
        Assert.Equal((other.Number, received.Message, (int?)null, (int?)null), (row.FromNumber, row.Text, row.UserId, row.ShopId));
        // An unknown sender number sends nothing, so only the first delivery exists.
        sms.SendSmsAuto(mobile, "x", 0, 0, "no-such-number");
        Assert.Single(Outside.Sms, c => c.To == mobile);
    }

    [Fact]
    public void ManualSmsGoesToEachNumberOfTheChosenGroups()
    {
        var sms = Get<ISmsMabna>();
        var account = AddSmsAccount("3100", false);
        var colleague = new User { Mobile = NewMobile(), Colleague = true };
        var manager = new User { Mobile = NewMobile(), Administrator = new Administrator { Shop = true } };
        var member = new MemberNewsLettersSms { Mobile = NewMobile() };
        Db.AddRange(colleague, manager, member);
        Db.SaveChanges();
        var extra = NewMobile();

        // This group string with the true flag brings in colleagues and managers alongside the
        // comma-separated extras. The member's number, which is also passed as an extra, appears
        // only once.
        var numbers = sms.SendSmsManualConvertNumber("همکاران و مدیران", true, extra + "," + member.Mobile);
        Assert.Contains(member.Mobile, numbers);
        Assert.Equal(numbers.Distinct(), numbers);
        // The extra numbers come first, then the manager, then the colleague.
        Assert.Equal([extra, manager.Mobile, colleague.Mobile], numbers.Where(c => c == extra || c == manager.Mobile || c == colleague.Mobile));
        // The other group string yields a count equal to every user plus two more numbers.
        Assert.Equal(Db.User.Count() + 2, sms.SendSmsManualConvertNumber("همه کاربران", true, extra).Count);

        sms.SendSmsManual([extra, colleague.Mobile], "حراج", account.Id);
        // Manual texts arrive unchanged, without the account's TextAuto.
        Assert.Equal(["حراج", "حراج"], Outside.Sms.Where(c => c.To == extra || c.To == colleague.Mobile).Select(c => c.Message));
    }

    [Fact]
    public void AutomaticMailGoesOverStartTlsInTheAccountsTemplateAndIsRecorded()
    {
        var mail = Get<IMail>();
        // The word TextMail inside the account's TextAuto marks where the message body goes.
        AddMailAccount("shop@localhost", true, "<div class=\"mail\">TextMail</div>");
        var to = NewMobile() + "@localhost";

        // "t" reports success. The mail uses the account address as both login and sender and is
        // marked Secure.
        Assert.Equal("t", mail.SendMailAuto(to, "سفارش", "<b>ثبت شد</b>", 7));

        var received = Outside.Mail.Single(c => c.To.Contains(to));
        Assert.Equal(("shop@localhost", "shop@localhost", "سفارش", true), (received.User, received.From, received.Subject, received.Secure));
        // The body replaces the placeholder inside the account's template.
        Assert.Equal("<div class=\"mail\"><b>ثبت شد</b></div>", received.Body.Trim());
        var row = Db.MailSendAuto.Single(c => c.To == to);
        Assert.Equal(("shop@localhost", (int?)7, (int?)null), (row.From, row.UserId, row.ShopId));
        // An unknown sender address returns "f".
        Assert.Equal("f", mail.SendMailAuto(to, "x", "y", 0, 0, "unknown@localhost"));
    }

    [Fact]
    public void ManualMailSkipsABlankExtraListAndReachesEveryMember()
    {
        var mail = Get<IMail>();
        var account = AddMailAccount("news@localhost", false);
        var reader = new MemberNewsLettersMail { Mail = NewMobile() + "@localhost" };
        var colleague = new User { Mobile = NewMobile(), Mail = NewMobile() + "@localhost", Colleague = true };
        Db.AddRange(reader, colleague);
        Db.SaveChanges();

        // An empty extra list adds no blank address. The group string and flag bring in the
        // newsletter reader and then the colleague.
        var addresses = mail.SendMailSendManualConvertMail("همکاران", true, "");
        Assert.DoesNotContain("", addresses);
        Assert.Equal([reader.Mail, colleague.Mail], addresses.Where(c => c == reader.Mail || c == colleague.Mail));

        // After "t", every chosen address is checked to have received a mail with this subject.
        Assert.Equal("t", mail.SendMailSendManual(addresses, "خبرنامه", "<p>سلام</p>", account.Id));
        Assert.All(addresses, c => Assert.Contains(Outside.Mail, m => m.To.Contains(c) && m.Subject == "خبرنامه"));
    }

    [Fact]
    public void PushGoesToTheUsersBrowsersAndToTheNamedGroups()
    {
        var push = Get<INotificationPwa>();
        // Subscribe registers an endpoint with Outside under the given id. It stores the
        // subscription as a guest row, or as a row tied to the user, who is saved along with it.
        string Subscribe(User user, string id)
        {
            var (endpoint, p256dh, auth) = Outside.Subscribe(id);
            if (user == null)
                Db.Add(new BrowserNotifications { Endpoint = endpoint, P256dh = p256dh, Auth = auth });
            else
                Db.Add(new UserBrowserNotifications { User = user, Endpoint = endpoint, P256dh = p256dh, Auth = auth });
            Db.SaveChanges();
            return id;
        }
        var run = Guid.NewGuid().ToString("N")[..8];
        var manager = Subscribe(new User { Mobile = NewMobile(), Active = true, Administrator = new Administrator { Content = true } }, run + "-manager");
        var colleague = Subscribe(new User { Mobile = NewMobile(), Active = true, Colleague = true }, run + "-colleague");
        var inactive = Subscribe(new User { Mobile = NewMobile(), Active = false, Administrator = new Administrator { Admin = true } }, run + "-inactive");
        var guest = Subscribe(null, run + "-guest");
        // Received counts this run's earlier pushes, runs the send, and returns only the new
        // endpoints in sorted order. Skip relies on Outside.Push keeping the order of delivery.
        string[] Received(Action send)
        {
            var before = Outside.Push.Count(c => c.Endpoint.StartsWith(run));
            send();
            return [.. Outside.Push.Where(c => c.Endpoint.StartsWith(run)).Skip(before).Select(c => c.Endpoint).Order()];
        }

        // The stored endpoint ends with the id, which is how the colleague's user id is found.
        var userId = Db.UserBrowserNotifications.Single(c => c.Endpoint.EndsWith(colleague)).UserId;
        Assert.Equal([colleague], Received(() => Assert.True(push.SendUserId(userId, "t", "x", "/i.png", "/", "", "b", "/b"))));
        // Each group string reaches only the matching browsers: the manager, then the colleague
        // and the guest, then all three.
        Assert.Equal([manager], Received(() => push.SendManual("مدیران", "t", "x", "/i.png", "/", "", "b", "/b")));
        Assert.Equal([colleague, guest], Received(() => push.SendManual("همکاران و مهمانان", "t", "x", "/i.png", "/", "", "b", "/b")));
        Assert.Equal(new[] { colleague, guest, manager }.Order(), Received(() => push.SendManual("همه", "t", "x", "/i.png", "/", "", "b", "/b")));
        // The inactive user's browser never receives a push, even though that user is an
        // administrator.
        Assert.DoesNotContain(Outside.Push, c => c.Endpoint == inactive);
        // Every push carries an Authorization header using the WebPush scheme.
        Assert.All(Outside.Push, c => Assert.StartsWith("WebPush ", c.Authorization));
    }
}
