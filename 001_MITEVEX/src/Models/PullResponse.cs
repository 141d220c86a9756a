/*
 * Generic result of a pull: a count and a collection of rows, both fixed at construction by
 * private setters; Count is stored as given, not derived from Rows.
 */
using System.Collections.ObjectModel;

namespace MITEVEX.Models
{
    public class PullResponse<T>
    {
        public long Count { get; private set; }
        public Collection<T> Rows { get; private set; }

        public PullResponse(long count, Collection<T> rows)
        {
            Count = count;
            Rows = rows;
        }
    }
}
