/*
 * Renders a content item's comments as HTML strings and, for users in the "CommentContent" role,
 * clears the IsNew flag on the comments they are shown. ContentComments and ContentCommentsAdmin
 * load the top-level comments and map each one to a ContentCommentsUserModel with its author's
 * details. Each model goes to ProgressComments or ProgressCommentsAdmin, which render it through
 * DisplayComment and recurse through GetCommentChilds to nest the replies. A new-comment form,
 * which differs for signed-in and anonymous visitors, is appended at the end. The injected context
 * and roles service, plus HttpContext for role and user lookups, are the only shared state;
 * FirstComment separately returns the earliest top-level comment as a CommentsModel.
 */
namespace ServiceLayer
{
    using Common;
    using DataLayer;
    using Domain;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.AspNetCore.Http;
    using Models;
    using System.Linq;

    #region Using

    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text.Encodings.Web;
    #endregion

    public class ContentCommentsService : IContentCommentsService
    {
        #region Propgetiry

        /// <summary>
        /// Used for no-tracking reads that feed the rendering and for tracked queries whose IsNew
        /// changes SaveChanges persists.
        /// </summary>
        private readonly DbContextSite _db;

        /// <summary>
        /// Supplies the "CommentContent" role check and the current user id, both resolved from
        /// HttpContext on every call.
        /// </summary>
        private readonly IRolesService _rolesService;
        #endregion

        #region Ctor

        public ContentCommentsService(DbContextSite db, IRolesService rolesService)
        {
            _rolesService = rolesService;
            HelperStatic.CheckArgumentIsNull(_rolesService, nameof(rolesService));

            _db = db;
            #region CheckArgumentIsNull
            HelperStatic.CheckArgumentIsNull(_db, nameof(_db));
            #endregion
        }
        #endregion

        /// <summary>
        /// لیست نظرات  در جدول چیت و بیت
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override string ContentCommentsAdmin(int id)
        {
            // Holds only top-level comments (ParentId null); replies are fetched per node later by
            // GetCommentChilds while rendering.
            IList<ContentComments> commentsCurrent;
            // Role holders see every comment, including those with Show false, and mark new ones
            // as seen; everyone else sees only comments with Show true.
            if (_rolesService.IsUserInRole("CommentContent", HttpContext))
            {

                // The list is read with AsNoTracking for display; the separate tracked query below
                // is needed because SaveChanges persists changes only on tracked entities.
                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == null&&c.ContentId==id).OrderBy(comment => comment.DateTime)
                     .ToList();
                // Only top-level comments are marked here; IsNew on replies is cleared inside
                // GetCommentChilds as each node is rendered.
                foreach (var item in _db.ContentComments.Where(c => c.ParentId == null && c.ContentId == id&&c.IsNew))
                {
                    item.IsNew = false;
                }
                // Saved before any HTML is built, so the flags stay cleared even if rendering
                // later fails.
                _db.SaveChanges();
            }
            else
            {
                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == null && c.ContentId == id && c.Show == true).OrderBy(comment => comment.DateTime)
                     .ToList();
            }

            // The model first takes the name and email stored on the comment; when UserId matches
            // a User row, the account's full name and Mail replace them.
            List<Models.User.ContentCommentsUserModel> comments = new List<Models.User.ContentCommentsUserModel>();
            foreach (var item in commentsCurrent)
            {
                // One query per comment; Include loads Administrator so its ContentSection can be
                // read for admin comments.
                var author = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                Models.User.ContentCommentsUserModel comment = new()
                {
                    Admin = item.Admin, DateTime = item.DateTime, Id = item.Id, Text = item.Text, Show = item.Show, User = item.FName, ContentId = item.ContentId, ParentId = item.ParentId, UserId = item.UserId, Email = item.Email
                };
                if (author != null)
                {

                    // Stays null when the author has no Administrator row; DisplayComment shows
                    // ContentSection only for comments with Admin set.
                    comment.ContentSection = author != null ? author.Administrator?.ContentSection : null;
                    comment.User = author.FName + " " + author.LName;
                    comment.Email = author.Mail;
                }
                comments.Add(comment);
            }
            // The outer ul opened here is closed by whichever form branch below runs.
            string html = "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var item in comments)
            {
                // Each call returns a top-level comment together with its whole reply subtree.
                html += ProgressCommentsAdmin(item);
            }

            // Null for anonymous visitors or an id with no User row, which selects the anonymous
            // form further down.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                // Signed-in form: the name and email inputs are prefilled from the account and
                // disabled, and the values are HTML-encoded because they sit inside single-quoted
                // attributes.
                html += "</ul>" +
                              "<hr class=\"mt-5\">" +
                              "<div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                              "<div class='comment-area'>" +
                              "<input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "'>" +
                              "<input type='email' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)' data-val='true' disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' " +
                              "data-val-regex-pattern='.+@@.+\\..+'>" +
                              "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                              "<div onclick=\"contentAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>" +
                              "<a>ارسال</a>" +
                              "</div>" +
                              "</div>" +
                              "</div>";

                // The result is two HTML pieces joined by "|": the thread with the new-comment
                // area, then the start of a reply form. Callers must split on the first "|"; a
                // "|" in the thread is written as &#124; so it cannot be taken for the separator.
                return html.Replace("|", "&#124;") + "|" + "<div class='wave-comment add-comment'>" +
                       "<input type='text' class='sender-name-input'  disabled='disabled' placeholder='لطفا نام خود را وارد نمایید.' value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "' >" +
                       "<input class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  type='email'  disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' " +
                       "data-val-regex-pattern='.+@@.+\\..+'>" +
                            "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";

            }

            // Anonymous form: empty name and email inputs; the ids sender-Email-input1 here and
            // sender-Email-input2 in the reply fragment give MailNotyError two distinct targets.
            html += "</ul>" +
                          "<hr class=\"mt-5\">" +
                          "<div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                          "<div class='comment-area'>" +
                          "<input  name='name'  type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                          "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                          "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                          "<div onclick=\"contentAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>" +
                          "<a>ارسال</a>" +
                          "</div>" +
                          "</div>" +
                          "</div>";

            // Same two-part result as the signed-in branch, but the reply fragment takes free-text
            // name and email inputs.
            return html.Replace("|", "&#124;") + "|" + "<div class='wave-comment add-comment'>" +
                   "<input type='text' name='name' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                   "<input type='email' name='email' onblur='MailNotyError(\"sender-Email-input2\")' id='sender-Email-input2' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                        "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";
        }

        /// <summary>
        /// لیست نظرات 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override string ContentComments(int id)
        {
            // Loads, marks and maps comments exactly as ContentCommentsAdmin does; it differs in
            // rendering through ProgressComments, adding a heading to the form and returning the
            // thread alone, with no "|" part.
            IList<ContentComments> commentsCurrent;
            if (_rolesService.IsUserInRole("CommentContent", HttpContext))
            {

                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == null&&c.ContentId==id).OrderBy(comment => comment.DateTime)
                     .ToList();
                foreach (var item in _db.ContentComments.Where(c=>c.ParentId==null && c.ContentId==id&&c.IsNew))
                {
                    item.IsNew = false;
                }
                _db.SaveChanges();
            }
            else
            {
                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == null && c.ContentId == id && c.Show == true).OrderBy(comment => comment.DateTime)
                     .ToList();
            }

            List<Models.User.ContentCommentsUserModel> comments = new List<Models.User.ContentCommentsUserModel>();
            foreach (var item in commentsCurrent)
            {
                var author = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                Models.User.ContentCommentsUserModel comment = new()
                {
                    Admin = item.Admin, DateTime = item.DateTime, Id = item.Id, Text = item.Text, Show = item.Show, User = item.FName, ContentId = item.ContentId, ParentId = item.ParentId, UserId = item.UserId, Email = item.Email
                };
                if (author != null)
                {
                    comment.ContentSection = author.Administrator?.ContentSection;
                    comment.User = author.FName + " " + author.LName;
                    comment.Email = author.Mail;
                }
                comments.Add(comment);
            }
            string html = "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var item in comments)
            {
              // Renders each top-level comment with its nested replies.
              html += ProgressComments(item);
            }
            // The same current-user lookup decides between the prefilled, disabled form and the
            // free-text one.
            var  currentUser= _db.User.FirstOrDefault(c => c.Id ==  _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                html += "</ul>" + "<hr class=\"mt-5\">" +
                              "<div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                              "<div class='comment-area'>" +
                              "<h4 class='p-10'>افزودن نظر شما</h4>" +
                              "<input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "'>" +
                              "<input type='email' class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' " +
                              "data-val-regex-pattern='.+@@.+\\..+'>" +
                              "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                              "<div onclick=\"contentAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>" +
                              "<a href='#'>ارسال</a>" +
                              "</div>" +
                              "</div>" +
                              "</div>" ;
            }
            else
            {
                html += "</ul>" +
                             "<hr class=\"mt-5\">" +
                             "<div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                             "<div class='comment-area'>" +
                             "<h4 class='p-10'>افزودن نظر شما</h4>" +
                             "<input  name='name'  type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                             "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                             "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                             "<div onclick=\"contentAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>" +
                             "<a href='#' >ارسال</a>" +
                             "</div>" +
                             "</div>" +
                             "</div>";
            }
            // Returned as is; unlike ContentCommentsAdmin, "|" is not escaped here because there
            // is no separator.
            return html;
        }

        #region Method
        /// <summary>
        /// پیدا کردن بچه های نظر ها
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private List<Models.User.ContentCommentsUserModel> GetCommentChilds(int id)
        {
            // Returns direct replies only (one level); the recursion in ProgressComments walks
            // deeper levels by calling this method again for each child.
            IList<ContentComments> commentsCurrent;
            if (_rolesService.IsUserInRole("CommentContent", HttpContext))
            {
                // Role holders get all replies, hidden ones included, ordered by DateTime; the
                // tracked loop below clears IsNew on the new ones.
                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == id).OrderBy(c => c.DateTime)
                                                   .ToList();
                foreach (var item in _db.ContentComments.Where(c => c.ParentId == id && c.IsNew))
                {
                    item.IsNew = false;
                }
            }
            else
            {
                // Visitors without the role get only replies with Show true.
                commentsCurrent = _db.ContentComments.AsNoTracking().Where(c => c.ParentId == id && c.Show == true).OrderBy(c => c.DateTime)
                                   .ToList();
            }
        
            // Runs in both branches and once per rendered comment; in the non-role branch this
            // method has changed nothing.
            _db.SaveChanges();
           
            // Same mapping as for top-level comments: registered authors override the stored name
            // and email and supply ContentSection.
            List<Models.User.ContentCommentsUserModel> comments = new List<Models.User.ContentCommentsUserModel>();
            foreach (var item in commentsCurrent)
            {
                var author = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                Models.User.ContentCommentsUserModel comment = new()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    ContentId = item.ContentId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email = item.Email
                };
                if (author != null)
                {
                    comment.ContentSection = author.Administrator?.ContentSection;
                    comment.User = author.FName + " " + author.LName;
                    comment.Email = author.Mail;
                }
                comments.Add(comment);
            }
            return comments;
        }
        
        /// <summary>
        /// ساختن یک نظر ها
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private string ProgressComments(Models.User.ContentCommentsUserModel comment)
        {
            // A null comment yields an empty string, so nothing is added to the thread.
            string html = "";
            if (comment != null)
            {
                html += DisplayComment(comment);
                List<Models.User.ContentCommentsUserModel> children = GetCommentChilds(comment.Id);
                if (children.Any())
                {
                    // DisplayComment always ends with "</div></li>"; cutting the last 5 characters
                    // removes "</li>" so the toggle icon and the nested ul go inside the parent's
                    // li. For example, "<li class='7'>…</div></li>" becomes "<li
                    // class='7'>…</div><i …><ul …>", and the "</ul></li>" below closes it again.
                    html = html.Substring(0, html.Length - 5) +
                                             "<i x='1' onclick='commenttoggle(" + comment.Id + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    foreach (var child in children)
                    {
                        // Recursion depth equals the reply nesting depth, and each level runs its
                        // own role check, child query, SaveChanges and per-comment user lookups.
                        html += ProgressComments(child);
                    }
                    html += "</ul></li>";
                }
            }
            return html;
        }

        /// <summary>
        /// Same steps as ProgressComments but recursing into itself; since both use DisplayComment
        /// and GetCommentChilds, the markup they produce is the same.
        /// </summary>
        private string ProgressCommentsAdmin(Models.User.ContentCommentsUserModel comment)
        {
            string html = "";
            if (comment != null)
            {
                html += DisplayComment(comment);
                List<Models.User.ContentCommentsUserModel> children = GetCommentChilds(comment.Id);
                if (children.Any())
                {
                    html = html.Substring(0, html.Length - 5) +
                                             "<i x='1' onclick='commenttoggle(" + comment.Id + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    foreach (var child in children)
                    {
                        html += ProgressCommentsAdmin(child);
                    }
                    html += "</ul></li>";
                }
            }
            return html;
        }
        #endregion

        /// <summary>
        /// پیدا کردن اولین نظر در جدول نظرات
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override CommentsModel FirstComment(int id)
        {
            var model=new CommentsModel();
            // Picks the earliest top-level comment of the content by DateTime, whatever its Show
            // value.
            var contentCommentsDbF = _db.ContentComments.AsNoTracking().OrderBy(comment => comment.DateTime)
                .FirstOrDefault(c => c.ParentId == null && c.ContentId == id);
            if (contentCommentsDbF != null)
            {
                var author= _db.User.Include(c => c.Administrator).FirstOrDefault(c =>
                    c.Id == contentCommentsDbF.UserId);
                model.Text = contentCommentsDbF.Text;
                // The "d" format gives the short date pattern of the current culture.
                model.DateTime = contentCommentsDbF.DateTime.ToString("d");
                // A registered author's full name and Mail take precedence; otherwise the name and
                // email stored on the comment are used.
                if (author != null)
                {
                    model.FName = author.FName + " " + author.LName;
                    model.Email = author.Mail;
                }
                else
                {
                    model.FName = contentCommentsDbF.FName;
                    model.Email = contentCommentsDbF.Email;
                }

                return model;
            }

            // Returns null rather than an empty model when the content has no top-level comment.
            return null;
        }
        
        /// <summary>
        /// نمایش نظر ها
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        public override string DisplayComment(Models.User.ContentCommentsUserModel comment)
        {
            // The li class is the bare comment id, and the markup always ends with "</div></li>",
            // which ProgressComments relies on when nesting replies.
            string text = "<li class='" + comment.Id + "'>";
            // Admin comments get the lightskyblue class and the label "ContentSection (User)"; a
            // null ContentSection renders as nothing before the parenthesis.
            if (comment.Admin)
                text += "<div class='lightskyblue wave-comment comment-" + comment.Id + "'><span class='sender-name'>" + WebUtility.HtmlEncode(comment.ContentSection) + " (" + WebUtility.HtmlEncode(comment.User) + ")</span>";
            else
                text += "<div class='wave-comment comment-" + comment.Id + "'><span class='sender-name'> " + WebUtility.HtmlEncode(comment.User) + "</span>";
            // The text is HTML-encoded first and only then is the two-character sequence
            // backslash-n turned into <br>, so the inserted tag is not escaped. Stored "a\nb"
            // written with a literal backslash becomes "a<br>b", while a real newline character is
            // left untouched.
            text += "<span class='sender-date'>" + HelperStatic.WaveTime(comment.DateTime) + "</span><span class='comment-content'> " + WebUtility.HtmlEncode(comment.Text).Replace("\\n", "<br>") + "</span>";
            // The current user is looked up again for every displayed comment.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                // The name and mail are JavaScriptEncoder-encoded because they land inside
                // JavaScript string literals in the onclick attribute; a null Mail is passed as an
                // empty string.
                text += "<div class='replay' onclick=\"contentAddComment(this,'" + comment.Id + "','" + JavaScriptEncoder.Default.Encode(currentUser.FName + " " + currentUser.LName) + "','" + JavaScriptEncoder.Default.Encode(currentUser.Mail ?? string.Empty) + "');return false;\">پاسخ</div>";
            }
            else
            {
                // Anonymous visitors pass the literal text 'null' for both name and email.
                text += "<div class='replay' onclick=\"contentAddComment(this,'" + comment.Id + "','null','null');return false;\">پاسخ</div>";
            }
            // Delete and visibility controls are emitted only for users in the "CommentContent"
            // role.
            if (_rolesService.IsUserInRole("CommentContent", HttpContext))
            {
                text += "<div href='#' class='Delet' onclick='contentDeleteComent(" + comment.Id + ")'>حذف</div>" +
                          "<center><div id='" + comment.Id + "'>";
                // The toggle reflects the current Show value: the handler is contentShow1 while
                // the comment is shown and contentShow2 while it is hidden.
                text += comment.Show
                    ? "<div href='#' class='Show' onclick='contentShow1(" + comment.Id + ")'> عدم نمایش</div></div></center>"
                    : "<div href='#' class='Show ShowN' onclick='contentShow2(" + comment.Id + ")'>نمایش</div></div></center>";
            }
            // Closes the wave-comment div and the li; ProgressComments strips this final "</li>"
            // when the comment has replies.
            text += "</div>" +
                    "</li>";
            return text;



        }
    }
}
