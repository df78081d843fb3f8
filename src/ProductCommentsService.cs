/*
 * Builds the HTML for a product's comment thread, and returns the oldest top-level comment as a
 * model, using the ProductComments and User tables. ProductComments and ProductCommentsAdmin load
 * a product's top-level comments and turn each into a ProductCommentsUserModel with the author's
 * account data. They pass these to ProgressComments or ProgressCommentsAdmin, which render each
 * item with DisplayComment and recurse through GetCommentChilds for replies. Users who pass the
 * CommentProduct role check also see hidden comments and moderator controls, and reading a level
 * of the thread clears IsNew on it and saves. The thread ends with a new-comment form that is
 * prefilled and disabled for a signed-in user, or editable for a guest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataLayer;
using Domain;
using Common;
using Models;
using Models.User;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Net;
using System.Text.Encodings.Web;

namespace ServiceLayer
{
    public class ProductCommentsService : IProductCommentsService
    {
        /// <summary>
        /// Serves two kinds of reads: untracked queries for display, and tracked queries whose
        /// IsNew changes are written by SaveChanges.
        /// </summary>
        private readonly DbContextSite _db;
        /// <summary>
        /// Supplies both the moderator check and the current user's id; every method that varies by
        /// viewer gets those answers from here using HttpContext.
        /// </summary>
        private readonly IRolesService _rolesService;
        public ProductCommentsService(DbContextSite db, IRolesService rolesService)
        {
            _rolesService = rolesService;
            HelperStatic.CheckArgumentIsNull(_rolesService, "rolesService");
            _db = db;
            HelperStatic.CheckArgumentIsNull(_db, "_db");
        }

        /// <summary>
        /// Returns the thread and a reply-form template as one "|"-joined string, while
        /// ProductComments returns the thread alone. The querying, seen-marking and model mapping
        /// repeat ProductComments step for step; only the renderer (ProgressCommentsAdmin) and the
        /// extra template differ.
        /// </summary>
        public override string ProductCommentsAdmin(int id)
        {
            IList<ProductComments> productCommentsDb;
          
            // Moderators get every top-level comment of the product, hidden or not; everyone else
            // gets only those with Show true. Both lists are ordered oldest first by DateTime.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext, 0))
            {
                // The displayed list is read untracked. The separate tracked query below is
                // needed so that clearing IsNew can be saved. This only covers top-level comments
                // of this product; replies are cleared in GetCommentChilds.
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == null && c.ProductId == id).OrderBy(comment => comment.DateTime).ToList();
                // Setting IsNew on entities from this tracked query marks them modified, and the
                // SaveChanges after the loop writes them. Only the moderator branch runs this, so
                // only a moderator viewing the thread marks its top-level comments as seen.
                foreach (var unseenComment in _db.ProductComments.Where(c => c.ParentId == null && c.ProductId == id && c.IsNew))
                {
                    unseenComment.IsNew = false;
                }
                _db.SaveChanges();
            }
            else
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == null && c.ProductId == id && c.Show == true).OrderBy(comment => comment.DateTime).ToList();

            // Each model starts with the name and e-mail stored on the comment row itself. A
            // comment whose UserId matches no User row keeps those values.
            List<ProductCommentsUserModel> commentsUsersDb = new List<ProductCommentsUserModel>();
            foreach (var item in productCommentsDb)
            {
                // This is one database query per comment. Administrator is included so that its
                // ContentSection can be copied; for example, 20 top-level comments mean 20 lookups
                // here, before any replies are loaded.
                var user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                ProductCommentsUserModel commentModel = new ProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    ProductId = item.ProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email = item.Email,
                };
                if (user != null)
                {
                    // ContentSection stays null for a user without an Administrator row.
                    // DisplayComment shows it only when the comment's Admin flag is set.
                    commentModel.ContentSection = user?.Administrator?.ContentSection;
                    // For registered authors, the account's first and last name and account e-mail
                    // override what was stored on the comment.
                    commentModel.User = user.FName + " " + user.LName;
                    commentModel.Email= user.Mail;
                }
                commentsUsersDb.Add(commentModel);
            }
            // The opening ul stays open while items are appended. Whichever form is appended below
            // closes it with "</ul>" and ends with the closing tags of the comment-area and
            // comments divs.
            var allComments= "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var commentsUser in commentsUsersDb)
            {
                allComments += ProgressCommentsAdmin(commentsUser);
            }
            // The id from the role service is matched against User. If no row matches, as for a
            // guest, control falls through to the editable guest forms.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                // The account name and e-mail are HTML-encoded into single-quoted value
                // attributes, and both inputs are disabled, so the form shows the signed-in
                // account's data. The send button calls productAddSubmit with '0' as its second
                // argument.
                allComments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                               "<div class='comment-area'><input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='"+ WebUtility.HtmlEncode(currentUser.FName +" "+ currentUser.LName)  + "'><input type='email' class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                               "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                               "<div onclick=\"productAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>ارسال</div></div></div>";
                var adddiv="<div class='wave-comment add-comment'><input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "' ><input class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  type='email'  disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                           "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";
                // The result is two fragments joined by "|". The first is the thread plus the
                // new-comment form. The second is the reply form template for a signed-in user.
                // Any caller must split on the first separator, not on the last; a "|" in the
                // thread is written as &#124;.
                return allComments.Replace("|", "&#124;") + "|" + adddiv;


            }
            // Guest form: name and e-mail are editable, and the e-mail input carries id
            // sender-Email-input1, which its onblur handler passes to MailNotyError.
            allComments+= "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                          "<div class='comment-area'><input  name='name'  type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                          "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                          "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                          "<div onclick=\"productAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'><a>ارسال</a></div></div></div>";
            // The guest reply template uses id sender-Email-input2. This keeps it apart from the
            // main form's input when both are on the page.
            var addDiv = "<div class='wave-comment add-comment'><input type='text' name='name' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                         "<input type='email' name='email' onblur='MailNotyError(\"sender-Email-input2\")' id='sender-Email-input2' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                         "<textarea class='comment-input' contenteditable='true' tabindex='0' role='textbox' aria-multiline='true' placeholder='لطفا نظر خود را بنویسید!'></textarea>";
                        

            // This is the anonymous counterpart of the signed-in return above. The reply template here
            // has editable name and e-mail fields and uses a different input id from the main
            // form.
            return allComments.Replace("|", "&#124;")+"|"+addDiv ;
        }
        /// <summary>
        /// Same query choice, seen-marking and mapping as ProductCommentsAdmin, but rendered with
        /// ProgressComments and returned as one HTML string with no "|" separator.
        /// </summary>
        public override string ProductComments(int id)
        {
            IList<ProductComments> productCommentsDb;
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext, 0))
            {
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == null && c.ProductId == id).OrderBy(comment => comment.DateTime).ToList();
                foreach (var unseenComment in _db.ProductComments.Where(c => c.ParentId == null&&c.ProductId==id && c.IsNew))
                {
                    unseenComment.IsNew = false;
                }
                _db.SaveChanges();
            }
            else
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == null && c.ProductId == id&&c.Show==true).OrderBy(comment => comment.DateTime).ToList();

            List<ProductCommentsUserModel> commentsUsersDb=new List<ProductCommentsUserModel>();
            foreach (var item in productCommentsDb)
            {
                var user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                ProductCommentsUserModel commentModel = new ProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    ProductId = item.ProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email = item.Email,

                };
                if (user != null)
                {
                    commentModel.ContentSection =user?.Administrator?.ContentSection;
                    commentModel.User = user.FName + " " + user.LName;
                    commentModel.Email = user.Mail;
                }
                commentsUsersDb.Add(commentModel);
            }
            var allComments = "<div class='comments'><ul class='comment-wave parent'>";
            foreach (var commentsUser in commentsUsersDb)
            {
                allComments += ProgressComments(commentsUser);
            }
            // A signed-in viewer gets the locked form below; no match means the guest form at the
            // end.
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            if (currentUser != null)
            {
                allComments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                               "<div class='comment-area'><input type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.' disabled='disabled'  value='" + WebUtility.HtmlEncode(currentUser.FName + " " + currentUser.LName) + "'><input type='email' class='sender-Email-input'  placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'  data-val='true'  disabled='disabled' value='" + WebUtility.HtmlEncode(currentUser.Mail) + "' data-val-regex-pattern='.+@@.+\\..+'>" +
                               "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                               "<div onclick=\"productAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>ارسال</div></div></div>";
                // Unlike the admin variant, the signed-in result carries no reply-form template.
                return allComments;
            }

            // The += both completes the guest markup and returns it.
            return allComments += "</ul><hr class=\"mt-5\"><div class=\"font-weight-bold text-3 mb-3\">نظر خود را بنویسید</div>" +
                                 "<div class='comment-area'><input  name='name'  type='text' class='sender-name-input' placeholder='لطفا نام خود را وارد نمایید.'>" +
                                 "<input type='email'  name='email'  onblur='MailNotyError(\"sender-Email-input1\")' id='sender-Email-input1' class='sender-Email-input' placeholder='لطفا ایمیل خود را وارد نمایید(به عموم نمایش داده نخواهد شد)'>" +
                                 "<textarea class='comment-input send' placeholder='لطفا نظر خود را بنویسید!'></textarea>" +
                                 "<div onclick=\"productAddSubmit(this, '0'); return false;\" class='comment-send btn btn-success w-50 center'>ارسال</div></div></div>";
        }

        /// <summary>
        /// Loads the direct replies of comment id, oldest first, and maps them like top-level
        /// comments. Moderators also get hidden replies, and IsNew is cleared at this level. The
        /// progress methods call this once per rendered comment, so each nesting level is marked
        /// seen as it is rendered.
        /// </summary>
        List<ProductCommentsUserModel> GetCommentChilds(int id)
        {
            IList<ProductComments> productCommentsDb;

            if (_rolesService.IsUserInRole("CommentProduct", HttpContext, 0))
            {
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == id).OrderBy(c => c.DateTime).ToList();
                foreach (var unseenComment in _db.ProductComments.Where(c => c.ParentId == id && c.IsNew))
                {
                    unseenComment.IsNew = false;
                }

            }
            else
                productCommentsDb = _db.ProductComments.AsNoTracking().Where(c => c.ParentId == id && c.Show == true).OrderBy(c => c.DateTime).ToList();
            // Runs on both branches. On the non-moderator branch, this method itself has changed
            // no tracked entity.
            _db.SaveChanges();
            List<ProductCommentsUserModel> children = new List<ProductCommentsUserModel>();
            foreach (var item in productCommentsDb)
            {
                var user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == item.UserId);
                ProductCommentsUserModel commentModel = new ProductCommentsUserModel()
                {
                    Admin = item.Admin,
                    DateTime = item.DateTime,
                    Id = item.Id,
                    Text = item.Text,
                    Show = item.Show,
                    User = item.FName,
                    ProductId = item.ProductId,
                    ParentId = item.ParentId,
                    UserId = item.UserId,
                    Email = item.Email,
                };
                if (user != null)
                {
                    // user is known to be non-null here; only Administrator may be missing.
                    commentModel.ContentSection = user.Administrator?.ContentSection;
                    commentModel.User = user.FName + " " + user.LName;
                    commentModel.Email = user.Mail;
                }

                children.Add(commentModel);
            }
            return children;
        }
        /// <summary>
        /// Renders depth-first: the comment's item, then its replies recursively inside a nested
        /// list. Example: comment 7 with one reply 9 gives "&lt;li class='7'&gt;…&lt;/div&gt;",
        /// then the toggle icon, then "&lt;ul …&gt;&lt;li
        /// class='9'&gt;…&lt;/li&gt;&lt;/ul&gt;&lt;/li&gt;". A null comment yields an empty string.
        /// </summary>
        string ProgressComments(ProductCommentsUserModel comment)
        {
            var text = "";
            if (comment != null)
            {
                text += DisplayComment(comment);


                // Every rendered comment triggers a reply query, plus a SaveChanges, so a thread
                // of n comments makes at least n reply queries.
                var children = GetCommentChilds(comment.Id);
                if (children.Any())
                {
                    // DisplayComment always ends with "</li>", which is 5 characters. Cutting
                    // those off leaves the parent's list item open so the child list nests inside
                    // it, and the "</ul></li>" appended after the children closes it again. If DisplayComment ever ends with anything
                    // else, this cut will corrupt the markup.
                    text = text.Substring(0, text.Length - 5) + "<i x='1' onclick='commenttoggle(" + comment.Id + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    // Each child is itself checked for replies, so nesting depth follows the data
                    // with no limit here.
                    foreach (var child in children)
                    {
                        text += ProgressComments(child);
                    }

                    text += "</ul></li>";
                }
            }


            return text;
        }
        /// <summary>
        /// The same recursion as ProgressComments, except that it calls itself. Both use
        /// DisplayComment and GetCommentChilds, so for the same data and viewer the markup matches.
        /// </summary>
        string ProgressCommentsAdmin(ProductCommentsUserModel comment)
        {
            var text = "";
            if (comment != null)
            {
                text += DisplayComment(comment);


                var children = GetCommentChilds(comment.Id);
                if (children.Any())
                {
                    // This is the same trick as in ProgressComments. The trailing "</li>" from
                    // DisplayComment is removed so the children nest inside the parent's item, and
                    // the "</ul></li>" below closes the item again.
                    text = text.Substring(0, text.Length - 5) + "<i x='1' onclick='commenttoggle(" + comment.Id + ")'  class='fa fa-minus-square'></i><ul class='comment-wave child comment-wavechild'>";
                    foreach (var child in children)
                    {
                        text += ProgressCommentsAdmin(child);
                    }

                    text += "</ul></li>";
                }
            }


            return text;
        }
        /// <summary>
        /// Returns the oldest top-level comment of a product as a flat CommentsModel, or null when
        /// the product has none.
        /// </summary>
        public override CommentsModel FirstComment(int id)
        {
            // OrderBy followed by FirstOrDefault picks the earliest top-level comment for the
            // product. Show and IsNew are not checked here.
            var productCommentsDbFirst = _db.ProductComments.AsNoTracking().OrderBy(comment => comment.DateTime).FirstOrDefault(c => c.ParentId == null&& c.ProductId==id);
            if(productCommentsDbFirst  != null)
            {
                var user = _db.User.Include(c => c.Administrator).FirstOrDefault(c => c.Id == productCommentsDbFirst.UserId);
                CommentsModel com = new CommentsModel()
                {

                    Text = productCommentsDbFirst.Text,
                    DateTime = productCommentsDbFirst.DateTime.ToString("d"),
                };
                // A registered author's account name and mail win; otherwise the name and e-mail
                // stored on the comment are used.
                if (user != null)
                {
                    com.FName =user.FName +" " +user.LName;
                    com.Email = user.Mail; 
                }
                else
                {
                    com.FName = productCommentsDbFirst.FName;
                    com.Email = productCommentsDbFirst.Email;
                }

                return com;

            }

            return null;
        }
        /// <summary>
        /// Renders one comment as an li element ending in "&lt;/li&gt;", which the progress methods
        /// rely on when they nest replies. It looks up the current user and the role on every call,
        /// so each rendered comment costs its own user query.
        /// </summary>
        public override string DisplayComment(ProductCommentsUserModel comment)
        {
            var currentUser = _db.User.FirstOrDefault(c => c.Id == _rolesService.UserId(HttpContext));
            // The item's class and the id on the moderator controls' div are the bare numeric comment id. Client
            // script finds comments by these values, so they must stay unique per page.
            var text = "<li class='" + comment.Id + "'>";
            if (comment.Admin)
            {
                // For comments flagged Admin, the sender shows as "ContentSection (User)", and the
                // extra lightskyblue class is added. Both values are HTML-encoded.
                text += "<div class='lightskyblue wave-comment comment-" + comment.Id + "'><span class='sender-name'>" + WebUtility.HtmlEncode(comment.ContentSection) + " (" + WebUtility.HtmlEncode(comment.User) + ")</span>";
            }
            else
            {
                text += "<div class='wave-comment comment-" + comment.Id + "'><span class='sender-name'> " + WebUtility.HtmlEncode(comment.User) + "</span>";
            }

            // The date text comes from HelperStatic.WaveTime and is inserted without encoding.
            text += "<span class='sender-date'>" + HelperStatic.WaveTime(comment.DateTime) +
                    "</span><span class='comment-content'> " + WebUtility.HtmlEncode(comment.Text).Replace(@"\n", "<br>") + "</span>";
            if (currentUser != null)
            {
                // The reply button passes the comment id plus the signed-in user's name and mail.
                // These are put through JsAttributeString because they sit in a single-quoted
                // JavaScript string inside a double-quoted attribute.
                text += "<div class='replay' onclick=\"productaddComment(this,'" + comment.Id + "','" + JsAttributeString(currentUser.FName + " " + currentUser.LName) + "','" + JsAttributeString(currentUser.Mail) + "');return false;\">پاسخ</div>";
            }
            else
            {
                // Guests get the literal strings 'null' for name and mail, not a JavaScript null.
                text += "<div class='replay' onclick=\"productaddComment(this,'" + comment.Id + "','null','null');return false;\">پاسخ</div>";
            }
            // Moderator controls: a delete button, and a show/hide toggle whose wrapper div has
            // the comment id as its id.
            if (_rolesService.IsUserInRole("CommentProduct", HttpContext, 0))
            {
                text += "<div class='Delet'   onclick='productDeleteComent(" + comment.Id + ")'>حذف</div>" +
                        "<center><div id='" + comment.Id + "'>";
                // Show true renders a button calling productShow1. Show false renders one calling
                // productShow2 with the extra ShowN class.
                if (comment.Show)
                {
                    text += "<div class='Show' onclick='productShow1(" + comment.Id + ")'> عدم نمایش</div></div></center>";
                }
                else
                {
                    text += "<div class='Show ShowN' onclick='productShow2(" + comment.Id + ")'>نمایش</div></div></center>";
                }
            }
            // Closes the wave-comment div opened at the top. The "</li>" after it must stay last
            // for the progress methods' five-character cut.
            text += "</div>";
            text += "</li>";
            return text;
        }

        /// <summary>
        /// Encodes for JavaScript first, then for HTML. The browser removes the HTML layer when it
        /// reads the onclick attribute, and the script engine then reads the JavaScript-escaped
        /// string, so swapping the order would leave the layers mismatched. A null value becomes an
        /// empty string.
        /// </summary>
        private static string JsAttributeString(string value)
        {
            return WebUtility.HtmlEncode(JavaScriptEncoder.Default.Encode(value ?? string.Empty));
        }
    }
}
