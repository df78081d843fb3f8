/*
 * Declares the abstract contract for product comment services: string rendering of comments,
 * lookup of a first comment by id, and a settable HttpContext.
 */
using Microsoft.AspNetCore.Http;
using Models;
using Models.User;

namespace ServiceLayer;

public abstract class IProductCommentsService
{
    public HttpContext HttpContext;
    

    public abstract string DisplayComment(ProductCommentsUserModel comment);

    public abstract CommentsModel FirstComment(int id);

    public abstract string ProductComments(int id);

    public abstract string ProductCommentsAdmin(int id);
    
}
