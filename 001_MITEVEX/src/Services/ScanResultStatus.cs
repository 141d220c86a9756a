using System;

namespace MITEVEX.Services
{
    [Flags]
    public enum ScanResultStatus : int
    {
        None = 0,
        Success = 2,
        AlternateBarcodeFound = 4,
        OutOfBound = 8,
        Empty = 16,
        Duplicate = 32,
        Unknown = 64,
        Archived = 128,
        ReadUnauthorized = 256,
        WriteUnauthorized = 512,
        InterventionUnauthorized = 1024,
        NotEligible = 2048,

        /// <summary>
        /// Equals 6; because composites span several bits, test with (status &amp; IsSuccess) != 0,
        /// since Success.HasFlag(IsSuccess) is false.
        /// </summary>
        IsSuccess = Success | AlternateBarcodeFound,
        IsUnauthorized = ReadUnauthorized | WriteUnauthorized | InterventionUnauthorized,
        /// <summary>
        /// Equals 1848 (8 + 16 + 32 + 1792); Unknown, Archived and NotEligible fall outside it.
        /// </summary>
        HasError = OutOfBound | Empty | Duplicate | IsUnauthorized
    }
}
