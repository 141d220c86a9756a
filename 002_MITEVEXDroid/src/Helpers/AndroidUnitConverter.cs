using Android.Content;
using Android.Util;

namespace MITEVEX.Droid.Helpers
{
    public static class AndroidUnitConverter
    {
        /// <summary>
        /// Convert Sp unit to pixel
        /// </summary>
        /// <param name="sp">Value in SP (Scale-independent pixels)</param>
        /// <param name="context">Caller context</param>
        /// <returns>Pixel value</returns>
        public static int ConvertSpToPixels(float sp, Context context)
        {
            // The cast truncates. 14 sp at a scale of 2.625 gives 36.75, returned as 36. Sp also
            // follows the user's font size setting.
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Sp, sp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Convert Dp unit to pixel
        /// </summary>
        /// <param name="dp">Value in DP (Density-independent pixels)</param>
        /// <param name="context">Caller context</param>
        /// <returns>Pixel value</returns>
        public static int ConvertDpToPixels(float dp, Context context)
           => (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
    }
}
