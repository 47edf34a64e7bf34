/*
 * Component names used to label trace output from the visuals layer.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Log;

public static class CoreVisualsTraceComponents
{
    public static string Customization = "Customization";
    public static string Controls = "Controls";
}
