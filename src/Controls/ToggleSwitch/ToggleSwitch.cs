/*
 * Lookless two-state switch control that only declares dependency properties for its template to
 * use. The static constructor overrides the default style key with this type, so WPF looks up the
 * theme style keyed to ToggleSwitch instead of the base Control style. IsChecked starts as false
 * and binds two-way by default, so a binding written without a Mode still pushes user toggles back
 * to its source. The selector style, the left and right icons and the left and right tooltips are
 * plain values with no change handling in this code.
 */
using System.Windows;
using System.Windows.Controls;
using NorveVia.UI.Framework.UiKit.Icons;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.ToggleSwitch
{
    public class ToggleSwitch : Control
    {
        public static readonly DependencyProperty SelectorStyleProperty =
            DependencyProperty.Register("SelectorStyle", typeof(Style), typeof(ToggleSwitch));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleSwitch),
                                        new FrameworkPropertyMetadata(false,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Registered without metadata, so an unset icon or tooltip reads as its type's default
        /// value, which is null for the object-typed tooltips.
        /// </summary>
        public static readonly DependencyProperty LeftIconProperty =
            DependencyProperty.Register("LeftIcon", typeof(UIKitIcon_16), typeof(ToggleSwitch));

        public static readonly DependencyProperty RightIconProperty =
            DependencyProperty.Register("RightIcon", typeof(UIKitIcon_16), typeof(ToggleSwitch));

        public static readonly DependencyProperty LeftToolTipProperty =
            DependencyProperty.Register("LeftToolTip", typeof(object), typeof(ToggleSwitch));

        public static readonly DependencyProperty RightToolTipProperty =
            DependencyProperty.Register("RightToolTip", typeof(object), typeof(ToggleSwitch));

        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch),
                                                     new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        public Style SelectorStyle
        {
            get { return (Style)GetValue(SelectorStyleProperty); }
            set { SetValue(SelectorStyleProperty, value); }
        }

        /// <summary>
        /// This wrapper is bypassed by bindings, styles and templates, which go straight to
        /// IsCheckedProperty, so logic added to the setter would not run for them.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public UIKitIcon_16 LeftIcon
        {
            get => (UIKitIcon_16)GetValue(LeftIconProperty);
            set => SetValue(LeftIconProperty, value);
        }

        public UIKitIcon_16 RightIcon
        {
            get => (UIKitIcon_16)GetValue(RightIconProperty);
            set => SetValue(RightIconProperty, value);
        }

        /// <summary>
        /// Typed as object so a tooltip can be either a plain string or arbitrary UI content.
        /// </summary>
        public object LeftToolTip 
        {
            get => GetValue(LeftToolTipProperty);
            set => SetValue(LeftToolTipProperty, value);
        }

        public object RightToolTip
        {
            get => GetValue(RightToolTipProperty);
            set => SetValue(RightToolTipProperty, value);
        }
    }
}
