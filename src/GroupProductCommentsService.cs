/*
 * Builds the HTML for the comment thread of a group product, for both the public page and the
 * moderator view, from `GroupProductComments` rows and the `User` table. A top-level method loads
 * the root comments, either all of them for users in the "CommentProduct" role or only the shown
 * ones for everyone else. It then walks each root depth-first through the recursive builders,
 * which render each node with `DisplayComment` and fetch its children with `GetCommentChilds`. For
 * moderators, every comment loaded this way has its `IsNew` flag cleared as a side effect. The
 * role checks and the current-user lookups all read the shared `HttpContext` field, so it has to
 * be set before any method is called.
 */
using DataLayer;
using Domain;
using Microsoft.EntityFrameworkCore;
using Common;
using Models;
using Models.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer
{
    /// <summary>
    /// Base type for the comment renderer. It holds the request context next to the abstract
    /// rendering and lookup operations.
    /// </summary>
    public abstract class IGroupProductCommentsService
    {
        /// <summary>
        /// Every role check and current-user lookup in the implementation passes this field to the
        /// roles service, so a caller assigns it before calling any method.
        /// </summary>
        public HttpContext HttpContext;

        public abstract String DisplayComment(GroupProductCommentsUserModel comment);
        public abstract CommentsModel FirstComment(int id);

        public abstract string GroupProductComments(int id);

        public abstract string GroupProductCommentsAdmin(int id);
    }

    /// <summary>
    /// Turns stored comments into nested `&lt;ul&gt;`/`&lt;li&gt;` markup and adds the form for
    /// posting a new comment. Each comment costs its own queries for its author, its children and
    /// the current user.
    /// </summary>
    public class GroupProductCommentsService : IGroupProductCommentsService
    {

        private readonly DbContextSite _db;

		private readonly IRolesService _rolesService;

		/// <summary>
		/// Each dependency is passed to `HelperStatic.CheckArgumentIsNull` right after it is
		/// assigned.
		/// </summary>
		public GroupProductCommentsService(DbContextSite db, IRolesService rolesService)
		{
            _rolesService = rolesService;
            HelperStatic.CheckArgumentIsNull(_rolesService, nameof(rolesService));
            _db = db;
			HelperStatic.CheckArgumentIsNull(_db, nameof(_db));
		}

		
        /// <summary>
        /// Same thread markup as `GroupProductComments`, but the result is two parts joined by a
        /// pipe: the thread plus main form, then a reply-form fragment. For example, a thread "a|b"
        /// comes back as "a&amp;#124;b|&lt;div class='wave-comment add-comment'&gt;…".
        /// </summary>
        public override string GroupProductCommentsAdmin(int id)
        {
            IList<GroupProductComments> commentsDb;
            // Moderators see hidden comments too, and opening the thread marks the root comments
            // as seen.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext))
            {
               
                // This read uses `AsNoTracking`, so the rendered list is not affected by the
                // `IsNew` updates that follow.
                commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == null && c.GroupProductId == id).OrderBy(comment => comment.DateTime).ToList();
                // This query is tracked, unlike the one above, so setting `IsNew` here is what
                // `SaveChanges` writes back.
                foreach (var unseenComment in _db.GroupProductComments.Where(c => c.ParentId == null && c.GroupProductId == id && c.IsNew))
                {
                    unseenComment.IsNew = false;
                }

				// This saves only the root-level flags. The children's flags are saved inside
				// `GetCommentChilds` as the recursion reaches them.
				_db.SaveChanges();
			}
            else
            {
                // Other visitors get only top-level comments with `Show` set, oldest first.
                commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == null && c.GroupProductId == id && c.Show == true).OrderBy(comment => comment.DateTime).ToList();
            }
            var commentModels = new List<GroupProductCommentsUserModel>();
            foreach (var item in commentsDb)
            {
                // Includes `Administrator` so `ContentSection` can be read for admin comments
                // without another query.
                var userdb = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                var commentModel = new GroupProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    GroupProductId = item.GroupProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email=item.Email

                };
                // When the comment belongs to a registered user, that user's current name and mail
                // replace the name and email stored on the comment. Guest comments keep their
                // stored values.
                if (userdb != null)
                {
                    commentModel.ContentSection = userdb?.Administrator?.ContentSection;
                    commentModel.User = userdb.FName + " " + userdb.LName;
                    commentModel.Email = userdb.Mail;
                }
                commentModels.Add(commentModel);
            }


            // The `<ul>` opened here is closed by the form markup below, and that markup's last
            // `</div>` also closes this outer `comments` div.
            string comments = "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var comment in commentModels)
            {
                comments += ProgressCommentsAdmin(comment);
            }

            // Looks up the signed-in user by the id the roles service reads from the request. Null
            // means an anonymous visitor or an id with no matching user row.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                // For a known user, the name and email inputs are disabled and prefilled. The
                // values are HTML-encoded because they sit inside single-quoted attributes.
                comments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div><div class='comment-area'>" +
                    "<input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "'>" +
                    "<input type='email' class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                    "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea><div onclick=\"groupProductAddSubmit(this, '0'); return false;\" class='btn btn-primary btn-rounded btn-h-2 btn-v-2 font-weight-bold text-0 comment-send btn btn-success w-50 center'>ارسال</div></div></div>";
                // Prefilled reply template with no send button, returned after the separator so
                // the caller can use it for replies.
                var replyForm = "<div class='wave-comment add-comment'>" +
                    "<input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "' >" +
                    "<input class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  type='email'  disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                    "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";
                // Escaping every pipe in the thread as `&#124;` leaves the inserted pipe as the
                // first one in the result, so a split at the first pipe cleanly separates the
                // thread from the reply template.
                return comments.Replace("|", "&#124;") + "|" + replyForm;

            }
            else
            {
                // Anonymous visitors get editable name and email inputs. The ids
                // `sender-Email-input1` here and `sender-Email-input2` in the reply template let
                // `MailNotyError` tell the two email fields apart.
                comments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div><div class='comment-area'>" +
                    "<input  name='name'  type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                    "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                    "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea><div onclick=\"groupProductAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'><a>ارسال</a></div></div></div>";
                var replyForm = "<div class='wave-comment add-comment'>" +
                    "<input type='text' name='name' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                    "<input type='email' name='email' onblur='MailNotyError(\"sender-Email-input2\")' id='sender-Email-input2' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                    "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";
                return comments.Replace("|", "&#124;") + "|" + replyForm;
            }
        }

        /// <summary>
        /// نمایش نظرات
        /// </summary>
        /// <param name="id">GroupProduct</param>
        /// <returns></returns>
        public override string GroupProductComments(int id)
        {
            IList<GroupProductComments> commentsDb;
            // Same moderator-versus-visitor selection and seen-marking as in
            // `GroupProductCommentsAdmin`.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext))
            {
               
				commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == null && c.GroupProductId == id).OrderBy(comment => comment.DateTime).ToList();
				foreach (var unseenComment in _db.GroupProductComments.Where(c => c.ParentId == null && c.GroupProductId == id && c.IsNew))
				{
					unseenComment.IsNew = false;
				}

				_db.SaveChanges();
			}
            else
            {
                commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == null && c.GroupProductId == id && c.Show == true).OrderBy(comment => comment.DateTime).ToList();
            }
            var commentModels = new List<GroupProductCommentsUserModel>();
            foreach (var item in commentsDb)
            {
                var userdb = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                var comment = new GroupProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    GroupProductId = item.GroupProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email=item.Email

                };
                if (userdb != null)
                {
                    comment.ContentSection = userdb?.Administrator?.ContentSection;
                    comment.User = userdb.FName + " " + userdb.LName;
                    comment.Email = userdb.Mail;
                }
                commentModels.Add(comment);
            }


            // Each root is expanded by `ProgressComments`, which recurses into its replies, so the
            // string grows depth-first in date order at every level.
            string comments = "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var comment in commentModels)
            {
                comments += ProgressComments(comment);
            }

            // The form appended below depends on whether a signed-in user is found. Unlike the
            // admin variant, no reply template is returned.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                comments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div><div class='comment-area'>" +
                    "<input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "'>" +
                    "<input type='email' class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                    "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea><div onclick=\"groupProductAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>ارسال</div></div></div>";
            }
            else
            {
                comments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div><div class='comment-area'>" +
                    "<input  name='name' type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                    "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                    "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea><div onclick=\"groupProductAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>ارسال</div></div></div>";

            }

            // Returns plain HTML with no pipe separator, so callers must not split it.
            return comments;
        }

        /// <summary>
        /// گرفتن فرزندان به صورت بازگشتی
        /// </summary>
        /// <param name="id">ParentId</param>
        /// <returns></returns>

        private List<GroupProductCommentsUserModel> GetCommentChilds(int id)
        {
            // Builds the direct replies of one comment as view models. It is called once per
            // rendered comment by the recursive builders.
            IList<GroupProductComments> commentsDb;
            // Moderators get every reply and have the unseen ones marked as seen. Others get only
            // replies with `Show` set.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext))
            {
             
				// The ordering by `DateTime` keeps replies oldest first within each level.
				commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == id).OrderBy(c => c.DateTime).ToList();
				// Enumerating a tracked query makes the `IsNew` changes visible to `SaveChanges`
				// below.
				foreach (var unseenComment in _db.GroupProductComments.Where(c => c.ParentId == id && c.IsNew))
				{
					unseenComment.IsNew = false;
				}
			}
            else
            {

				commentsDb = _db.GroupProductComments.AsNoTracking().Where(c => c.ParentId == id && c.Show == true).OrderBy(c => c.DateTime).ToList();
			}


			// Runs in both branches. For visitors nothing is tracked as changed, so there is
			// nothing to write.
			_db.SaveChanges();
			var commentModels = new List<GroupProductCommentsUserModel>();
            foreach (var item in commentsDb)
            {
                var userdb = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                var comment = new GroupProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    GroupProductId = item.GroupProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email=item.Email

                };
                if (userdb != null)
                {
                    comment.ContentSection = userdb.Administrator?.ContentSection;
                    comment.User = userdb.FName + " " + userdb.LName;
                    comment.Email = userdb.Mail;
                }

                commentModels.Add(comment);
            }
            // An empty list tells the caller that the comment has no visible replies.
            return commentModels;
        }
        /// <summary>
        /// حلقه نمایش فرزندان نظر
        /// </summary>
        /// <param name="comment">نظر</param>
        /// <returns></returns>
        private string ProgressComments(GroupProductCommentsUserModel comment)
        {
            // A null comment yields an empty string, which adds nothing to the parent's markup.
            string comments = "";
            if (comment != null)
            {
                comments += DisplayComment(comment);

                // Each level of nesting issues its own child query, which makes the recursion
                // depth-first.
                var childs = GetCommentChilds(comment.Id);
                if (childs.Any())
                {
                    // `DisplayComment` always ends with "</div></li>", so cutting the last 5
                    // characters removes only "</li>". This keeps the `<li>` open so the toggle
                    // icon and the nested `<ul>` sit inside it. For id 7, "…</div></li>" becomes
                    // "…</div><i … commenttoggle(7)…><ul …>".
                    comments = comments.Substring(0, comments.Length - 5) + "<i x='1' onclick='commenttoggle(" + comment.Id.ToString() + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    foreach (var child in childs)
                    {
                        comments += ProgressComments(child);
                    }
                    // Closes the nested list and then the `<li>` that was left open above.
                    comments += "</ul></li>";
                }
            }
            return comments;
        }

        /// <summary>
        /// Same recursion as `ProgressComments`, but it recurses into itself, so the admin thread
        /// is built only through this method.
        /// </summary>
        private string ProgressCommentsAdmin(GroupProductCommentsUserModel comment)
        {
            string comments = "";
            if (comment != null)
            {
                comments += DisplayComment(comment);

                var childs = GetCommentChilds(comment.Id);
                if (childs.Any())
                {
                    // Same trim of the trailing "</li>" so the reply list nests inside the parent
                    // item.
                    comments = comments.Substring(0, comments.Length - 5) + "<i x='1' onclick='commenttoggle(" + comment.Id.ToString() + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    foreach (var child in childs)
                    {
                        comments += ProgressCommentsAdmin(child);
                    }
                    comments += "</ul></li>";
                }
            }
            return comments;
        }

        /// <summary>
        /// Returns the earliest top-level comment of the group product, or null when there is none.
        /// Unlike the list methods, it ignores `Show`.
        /// </summary>
        public override CommentsModel FirstComment(int id)
        {
            // `OrderBy` before `FirstOrDefault` makes "first" mean the oldest by `DateTime`.
            var groupProductCommentsDbF =  _db.GroupProductComments.AsNoTracking().OrderBy(comment => comment.DateTime).FirstOrDefault(c => c.ParentId == null && c.GroupProductId==id);
            if (groupProductCommentsDbF != null)
            {
                var author = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == groupProductCommentsDbF.UserId);
                // Format "d" gives the short date pattern of the current culture.
                var firstComment = new CommentsModel()
                {
                    Text = groupProductCommentsDbF.Text,
                    DateTime = groupProductCommentsDbF.DateTime.ToString("d")
                };
                // Prefers the registered author's current name and mail. Otherwise it falls back
                // to the name and email stored on the comment.
                if (author != null)
                {
                    firstComment.FName = author.FName + " " + author.LName;
                    firstComment.Email = author.Mail;
                }
                else
                {
                    firstComment.FName = groupProductCommentsDbF.FName;
                    firstComment.Email = groupProductCommentsDbF.Email;
                }

                return firstComment;
            }
            return null;
        }

        public override string DisplayComment(GroupProductCommentsUserModel comment)
        {
            // The item's class is the comment id. The recursive builders depend on this method
            // ending with "</div></li>".
            string displayComment = "<li class='" + comment.Id.ToString() + "'>";

            // Admin comments get the highlighted class and show the author's `ContentSection` with
            // the name in parentheses. `ContentSection` is null for authors with no
            // `Administrator` row.
            if (comment.Admin)
                displayComment += "<div class='lightskyblue wave-comment comment-" + comment.Id.ToString() + "'><span class='sender-name'>" + WebUtility.HtmlEncode(comment.ContentSection) + " (" + WebUtility.HtmlEncode(comment.User) + ")</span>";
            else
                displayComment += "<div class='wave-comment comment-" + comment.Id.ToString() + "'><span class='sender-name'> " + WebUtility.HtmlEncode(comment.User) + "</span>";
            // The text is HTML-encoded first, then each two-character sequence backslash-n is
            // turned into `<br>`. Real newline characters are left as they are.
            displayComment += "<span class='sender-date'>" + HelperStatic.WaveTime(comment.DateTime) + "</span><span class='comment-content'> " + WebUtility.HtmlEncode(comment.Text).Replace("\\n", "<br>") + "</span>";

            // This lookup repeats for every comment rendered.
            var user = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            // The user's name and mail are JavaScript-encoded because they go inside single-quoted
            // arguments in an inline handler. A missing mail becomes an empty string.
            if (user != null)
                displayComment += "<div class='replay' onclick=\"groupProductaddComment(this,'" + comment.Id.ToString() + "','" + JavaScriptEncoder.Default.Encode(user.FName + " " + user.LName) + "','" + JavaScriptEncoder.Default.Encode(user.Mail ?? string.Empty) + "');return false;\">پاسخ</div>";
            else
                displayComment += "<div class='replay' onclick=\"groupProductaddComment(this,'" + comment.Id.ToString() + "','null','null');return false;\">پاسخ</div>";

            // Only moderators get the delete control and the show/hide toggle.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext))
            {
                // The wrapper `div` with the comment id as its `id` holds the toggle, and the
                // toggle's markup closes it together with `center`.
                displayComment += "<div class='Delet'   onclick='groupProductDeleteComent(" + comment.Id.ToString() + ")'>حذف</div><center><div id='" + comment.Id.ToString() + "'>";
                // A shown comment offers the hide action through `groupProductShow1`. A hidden one
                // offers the show action through `groupProductShow2` and carries the extra `ShowN`
                // class.
                if (comment.Show)
                    displayComment += "<div class='Show' onclick='groupProductShow1(" + comment.Id.ToString() + ")'> عدم نمایش</div></div></center>";
                else
                    displayComment += "<div class='Show ShowN' onclick='groupProductShow2(" + comment.Id.ToString() + ")'>نمایش</div></div></center>";
            }
            // Closes the `wave-comment` div and the item. These last 5 characters, "</li>", are
            // what the recursive builders cut off when a comment has replies.
            displayComment += "</div></li>";
            return displayComment;
        }
    }
}
