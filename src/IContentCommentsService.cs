/*
 * Abstract base for comment services: a public, settable HttpContext field and four abstract
 * members taking an id or comment model.
 */
using Microsoft.AspNetCore.Http;
using Models;
using Models.User;

namespace ServiceLayer;

public abstract class IContentCommentsService
{
    public HttpContext HttpContext;
    public abstract string DisplayComment(ContentCommentsUserModel comment);
    public abstract CommentsModel FirstComment(int id);
    public abstract string ContentCommentsAdmin(int id);
    public abstract string ContentComments(int id);
}
