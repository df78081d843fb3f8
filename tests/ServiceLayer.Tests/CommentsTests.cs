using System.Security.Claims;
using Domain;
using Microsoft.AspNetCore.Http;

namespace ServiceLayer.Tests;

public class CommentsTests(SiteFixture site) : SiteTest(site)
{
    private User _moderator, _reader;

    /// <summary>
    /// A thread: a visible guest comment with a staff reply, and a hidden comment; all new.
    /// </summary>
    private T[] Thread<T>(Func<T> make) where T : Comments
    {
        // New users are made on every call. The moderator's ContentSection is the label the
        // visitor view shows before the name.
        _moderator = new User { Mobile = NewMobile(), FName = "Mina", LName = "Rahimi", Mail = "mina@localhost", Active = true,
            Administrator = new Administrator { Comment = true, Content = true, Product = true, ContentSection = "پشتیبانی" } };
        _reader = new User { Mobile = NewMobile(), FName = "Omid", LName = "Kaveh", Mail = "omid@localhost", Active = true };
        Db.AddRange(_moderator, _reader);
        Db.SaveChanges();
        var first = make();
        (first.Text, first.FName, first.Email, first.Show, first.IsNew, first.DateTime) = ("Great <bag>", "Guest", "g@localhost", true, true, DateTimeOffset.UtcNow.AddHours(-2));
        var hidden = make();
        (hidden.Text, hidden.FName, hidden.Show, hidden.IsNew, hidden.DateTime) = ("Spam link", "Bot", false, true, DateTimeOffset.UtcNow.AddHours(-1));
        // first is saved before the reply is made so that first.Id is set for ParentId.
        Db.AddRange(first, hidden);
        Db.SaveChanges();
        var reply = make();
        (reply.Text, reply.ParentId, reply.UserId, reply.Admin, reply.Show, reply.IsNew, reply.DateTime) = ("Thank you | see the size chart", first.Id, _moderator.Id, true, true, true, DateTimeOffset.UtcNow);
        Db.Add(reply);
        Db.SaveChanges();
        return [first, hidden, reply];
    }

    private Comments Reloaded(Comments comment)
    {
        // Reload reads IsNew from the database; the tracked entity still holds what this test set.
        Db.Entry(comment).Reload();
        return comment;
    }

    private void AssertVisitorView(string html, Comments[] thread)
    {
        // Comment text is HTML-encoded on output.
        Assert.Contains("Great &lt;bag&gt;", html);
        Assert.Contains("پشتیبانی (Mina Rahimi)", html);
        // The staff reply is rendered inside the child wrapper, after its opening.
        Assert.True(html.IndexOf("comment-wave child", StringComparison.Ordinal) < html.IndexOf("Thank you", StringComparison.Ordinal));
        Assert.DoesNotContain("Spam link", html);
        Assert.DoesNotContain("class='Delet'", html);
        Assert.Contains("نظر خود را بنویسید", html);
        // Reading as a visitor leaves every comment marked new; the moderator view clears the
        // flag.
        Assert.All(thread, c => Assert.True(Reloaded(c).IsNew));
    }

    private void AssertModeratorView(string html, Comments[] thread)
    {
        Assert.Contains("Spam link", html);
        Assert.Contains("class='Delet'", html);
        Assert.Contains("Show ShowN", html);
        Assert.Contains("value='Mina Rahimi'", html);
        // Admin output is two parts separated at the first '|', and the second must begin with the
        // add-comment form.
        Assert.StartsWith("<div class='wave-comment add-comment'>", html.Split('|', 2)[1]);
        Assert.All(thread, c => Assert.False(Reloaded(c).IsNew));
    }

    [Fact]
    public void ArticleThreadDiffersForVisitorAndModerator()
    {
        var content = new Content { Title = "Review" };
        Db.Add(content);
        Db.SaveChanges();
        var thread = Thread(() => new ContentComments { ContentId = content.Id });
        var comments = Get<IContentCommentsService>();

        // User id 0 matches no account, so this reads as a visitor.
        comments.HttpContext = SignedIn(0);
        AssertVisitorView(comments.ContentComments(content.Id), thread);
        var parts = comments.ContentCommentsAdmin(content.Id).Split('|', 2);
        Assert.Contains("name='name'", parts[1]);
        comments.HttpContext = SignedIn(_reader.Id);
        // A signed-in reader's reply link carries the comment id, full name and mail.
        Assert.Contains("contentAddComment(this,'" + thread[0].Id + "','Omid Kaveh','omid@localhost')", comments.ContentComments(content.Id));

        comments.HttpContext = SignedIn(_moderator.Id);
        AssertModeratorView(comments.ContentCommentsAdmin(content.Id), thread);

        var first = comments.FirstComment(content.Id);
        Assert.Equal(("Great <bag>", "Guest", "g@localhost"), (first.Text, first.FName, first.Email));
        // An id with no comments gives null.
        Assert.Null(comments.FirstComment(content.Id + 1000));
    }

    [Fact]
    public void ProductThreadDiffersForVisitorAndModerator()
    {
        var product = new Product { Title = "Bag" };
        Db.Add(product);
        Db.SaveChanges();
        var thread = Thread(() => new ProductComments { ProductId = product.Id });
        var comments = Get<IProductCommentsService>();

        comments.HttpContext = SignedIn(_reader.Id);
        AssertVisitorView(comments.ProductComments(product.Id), thread);
        comments.HttpContext = SignedIn(_moderator.Id);
        AssertModeratorView(comments.ProductCommentsAdmin(product.Id), thread);
        Assert.Equal("Great <bag>", comments.FirstComment(product.Id).Text);
    }

    [Fact]
    public void GroupProductThreadDiffersForVisitorAndModerator()
    {
        var group = new GroupProduct { Title = "Bags" };
        Db.Add(group);
        Db.SaveChanges();
        var thread = Thread(() => new GroupProductComments { GroupProductId = group.Id });
        var comments = Get<IGroupProductCommentsService>();

        comments.HttpContext = SignedIn(0);
        AssertVisitorView(comments.GroupProductComments(group.Id), thread);
        comments.HttpContext = SignedIn(_moderator.Id);
        AssertModeratorView(comments.GroupProductCommentsAdmin(group.Id), thread);
        Assert.Equal("Great <bag>", comments.FirstComment(group.Id).Text);
    }
}
