/*
 * Selects whether a byte count is shown as number and units, number only or units only.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Converters.NumberConverters;

public enum NumberOfBytesConversionType
{
	NumberAndUnits,

	NumberOnly,

	UnitsOnly,
}
