/*
 * Shrinks a displayed path so it fits the width of the nearest PathTextBlock ancestor, doing the
 * work in a coercion callback on Text. The callback measures candidate strings with FormattedText,
 * using this element's font settings and the display culture, and hands them to
 * StringTrimmer.Trim. It then writes back to the container whether the text was shortened and what
 * the untrimmed text was. Coercion reruns on Loaded, and PathTextBlock reruns it on each size
 * change.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorveVia.UI.Framework.UiKit.Extensions;
using NorveVia.UI.Framework.UiKit.Localization;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PathTextBlock
{
    /// <summary>
    /// Элемент с возможностью обрезать отображаемый текст по заранее определенным правилам.
    /// </summary>
    public class PathInline : TextBlock
    {
        #region Конструкторы

        /// <summary>
        /// Инициализация <see cref="PathInline"/>.
        /// </summary>
        static PathInline()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PathInline),
                                                                      new FrameworkPropertyMetadata(typeof(PathInline)));
            // Keeps the inherited PropertyChangedCallback, adds the coercion, journals the value
            // and prohibits animating Text.
            TextProperty.OverrideMetadata(typeof(PathInline),
                                          new FrameworkPropertyMetadata(string.Empty,
                                                                        FrameworkPropertyMetadataOptions.Journal,
                                                                        TextProperty.GetMetadata(
                                                                                            typeof(PathInline)).
                                                                                    PropertyChangedCallback,
                                                                        CoerceTextValue,
                                                                        true));
        }

        /// <summary>
        /// Инициализация <see cref="PathInline"/>.
        /// </summary>
        public PathInline()
        {
            // Keeps the path left-to-right even if the surrounding layout is right-to-left.
            FlowDirection = FlowDirection.LeftToRight;
            // Before loading, the element has no visual parent, so the first coercion passes text
            // through untrimmed; this reruns it once a container can be found.
            Loaded += (o, e) => CoerceValue(TextProperty);
        }

        #endregion

        #region Методы

        private static object CoerceTextValue(DependencyObject d, object basevalue)
        {
            var pathInline = (PathInline)d;

            var container = pathInline.FindVisualParent<PathTextBlock>();
            // Without a container there is no width to fit, and null text cannot be measured.
            if (container != null && basevalue != null)
            {
                var originalText = basevalue.ToString();
                var typeface = new Typeface(GetFontFamily(d), GetFontStyle(d), GetFontWeight(d), GetFontStretch(d));
                var culture = LocalizationManager.DisplayCulture.CultureInfo;
                // Flow direction comes from the container, not from this element, which is forced
                // left-to-right.
                var flowDirection = GetFlowDirection(container);
                var fontSize = GetFontSize(d);
                var foreground = GetForeground(d);

                // Width includes trailing spaces and is rounded, so 123.4 measures as 123.
                double MeasureString(string text)
                {
                    var formatedText = new FormattedText(text, culture, flowDirection, typeface, fontSize, foreground);

                    return Math.Round(formatedText.WidthIncludingTrailingWhitespace);
                }

                var newText = StringTrimmer.Trim(originalText, container.ActualWidth, MeasureString);

                // IsTrimmed is true only when the trimmer returned different text; FullPath keeps
                // the untrimmed value that PathTextBlock navigates to.
                container.IsTrimmed = newText != originalText;
                container.FullPath = originalText;

                return newText;
            }

            // Null becomes an empty string.
            return basevalue ?? string.Empty;
        }

        #endregion Методы
    }
}
