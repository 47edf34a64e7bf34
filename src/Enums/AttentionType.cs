/*
 * Lists attention levels for a message: info, warning, critical and success.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Enums;

public enum AttentionType
{
	Info,
	Warning,
	Critical,
	Success
}
