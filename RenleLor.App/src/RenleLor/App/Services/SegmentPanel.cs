/*
 * Arranges the children in a grid of equal-width cells. Grid.CountThatFits chooses the column
 * count from the widest child's natural width. MeasureOverride stores the column count and the
 * per-row heights, each being the tallest child in its row, and ArrangeOverride reuses them, so
 * arrange depends on the last measure pass. Cells share the available width evenly, and one
 * Spacing value separates both columns and rows.
 */
using System;
using System.Linq;
using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace RenleLor.App.Services;

public sealed class SegmentPanel : Panel
{
    public static readonly DependencyProperty SpacingProperty =
        DependencyProperty.Register("HorizontalSpacing", typeof(double), typeof(SegmentPanel), new PropertyMetadata(0d, static (s, _) => ((UIElement)s).InvalidateMeasure()));

    private int _columns = 1;
    /// <summary>
    /// Child i sits in row Full and column Remainder of SplitIndex(i, _columns).
    /// </summary>
    private double[] _rowHeights = [];

    public double GetSpacing()
    {
        return (double)GetValue(SpacingProperty);
    }

    public void SetSpacing(double value)
    {
        SetValue(SpacingProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var count = Children.Count;
        if (count == 0)
        {
            _rowHeights = [];
            return new Size(0, 0);
        }

        double maxChildWidth = 0;
        foreach (var child in Children)
        {
            // The first pass measures natural widths to size the columns.
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            maxChildWidth = Math.Max(maxChildWidth, child.DesiredSize.Width);
        }

        _columns = global::App.Serialization.Grid.CountThatFits(count, maxChildWidth, availableSize.Width, GetSpacing());
        var childWidth = ResolveChildWidth(availableSize.Width, maxChildWidth);
        // This is ceiling division: 7 children in 3 columns give 3 rows.
        var rows = (count + _columns - 1) / _columns;
        _rowHeights = new double[rows];
        for (var i = 0; i < count; i++)
        {
            var child = Children[i];
            // The second pass measures at the cell width so each height reflects any wrapping.
            child.Measure(new Size(childWidth, double.PositiveInfinity));
            var position = global::App.Serialization.Grid.SplitIndex(i, _columns);
            _rowHeights[position.Full] = Math.Max(_rowHeights[position.Full], child.DesiredSize.Height);
        }

        // For example, 3 columns of 80 with spacing 4 give 248, which is then capped at the
        // available width.
        var totalWidth = _columns * maxChildWidth + (_columns - 1) * GetSpacing();
        return new Size(
            double.IsInfinity(availableSize.Width) ? totalWidth : Math.Min(totalWidth, availableSize.Width),
            _rowHeights.Sum() + (rows - 1) * GetSpacing());
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Passing 0 as the content width makes cells zero-wide when the final width is unbounded
        // or zero.
        var childWidth = ResolveChildWidth(finalSize.Width, 0);
        double y = 0;
        var currentRow = -1;
        for (var i = 0; i < Children.Count; i++)
        {
            var position = global::App.Serialization.Grid.SplitIndex(i, _columns);
            // Children beyond the measured rows are not arranged.
            if (position.Full >= _rowHeights.Length)
            {
                break;
            }

            if (position.Full != currentRow)
            {
                // On each row change, y advances by the previous row's height plus the spacing.
                if (currentRow >= 0)
                {
                    y += _rowHeights[currentRow] + GetSpacing();
                }
                currentRow = position.Full;
            }

            Children[i].Arrange(new Rect(position.Remainder * (childWidth + GetSpacing()), y, childWidth, _rowHeights[position.Full]));
        }

        return finalSize;
    }

    private double ResolveChildWidth(double availableWidth, double contentWidth)
    {
        if (double.IsInfinity(availableWidth) || availableWidth <= 0)
        {
            return contentWidth;
        }

        // For example, width 300, 3 columns and spacing 6 give (300 − 12) / 3 = 96 per cell.
        return Math.Max(0, (availableWidth - (_columns - 1) * GetSpacing()) / _columns);
    }
}
