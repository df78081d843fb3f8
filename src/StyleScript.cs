/*
 * Keeps the injected site database context and file helper in read-only fields for this class's
 * members to use.
 */
using Common;
using DataLayer;

namespace ServiceLayer;

public partial class StyleScript : IStyleScript
{
    private readonly DbContextSite _db;
    private readonly IHelperFile _helperFile;

    public StyleScript(DbContextSite db, IHelperFile helperFile)
    {
        _helperFile = helperFile;
        _db = db;
    }
}
