namespace App.Serialization
{
    /// <summary>Scales the default tile size by the display scale and fits it into the available area.</summary>
    public static class TileSizing
    {
        /// <summary>The default width in logical pixels.</summary>
        public const int DefaultWidth = 420;

        /// <summary>The default height in logical pixels.</summary>
        public const int DefaultHeight = 680;

        /// <summary>Returns the scaled default size, limited to the available area minus the reserved margins. A non-positive area returns the scaled default size unchanged.</summary>
        public static (int Width, int Height) ComputeTileSize(int width, int height, double dpiScale, int marginWidth = 0, int marginHeight = 0)
        {
            // A NaN or non-positive scale falls back to 1.0, so the default size is still usable.
            if (double.IsNaN(dpiScale) || dpiScale <= 0)
                dpiScale = 1.0;

            // At a scale of 1.5 this is 630 by 1020 pixels.
            int wantWidth = (int)System.Math.Round(DefaultWidth * dpiScale);
            int wantHeight = (int)System.Math.Round(DefaultHeight * dpiScale);
            if (width <= 0 || height <= 0)
                return (wantWidth, wantHeight);

            // Negative margins count as zero, and the result is never below 1, even when the
            // margin fills the whole area.
            int maxW = System.Math.Max(1, width - System.Math.Max(0, marginWidth));
            int maxH = System.Math.Max(1, height - System.Math.Max(0, marginHeight));
            return (System.Math.Min(wantWidth, maxW), System.Math.Min(wantHeight, maxH));
        }

        /// <summary>Moves <paramref name="left"/> so the item's right edge stays within <paramref name="workLeft"/> + <paramref name="workWidth"/>, but never left of <paramref name="workLeft"/>.</summary>
        public static int ClampOffset(int left, int width, int workLeft, int workWidth)
        {
            int workRight = workLeft + workWidth;
            // An item wider than the work area is first pushed left past workLeft, and the Max
            // below then pins it to workLeft.
            if (left + width > workRight)
                left = workRight - width;
            return System.Math.Max(workLeft, left);
        }
    }
}
