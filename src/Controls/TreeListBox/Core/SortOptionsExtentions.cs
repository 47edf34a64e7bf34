using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Exceptions;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.ViewModel;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;

/// <summary>
/// Extensions for SortOptions.
/// </summary>
public static class SortOptionsExtentions
{
    /// <summary>
    /// Compares two objects in accordance with sortOptions.ListSortDirection.
    /// </summary>
    /// <param name="x">First object to compare.</param>
    /// <param name="y">Second object to compare.</param>
    /// <returns>see: IComparer.Compare</returns>
    public static int DirectionDependentCompare( this SortOptions sortOptions, object x, object y )
    {
        Guard.ArgumentIsNotNull( sortOptions, nameof( sortOptions ) );

        switch ( sortOptions.ListSortDirection )
        {
            case ListSortDirection.Ascending:
                return sortOptions.DirectionIndependentCompare( x, y );

            case ListSortDirection.Descending:
                // Descending swaps the operands rather than negating the result, so the comparer
                // never negates int.MinValue.
                return sortOptions.DirectionIndependentCompare( y, x );

            default:
                // Any value outside the two defined enum members fails loudly instead of leaving
                // the order unspecified.
                throw new UnexpectedValueException( sortOptions.ListSortDirection );
        }
    }

    /// <summary>
    /// Compares two objects without using sortOptions.ListSortDirection.
    /// </summary>
    /// <param name="x">First object to compare.</param>
    /// <param name="y">Second object to compare.</param>
    /// <returns>see: IComparer.Compare</returns>
    public static int DirectionIndependentCompare( this SortOptions sortOptions, object x, object y )
    {
        Guard.ArgumentIsNotNull( sortOptions, nameof( sortOptions ) );

        // Without both a mapper and a column, the item itself is compared, so items that implement
        // IComparable still sort.
        var xComparable = sortOptions.GetSortPropertyValue( x );
        var yComparable = sortOptions.GetSortPropertyValue( y );

        // Fast path for string comparison
        if ( xComparable is string xString && yComparable is string yString )
        {
            // Culture-invariant StringSort keeps the order the same on every machine, whatever the
            // user's locale.
            return string.Compare( xString, yString, CultureInfo.InvariantCulture, CompareOptions.StringSort );
        }

        // If either side is not IComparable, for example null or a plain object, the pair counts
        // as equal and keeps its relative order.
        return xComparable is IComparable && yComparable is IComparable
            ? Comparer.Default.Compare( xComparable, yComparable )
            : 0;
    }

    /// <summary>
    /// Returns a property for comparing.
    /// </summary>
    /// <param name="o">Object to compare.</param>
    /// <returns>Property.</returns>
    public static object GetSortPropertyValue( this SortOptions sortOptions, object o )
    {
        Guard.ArgumentIsNotNull( sortOptions, nameof( sortOptions ) );

        return sortOptions.SortDescriptionMapper != null &&
            sortOptions.GridViewColumn != null
            ? sortOptions.SortDescriptionMapper.GetValue( sortOptions.GridViewColumn, o )
            : o;
    }
}
