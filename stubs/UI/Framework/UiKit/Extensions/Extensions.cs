// Stand-in for the maker's framework: walks of the visual tree (falling back to the logical tree
// for text elements), load and unload hooks, text read from a TextBlock and its trimming, and
// copying a binding with a change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace NorveVia.UI.Framework.UiKit.Extensions
{
    public static class VisualTreeExtensions
    {
        public static IEnumerable<DependencyObject> TraverseVisualParents(this DependencyObject obj)
        {
            for (var parent = GetParent(obj); parent != null; parent = GetParent(parent))
            {
                yield return parent;
            }
        }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
            => obj.TraverseVisualParents().OfType<T>().FirstOrDefault();

        /// <summary>The first descendant of type T, depth first, or null.</summary>
        public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
            => obj.FindVisualChildren<T>().FirstOrDefault();

        /// <summary>Every outermost descendant of type T, depth first: the walk does not look inside a match.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject obj) where T : DependencyObject
        {
            if (obj is not (Visual or System.Windows.Media.Media3D.Visual3D))
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T match)
                {
                    yield return match;
                    continue;
                }

                foreach (var descendant in child.FindVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }

        public static Window GetWindow(this DependencyObject obj) => Window.GetWindow(obj);

        private static DependencyObject GetParent(DependencyObject obj)
        {
            return obj is Visual or System.Windows.Media.Media3D.Visual3D
                       ? VisualTreeHelper.GetParent(obj) ?? LogicalTreeHelper.GetParent(obj)
                       : LogicalTreeHelper.GetParent(obj);
        }
    }

    public static class FrameworkElementExtensions
    {
        /// <summary>Runs the action at once if the element is loaded, and on each later load.</summary>
        public static void WhenLoaded(this FrameworkElement element, Action action)
        {
            if (element.IsLoaded)
            {
                action();
            }

            element.Loaded += (_, _) => action();
        }

        /// <summary>Runs the action on each unload.</summary>
        public static void WhenUnloaded(this FrameworkElement element, Action action)
        {
            element.Unloaded += (_, _) => action();
        }
    }

    public static class TextBlockExtensions
    {
        /// <summary>The Text, or else the text of its inlines; line breaks count only when asked for.</summary>
        public static string GetTextOrInlineContent(this TextBlock textBlock, bool withLineBreaks)
        {
            if (!string.IsNullOrEmpty(textBlock.Text))
            {
                return textBlock.Text;
            }

            return string.Concat(textBlock.Inlines.Select(inline => GetInlineText(inline, withLineBreaks)));
        }

        /// <summary>True when the text is wider than the room the TextBlock has.</summary>
        public static bool IsTextTrimmed(this TextBlock textBlock)
        {
            if (textBlock.TextTrimming == TextTrimming.None || string.IsNullOrEmpty(textBlock.Text))
            {
                return false;
            }

            var formatted = new FormattedText(textBlock.Text, System.Globalization.CultureInfo.CurrentCulture, textBlock.FlowDirection,
                                              new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                                              textBlock.FontSize, textBlock.Foreground, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            return formatted.Width > textBlock.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right + 0.5;
        }

        private static string GetInlineText(Inline inline, bool withLineBreaks)
        {
            return inline switch
            {
                Run run => run.Text,
                LineBreak => withLineBreaks ? Environment.NewLine : string.Empty,
                Span span => string.Concat(span.Inlines.Select(i => GetInlineText(i, withLineBreaks))),
                InlineUIContainer { Child: TextBlock child } => child.GetTextOrInlineContent(withLineBreaks),
                _ => string.Empty
            };
        }
    }

    public static class BindingExtensions
    {
        /// <summary>A copy of the binding (Binding or MultiBinding), changed by modifier.</summary>
        public static BindingBase CloneWith(this BindingBase binding, Action<BindingBase> modifier)
        {
            var clone = Clone(binding);
            modifier(clone);
            return clone;
        }

        /// <summary>A Binding takes one source kind only: the one the binding uses is set on target.</summary>
        internal static void CopySourceTo(this Binding binding, Binding target)
        {
            if (binding.ElementName != null)
            {
                target.ElementName = binding.ElementName;
            }
            else if (binding.RelativeSource != null)
            {
                target.RelativeSource = binding.RelativeSource;
            }
            else if (binding.Source != null)
            {
                target.Source = binding.Source;
            }
        }

        private static BindingBase Clone(BindingBase binding)
        {
            switch (binding)
            {
                case Binding b:
                    var copy = new Binding
                    {
                        Path = b.Path,
                        XPath = b.XPath,
                        Mode = b.Mode,
                        Converter = b.Converter,
                        ConverterParameter = b.ConverterParameter,
                        ConverterCulture = b.ConverterCulture,
                        StringFormat = b.StringFormat,
                        FallbackValue = b.FallbackValue,
                        TargetNullValue = b.TargetNullValue,
                        UpdateSourceTrigger = b.UpdateSourceTrigger,
                        IsAsync = b.IsAsync,
                    };
                    b.CopySourceTo(copy);
                    return copy;
                case MultiBinding m:
                    var multi = new MultiBinding
                    {
                        Mode = m.Mode,
                        Converter = m.Converter,
                        ConverterParameter = m.ConverterParameter,
                        ConverterCulture = m.ConverterCulture,
                        StringFormat = m.StringFormat,
                        FallbackValue = m.FallbackValue,
                        TargetNullValue = m.TargetNullValue,
                    };
                    foreach (var child in m.Bindings)
                    {
                        multi.Bindings.Add(Clone(child));
                    }

                    return multi;
                default:
                    throw new NotSupportedException($"Cannot copy a {binding.GetType().Name}.");
            }
        }
    }
}
