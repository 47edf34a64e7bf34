/*
 * A XAML markup extension that returns itself, so whatever uses the markup object reads its
 * ValueBinding directly.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    public class ColumnSortExtension : MarkupExtension
    {
        public Binding ValueBinding { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
