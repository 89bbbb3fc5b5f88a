/*
 * Adds a Text string to PagedQuery's paging values and Apply.
 */
namespace Common.Queries
{
    public class PagedWithTextQuery : PagedQuery
    {
        public string Text { get; set; }
    }
}
