/*
 * Lays out a label and a value in one row with the value right-aligned, or stacks the value below
 * the label when both do not fit the width. MeasureOverride makes this choice with
 * TimeBudget.FitsWithinBudget, using the label width, the value width, the column gap and the
 * available width. It stores the result in _horizontal, so ArrangeOverride depends on the last
 * measure pass. The first two children are the label and the value; with fewer than two children,
 * each child fills the panel. Changing either gap triggers a new measure pass.
 */
using System;
using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace RenleLor.App.Services;

public sealed class LabelRowPanel : Panel
{
    public static readonly DependencyProperty ColumnGapProperty =
        DependencyProperty.Register("HorizontalSpacing", typeof(double), typeof(LabelRowPanel),
            new PropertyMetadata(8.0, static (s, _) => ((UIElement)s).InvalidateMeasure()));

    public static readonly DependencyProperty RowGapProperty =
        DependencyProperty.Register("VerticalSpacing", typeof(double), typeof(LabelRowPanel),
            new PropertyMetadata(6.0, static (s, _) => ((UIElement)s).InvalidateMeasure()));

    /// <summary>
    /// Written by MeasureOverride and read by ArrangeOverride; it starts as true.
    /// </summary>
    private bool _horizontal = true;

    public double GetColumnGap()
    {
        return (double)GetValue(ColumnGapProperty);
    }

    public void SetColumnGap(double value)
    {
        SetValue(ColumnGapProperty, value);
    }

    public double GetRowGap()
    {
        return (double)GetValue(RowGapProperty);
    }

    public void SetRowGap(double value)
    {
        SetValue(RowGapProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        if (Children.Count < 2)
        {
            foreach (var child in Children)
            {
                child.Measure(availableSize);
            }
            // One child gives the panel that child's size; no children give zero.
            return Children.Count > 0 ? Children[0].DesiredSize : new Size(0, 0);
        }

        var label = Children[0];
        var value = Children[1];

        // Measured with no size limits so the fit test sees the label's natural width.
        label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var labelWidth = label.DesiredSize.Width;

        value.Measure(availableSize);
        var valueDesired = value.DesiredSize;

        _horizontal = global::Accounts.TimeBudget.FitsWithinBudget(labelWidth, valueDesired.Width, GetColumnGap(), availableSize.Width);
        if (_horizontal)
        {
            var labelDesired = label.DesiredSize;
            // With unbounded width the panel reports the summed widths, for example 100 + 8 + 60 =
            // 168; otherwise it claims the full available width.
            return new Size(
                double.IsInfinity(availableSize.Width) ? labelWidth + GetColumnGap() + valueDesired.Width : availableSize.Width,
                Math.Max(labelDesired.Height, valueDesired.Height));
        }

        // In stacked mode the label is measured again at the available width so it can wrap, and
        // its new height is used.
        label.Measure(new Size(availableSize.Width, double.PositiveInfinity));
        return new Size(availableSize.Width, label.DesiredSize.Height + GetRowGap() + valueDesired.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (Children.Count < 2)
        {
            foreach (var child in Children)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }

        var label = Children[0];
        var value = Children[1];
        // The value is never wider than the panel.
        var valueWidth = Math.Min(value.DesiredSize.Width, finalSize.Width);

        if (_horizontal)
        {
            // The label gets the width left of the value and the gap, clamped at 0; for example,
            // width 300, value 120 and gap 8 give a label width of 172.
            var labelWidth = Math.Max(0d, finalSize.Width - valueWidth - GetColumnGap());
            // Both children are centered vertically in the row.
            label.Arrange(new Rect(0, (finalSize.Height - label.DesiredSize.Height) / 2d, labelWidth, label.DesiredSize.Height));
            value.Arrange(new Rect(finalSize.Width - valueWidth, (finalSize.Height - value.DesiredSize.Height) / 2d, valueWidth, value.DesiredSize.Height));
        }
        else
        {
            label.Arrange(new Rect(0, 0, finalSize.Width, label.DesiredSize.Height));
            // The value sits below the label and the row gap, left-aligned at its own width.
            value.Arrange(new Rect(0, label.DesiredSize.Height + GetRowGap(), valueWidth, value.DesiredSize.Height));
        }

        return finalSize;
    }
}
