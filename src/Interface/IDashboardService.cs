/*
 * Contract for a service that returns the menu as a string.
 */
namespace ServiceLayer.src.Interface
{
    public interface IDashboardService<T>
    {
        string GetMenuService();
    }
}
