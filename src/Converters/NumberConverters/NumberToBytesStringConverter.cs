/*
 * Turns a byte count into display text, such as a number with two decimals followed by a localized
 * unit suffix. Convert picks the unit, either the fixed one or one detected by repeated division
 * by 1024. It then scales the value by the matching power of 1024 and formats it in the display
 * culture. Finally it appends a suffix from the Common resources, using the per-second variants
 * when IsBytesPerSecond is set. ConversionType decides whether the number, the unit or both are
 * emitted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NorveVia.UI.Core.Localization.Resources;
using NorveVia.UI.Framework.Exceptions;
using NorveVia.UI.Framework.UiKit.Converters.BaseMarkupExtensions;
using NorveVia.UI.Framework.UiKit.Localization;

namespace NorveVia.Pure.RestoreTool.Visuals.Converters.NumberConverters;

public class NumberToBytesStringConverter : ValueConverterMarkupExtension<NumberToBytesStringConverter>
{
    /// <summary>
    /// The number of bytes contained in one digit group (Base 1024).
    /// </summary>
    private const ulong DigitGroupSize = 1024;

    /// <summary>
    /// Contains the exponents for converting number of bytes to each digit group.
    /// </summary>
    private readonly Dictionary<NumberOfBytesConversionUnit, uint> _digitGroupPows = new()
    {
        {NumberOfBytesConversionUnit.Byte, 0},
        {NumberOfBytesConversionUnit.KiloByte, 1},
        {NumberOfBytesConversionUnit.MegaByte, 2},
        {NumberOfBytesConversionUnit.GigaByte, 3},
        {NumberOfBytesConversionUnit.TeraByte, 4}
    };
    /// <summary>
    /// The culture is captured once, when the converter is created. Later display-culture changes
    /// do not affect an existing instance, and the culture argument passed to Convert is ignored.
    /// </summary>
    private readonly CultureInfo _currentCulture = LocalizationManager.DisplayCulture.CultureInfo;

    public NumberToBytesStringConverter()
    {
        ConversionUnit = NumberOfBytesConversionUnit.Auto;
        ConversionType = NumberOfBytesConversionType.NumberAndUnits;
        NoFraction = false;
    }

    public NumberOfBytesConversionUnit ConversionUnit { get; set; }

    public NumberOfBytesConversionType ConversionType { get; set; }

    public bool NoFraction { get; set; }

    public bool IsBytesPerSecond { get; set; }


    #region IValueConverter Members

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or an empty string yields empty text. Anything else goes through
        // System.Convert.ToUInt64, so a negative number or non-numeric text throws instead of
        // being formatted.
        return value switch
        {
            null or "" => "",
            _ => Convert(System.Convert.ToUInt64(value))
        };
    }

    public string Convert(ulong fileSize)
    {
        NumberOfBytesConversionUnit conversionUnit = ConversionUnit;
        if (conversionUnit == NumberOfBytesConversionUnit.Auto)
        {
            conversionUnit = DetectSuitableUnits(fileSize);
        }

        string formattedSize = string.Empty;

        // NumberOnly and NumberAndUnits emit the number, and UnitsOnly emits only the suffix. The
        // space before the suffix is added only when a number precedes it.
        if ((ConversionType == NumberOfBytesConversionType.NumberAndUnits) ||
            (ConversionType == NumberOfBytesConversionType.NumberOnly))
        {
            AppendNumber(ref formattedSize, PresentSizeInUnits(fileSize, conversionUnit), conversionUnit);
        }

        if ((ConversionType == NumberOfBytesConversionType.NumberAndUnits) ||
            (ConversionType == NumberOfBytesConversionType.UnitsOnly))
        {
            AppendUnits(ref formattedSize, conversionUnit);
        }

        return formattedSize;
    }

    #endregion

    #region NumberToBytesStringConverter Helpers

    /// <summary>
    /// Example: 1,572,864 bytes is at least 1024, so it becomes 1536, which is still at least 1024,
    /// so it becomes 1.5 and stops at MegaByte. Values past the last entry stay at TeraByte, so
    /// 2^50 bytes ends as TeraByte and is shown as 1024.
    /// </summary>
    private NumberOfBytesConversionUnit DetectSuitableUnits(double size)
    {
        double scaledSize = size;
        NumberOfBytesConversionUnit conversionUnit = NumberOfBytesConversionUnit.Byte;

        foreach (var digitGroup in _digitGroupPows)
        {
            conversionUnit = digitGroup.Key;
            if (scaledSize < DigitGroupSize)
            {
                break;
            }
            scaledSize /= DigitGroupSize;
        }

        // Unless NoFraction is set, byte-sized values are promoted to kilobytes. So 500 bytes
        // shows as 0.49 KB (500 / 1024 = 0.488, rounded by F2), while with NoFraction it stays 500
        // B.
        if ((conversionUnit == NumberOfBytesConversionUnit.Byte) && !NoFraction)
        {
            conversionUnit = NumberOfBytesConversionUnit.KiloByte;
        }

        return conversionUnit;
    }

    private double PresentSizeInUnits(double size, NumberOfBytesConversionUnit conversionUnit)
    {
        // Divides by 1024 raised to the unit's exponent; for example, 1,572,864 / 1024^2 = 1.5 for
        // MegaByte.
        return size / Math.Pow(DigitGroupSize, _digitGroupPows[conversionUnit]);
    }

    private void AppendNumber(ref string formattedSize,
        double sizeInUnits, NumberOfBytesConversionUnit conversionUnit)
    {
        // Whole bytes never get decimals. Other units get two places in the captured culture, so
        // 1.5 becomes 1.50, or 1,50 where the comma is the decimal separator.
        if (NoFraction || (conversionUnit == NumberOfBytesConversionUnit.Byte))
        {
            formattedSize += string.Format(_currentCulture, "{0:F0}", sizeInUnits);
        }
        else
        {
            formattedSize += string.Format(_currentCulture, "{0:F2}", sizeInUnits);
        }
    }

    private void AppendUnits(ref string formattedSize, NumberOfBytesConversionUnit conversionUnit)
    {
        if (!string.IsNullOrEmpty(formattedSize))
        {
            formattedSize += " ";
        }


        // The suffix text comes from the Common resource scope, keyed by unit and by the
        // per-second flag.
        formattedSize += LocalizedResourcesProvider.GetResourceString(GetLocResourceKey(conversionUnit), "Common");
    }

    private string GetLocResourceKey(NumberOfBytesConversionUnit conversionUnit)
    {
        // Auto never reaches here because Convert replaces it first. Any other unmapped value
        // throws.
        return conversionUnit switch
        {
            NumberOfBytesConversionUnit.Byte => IsBytesPerSecond ? "BPerSecondSuffix" : "BSuffix",
            NumberOfBytesConversionUnit.KiloByte => IsBytesPerSecond ? "KBPerSecondSuffix" : "KBSuffix",
            NumberOfBytesConversionUnit.MegaByte => IsBytesPerSecond ? "MBPerSecondSuffix" : "MBSuffix",
            NumberOfBytesConversionUnit.GigaByte => IsBytesPerSecond ? "GBPerSecondSuffix" : "GBSuffix",
            NumberOfBytesConversionUnit.TeraByte => IsBytesPerSecond ? "TBPerSecondSuffix" : "TBSuffix",
            _ => throw new UnexpectedValueException(conversionUnit, nameof(conversionUnit)),
        };
    }

    #endregion
}
