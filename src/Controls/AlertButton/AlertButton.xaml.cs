/*
 * Defines a lookless button-like control whose look and behavior come from its default template;
 * it only exposes command, content and flag values as dependency properties for that template to
 * bind to. It derives from Control, not ButtonBase, so it has no click handling of its own, and
 * nothing here executes Command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.AlertButton
{
    public class AlertButton : Control
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(AlertButton));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(AlertButton));

        /// <summary>
        /// Defaults to true and is separate from the inherited IsEnabled, so setting it to false
        /// does not disable the control itself.
        /// </summary>
        public static readonly DependencyProperty IsButtonEnabledProperty =
            DependencyProperty.Register(
                "IsButtonEnabled",
                typeof(bool),
                typeof(AlertButton),
                new PropertyMetadata(true));

        /// <summary>
        /// Control itself has no Content property, so one is registered here, typed object and
        /// reading null until set.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(AlertButton));

        /// <summary>
        /// IsDefault, IsCancel and IsGhost default to false, and nothing in this class responds to
        /// Enter or Escape or otherwise acts on them.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(bool), typeof(AlertButton));

        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register("IsCancel", typeof(bool), typeof(AlertButton));

        public static readonly DependencyProperty IsGhostProperty =
            DependencyProperty.Register("IsGhost", typeof(bool), typeof(AlertButton));

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by
        /// typeof(AlertButton); without it the control would keep Control's key, get no template
        /// and render nothing.
        /// </summary>
        static AlertButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AlertButton), new FrameworkPropertyMetadata(typeof(AlertButton)));
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsButtonEnabled
        {
            get { return (bool)GetValue(IsButtonEnabledProperty); }
            set { SetValue(IsButtonEnabledProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsDefault
        {
            get { return (bool) GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        public bool IsCancel
        {
            get { return (bool) GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        public bool IsGhost
        {
            get { return (bool) GetValue(IsGhostProperty); }
            set { SetValue(IsGhostProperty, value); }
        }
    }
}
