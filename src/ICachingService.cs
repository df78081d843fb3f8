/*
 * Declares one asynchronous operation that deletes cached data.
 */
using System.Threading.Tasks;

namespace ServiceLayer;

public interface ICachingService
{
    Task DeleteCache();
}
