/*
 * Sends web push notifications to browser subscriptions stored in the database, signing each push
 * with the VAPID subject and key pair read from GlobalVariables. Both sending methods build one
 * SendNotificationModel from their arguments, serialize it to compact JSON, and push it to each
 * matched subscription through a single WebPushClient, one subscription at a time. SendUserId
 * targets the UserBrowserNotifications rows of one user. SendManual picks recipient sets by
 * finding keywords inside the toUser text, drawing on user-linked rows and the separate
 * BrowserNotifications rows. Failures on individual subscriptions are swallowed so the loops
 * continue, and both methods return true whatever happens.
 */
using System;
using System.Linq;
using Common;
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Models;
using Newtonsoft.Json;
using NuGet.Protocol;
using WebPush;

#pragma warning disable SYSLIB0014

namespace ServiceLayer;

public class NotificationPwa : INotificationPwa
{
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Source of both subscription sets, queried fresh on every send call.
    /// </summary>
    private readonly DbContextSite _db;

    public NotificationPwa(DbContextSite db, IConfiguration configuration)
    {
        _db = db;
        HelperStatic.CheckArgumentIsNull(_db, "db");
        _configuration = configuration;
        HelperStatic.CheckArgumentIsNull(_configuration, "configuration");
    }

    /// <summary>
    /// Filters on UserId alone, so unlike SendManual it does not require the user to be active and
    /// it does not use AsNoTracking. A user with no saved subscriptions gets no push, and the
    /// method still returns true.
    /// </summary>
    public bool SendUserId(int userId, string title, string text, string icon, string url, string image, string textbtn,
        string urlbtn)
    {
        var subject = GlobalVariables.VAPID_Subject;
        var publicKey = GlobalVariables.VAPID_PublicKey;
        var privateKey = GlobalVariables.VAPID_PrivateKey;
        var notification = new SendNotificationModel
        {
            title = title,
            text = text,
            icon = icon,
            url = url,
            image = image,
            textbtn = textbtn,
            urlbtn = urlbtn
        };
        // One VapidDetails and one client serve every subscription in the loop.
        var vapidDetails = new VapidDetails(subject, publicKey, privateKey);
        var pushClient = new WebPushClient();
        foreach (var item in _db.UserBrowserNotifications.Where(c => c.UserId == userId))
        {
            var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
            // An exception from one endpoint, for example an error response from the push service,
            // is ignored so the remaining subscriptions still receive the message.
            try
            {
                // The call is synchronous, so pushes go out one after another while the database
                // query is still being enumerated.
                pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
            }
            catch (Exception )
            {
            }
        }

        // The result does not reflect whether any push was delivered.
        return true;
    }

    /// <summary>
    /// toUser is matched by substring rather than equality, so one string can carry several
    /// keywords. A null or empty toUser sends nothing and still returns true.
    /// </summary>
    public bool SendManual(string toUser, string title, string text, string icon, string url, string image,
        string textbtn, string urlbtn)
    {
        var subject = GlobalVariables.VAPID_Subject;
        var publicKey = GlobalVariables.VAPID_PublicKey;
        var privateKey = GlobalVariables.VAPID_PrivateKey;
        var notification = new SendNotificationModel
        {
            title = title,
            text = text,
            icon = icon,
            url = url,
            image = image,
            textbtn = textbtn,
            urlbtn = urlbtn
        };
        var vapidDetails = new VapidDetails(subject, publicKey, privateKey);
        var pushClient = new WebPushClient();
        if (!string.IsNullOrEmpty(toUser))
        {
            // This keyword overrides all others: it pushes to every active user's subscriptions
            // and to every row of BrowserNotifications, and the group checks in the else branch
            // are skipped.
            if (toUser.Contains("همه"))
            {
                foreach (var item in _db.UserBrowserNotifications.AsNoTracking().Where(c => c.User.Active))
                {
                    var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                    try
                    {
                        pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                    }
                    catch (Exception )
                    {
                    }
                }

                // BrowserNotifications rows are not linked to a user here, so no active filter
                // applies.
                foreach (var item in _db.BrowserNotifications.AsNoTracking())
                {
                    var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                    try
                    {
                        pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                    }
                    catch (Exception )
                    {
                    }
                }
            }
            else
            {
                // The checks below are independent ifs, not else-ifs, so several can match. For
                // example, a toUser holding both this keyword and the one tested before the
                // administrator query makes an active administrator receive the same push twice,
                // once from each loop.
                if (toUser.Contains("فقط کاربران"))
                {
                    foreach (var item in _db.UserBrowserNotifications.AsNoTracking().Where(c => c.User.Active))
                    {
                        var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                        try
                        {
                            pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                        }
                        catch (Exception )
                        {
                        }
                    }
                }

                if (toUser.Contains("مدیران"))
                {
                    // A user qualifies when active and at least one of the nine Administrator
                    // flags is set. An active user whose only flag is Comment is included, while
                    // an inactive user with every flag set is not.
                    foreach (var item in _db.UserBrowserNotifications.AsNoTracking().Where(c =>
                                 (c.User.Active && c.User.Administrator.Notification) ||
                                 (c.User.Active && c.User.Administrator.Developer) ||
                                 (c.User.Active && c.User.Administrator.Shop) ||
                                 (c.User.Active && c.User.Administrator.Product) ||
                                 (c.User.Active && c.User.Administrator.Content) ||
                                 (c.User.Active && c.User.Administrator.FormMakerGet) ||
                                 (c.User.Active && c.User.Administrator.AdminMain) ||
                                 (c.User.Active && c.User.Administrator.Admin) ||
                                 (c.User.Active && c.User.Administrator.Comment)))
                    {
                        var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                        try
                        {
                            pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                        }
                        catch (Exception )
                        {
                        }
                    }
                }

                if (toUser.Contains("همکاران"))
                {
                    // Active users with Colleague set; the next block takes the active users with
                    // Colleague false, so together the two cover all active users.
                    foreach (var item in _db.UserBrowserNotifications
                                 .AsNoTracking().Where(c => (c.User.Colleague && c.User.Active)))
                    {
                        var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                        try
                        {
                            pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                
                if (toUser.Contains("غیر همکار"))
                {
                    foreach (var item in _db.UserBrowserNotifications
                                 .AsNoTracking().Where(c => (c.User.Colleague == false && c.User.Active)))
                    {
                        var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                        try
                        {
                            pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                if (toUser.Contains("مهمانان"))
                {
                    // Same unfiltered BrowserNotifications set that the first keyword reaches.
                    foreach (var item in _db.BrowserNotifications
                                 .AsNoTracking())
                    {
                        var subscription = new PushSubscription(item.Endpoint, item.P256dh, item.Auth);
                        try
                        {
                            pushClient.SendNotification(subscription, notification.ToJson(Formatting.None), vapidDetails);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        // Also reached when toUser matched no keyword, in which case nothing was sent.
        return true;
    }
}
