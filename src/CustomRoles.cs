/*
 * Role names as string constants whose values equal their member names. Code that checks or
 * assigns a role can refer to these members instead of repeating literals, so changing a value
 * changes every use at once.
 */
namespace ServiceLayer;

public static class CustomRoles
{
    public const string Colleague = "Colleague";
    public const string Product = "Product";
    public const string CommentProduct = "CommentProduct";
    public const string Content = "Content";
    public const string CommentContent = "CommentContent";
    public const string Admin = "Admin";
    public const string AdminMain = "AdminMain";
    public const string FormMakerGet = "FormMakerGet";
    public const string Mangment = "Mangment";
    public const string Warehouse = "Warehouse";
    public const string Injection = "Injection";
    public const string InjectionManagement = "InjectionManagement";
    public const string Developer = "Developer";
    public const string Shop = "Shop";
    public const string ShopCreate = "ShopCreate";
    public const string Notification = "Notification";
}
