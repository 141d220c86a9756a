/*
 * Holds the counts of one server-side update, fixed after construction. The + operator merges
 * results so that totals of several batches can be built up pairwise.
 */
using System.Collections.Generic;
using System.Linq;

namespace MITEVEX.Models
{
    /// <summary>
    /// Counts of a server-side update of instruments, with the marquages it changed. Results of
    /// several batches add up with +.
    /// </summary>
    public class UpdateResult
    {
        public UpdateResult(int toBeUpdated, int updated, int notUpdated, List<string> updatedInstrumentsMarquage)
        {
            ToBeUpdated = toBeUpdated;
            Updated = updated;
            NotUpdated = notUpdated;
            UpdatedInstrumentsMarquage = updatedInstrumentsMarquage;
        }

        public int ToBeUpdated { get; }

        public int Updated { get; }

        public int NotUpdated { get; }

        public List<string> UpdatedInstrumentsMarquage { get; }

        /// <summary>
        /// Builds a new result and leaves both operands unchanged. Example: (3, 2, 1, [A, B]) + (4,
        /// 4, 0, [C]) gives (7, 6, 1, [A, B, C]). The first operand's marquages come first, and
        /// duplicates are kept.
        /// </summary>
        public static UpdateResult operator +(UpdateResult first, UpdateResult second)
        {
            return new UpdateResult(first.ToBeUpdated + second.ToBeUpdated,
                                    first.Updated + second.Updated,
                                    first.NotUpdated + second.NotUpdated,
                                    first.UpdatedInstrumentsMarquage.Concat(second.UpdatedInstrumentsMarquage).ToList());
        }
    }
}
