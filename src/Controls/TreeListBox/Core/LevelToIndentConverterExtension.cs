/*
 * Converts a tree level to a horizontal indent: the level times the indent size, plus the
 * correction.
 */
using System;
using System.Globalization;
using NorveVia.UI.Framework.UiKit.Converters.BaseMarkupExtensions;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core {

  public class LevelToIndentConverterExtension : ValueConverterMarkupExtension<LevelToIndentConverterExtension> {
    public LevelToIndentConverterExtension() {
      IndentSize = 16;
      Correction = 0;
    }

    public double Correction { get; set; }

    public double IndentSize { get; set; }

    public override object Convert(object o, Type type, object parameter, CultureInfo culture) {
      // A non-null parameter replaces IndentSize and must be a boxed int; level 3 with the default
      // size 16 and correction 0 gives 48.
      double indent = parameter == null ? IndentSize : (int)parameter;
      return (int)o * indent + Correction;
    }
  }
}
