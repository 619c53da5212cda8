/*
 * Gives the factor to divide both image sides by so that the longer side becomes 2000. For
 * example, 4000×3000 gives 2, and anything under 2000 gives 1.
 */
using System;

namespace ServiceApp.Core.Helper
{
    public static class ImageHelper
    {
        public static float GetResizeRatio(float width, float height)
        {
            const float MaxSize = 2000f;
            var longestSide = Math.Max(width, height);
            return MaxSize <= longestSide ? longestSide / MaxSize : 1f;
        }
    }
}
