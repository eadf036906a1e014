using System;
using App.Metadata;

namespace App.Serialization
{
    /// <summary>Index and count helpers for laying out items in a grid.</summary>
    public static class Grid
    {
        /// <summary>Returns <paramref name="itemCount"/> when that many items of <paramref name="itemLength"/>, separated by <paramref name="spacing"/>, fit within <paramref name="availableLength"/>; otherwise half of it, rounded up. Never less than one.</summary>
        public static int CountThatFits(int itemCount, double itemLength, double availableLength, double spacing)
        {
            // Zero, one or a negative count always returns 1, so a caller can always divide by the
            // result.
            if (itemCount <= 1)
                return 1;
            // Without a finite limit or a positive item length nothing can be measured, so
            // everything is taken to fit.
            if (double.IsInfinity(availableLength) || double.IsNaN(availableLength) || itemLength <= 0)
                return itemCount;
            // The 0.5 tolerance absorbs rounding; for example, 3 items of 100 with gaps of 10 need
            // 320, which fits 320 but falls to 2 under 319.
            return itemCount * itemLength + (itemCount - 1) * Math.Max(0, spacing) <= availableLength + 0.5
                ? itemCount
                : (itemCount + 1) / 2;
        }

        /// <summary>Splits <paramref name="count"/> into whole groups of <paramref name="groupSize"/> and a remainder. A non-positive group size yields the count itself with no remainder.</summary>
        public static (int Full, int Remainder) SplitIndex(int count, int groupSize)
        {
            // A zero group size would throw on division, so the count is returned whole.
            if (groupSize <= 0)
                return (count, 0);
            // Integer division truncates toward zero, so a negative count gives a negative or zero
            // quotient and remainder.
            return (count / groupSize, count % groupSize);
        }

        /// <summary>Walks from <paramref name="startIndex"/> in <paramref name="step"/> increments and returns the first index whose flag is set, or <paramref name="startIndex"/> when the walk leaves the list.</summary>
        public static int FindNextSet(int startIndex, int step, System.Collections.Generic.IReadOnlyList<bool> isSet)
        {
            System.ArgumentNullException.ThrowIfNull(isSet, StringResources.CachedString538());
            // The start index itself is skipped; a step of zero stays inside the list and never
            // moves, so callers must pass a non-zero step.
            for (int i = startIndex + step; i >= 0 && i < isSet.Count; i += step)
            {
                if (isSet[i])
                    return i;
            }

            // Returning startIndex when nothing is found lets the caller keep the current
            // position.
            return startIndex;
        }
    }
}
