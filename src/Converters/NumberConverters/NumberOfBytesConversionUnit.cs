/*
 * Target unit for a byte count, from Byte to TeraByte, or Auto.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Converters.NumberConverters;

public enum NumberOfBytesConversionUnit
{
	Auto,

	Byte,

	KiloByte,

	MegaByte,

	GigaByte,

	TeraByte,
}
