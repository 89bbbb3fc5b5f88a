/*
 * Carries no data; its type argument alone tells queries apart.
 */
namespace Common.Queries
{    
    public class SelectAllQuery<T>
    {}
}
