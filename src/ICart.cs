/*
 * Declares a shopping cart bound to the current HTTP request context. It covers adding, listing,
 * removing and clearing items, plus storing, reading and removing one last factor id. The display
 * methods take a colleague flag and an optional model.
 */
using Microsoft.AspNetCore.Http;
using Models.User;

namespace ServiceLayer
{
    public interface ICart
    {
        string AddFactorIdLast(HttpContext context ,int id);
        int ValueFactorIdLast(HttpContext context );
        string RemoveFactorIdLast(HttpContext context );
        string Add(HttpContext context, AddCartModel model);
        DisplayCartModel Display(HttpContext context, bool colleague, DisplayCartAddModel? model = null);
        DisplayDetailsCartModel DisplayDetails(HttpContext context, bool colleague , DisplayCartAddModel? model = null);
        bool CartStatus(HttpContext context);
        CartListModel Value(HttpContext context);
        string Remove(HttpContext context, int id);
        string RemoveAll(HttpContext context);
    }
}
