/*
 * A notification control whose default style renders an attention type, a caption, action content
 * at a chosen location, an optional or custom icon, and a caption margin. The class stores these
 * as dependency properties for the template. Its one behavior is closing: the command built in the
 * constructor calls CloseNotification, which collapses the control only when IsCloseable is true.
 * Nothing in the class makes the control visible again, so reopening it means setting Visibility
 * from outside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorveVia.Pure.RestoreTool.Visuals.Enums;
using NorveVia.UI.Framework.Mvvm;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.Notification
{
    public class Notification : ContentControl
    {
        #region Depedency Properties

        /// <summary>
        /// Registered without metadata, so it defaults to the enum's zero value until set.
        /// </summary>
        public static readonly DependencyProperty AttentionTypeProperty =
            DependencyProperty.Register(nameof(AttentionType), typeof(AttentionType), typeof(Notification));

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(object), typeof(Notification));

        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register(nameof(Action), typeof(object), typeof(Notification));

        /// <summary>
        /// The action is placed on the right unless a caller sets another location.
        /// </summary>
        public static readonly DependencyProperty ActionLocationProperty =
            DependencyProperty.Register(nameof(ActionLocation),
                typeof(ActionLocation), typeof(Notification),
                new PropertyMetadata(ActionLocation.Right));

        public static readonly DependencyProperty IsCustomIconProperty =
            DependencyProperty.Register(nameof(IsCustomIcon), typeof(bool), typeof(Notification));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Notification));

        /// <summary>
        /// Defaults to true, unlike this control's other flags, which default to false, so the icon
        /// shows unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty IsIconVisibleProperty =
            DependencyProperty.Register(nameof(IsIconVisible), typeof(bool), typeof(Notification), new PropertyMetadata(true));

        public static readonly DependencyProperty InnerHorizontalAligmentProperty =
            DependencyProperty.Register(nameof(InnerHorizontalAligment), typeof(HorizontalAlignment), typeof(Notification));

        public static readonly DependencyProperty CaptionMarginProperty =
            DependencyProperty.Register(nameof(CaptionMargin), typeof(Thickness), typeof(Notification));

        /// <summary>
        /// Defaults to false, so CloseNotification and the close command do nothing until this is
        /// set.
        /// </summary>
        public static readonly DependencyProperty IsCloseableProperty =
            DependencyProperty.Register(nameof(IsCloseable), typeof(bool), typeof(Notification));

        #endregion

        static Notification()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Notification),
                new FrameworkPropertyMetadata(typeof(Notification)));
        }

        /// <summary>
        /// The command is created once per instance. Its action ignores any command parameter and
        /// always calls CloseNotification.
        /// </summary>
        public Notification()
        {
            CloseErrorNotificationCommand = new DelegateCommand(() => CloseNotification());
        }

        /// <summary>
        /// Collapsed removes the control from layout rather than just hiding it. Assigning
        /// Visibility sets a local value, which takes precedence over a style setter.
        /// </summary>
        public void CloseNotification()
        {
            if (!IsCloseable) return;
            Visibility = Visibility.Collapsed;
        }

        #region CLR Properties

        public AttentionType AttentionType
        {
            get { return (AttentionType)GetValue(AttentionTypeProperty); }
            set { SetValue(AttentionTypeProperty, value); }
        }

        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public object Action
        {
            get { return GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        public ActionLocation ActionLocation
        {
            get { return (ActionLocation)GetValue(ActionLocationProperty); }
            set { SetValue(ActionLocationProperty, value); }
        }

        public bool IsCustomIcon
        {
            get { return (bool)GetValue(IsCustomIconProperty); }
            set { SetValue(IsCustomIconProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool IsIconVisible
        {
            get { return (bool)GetValue(IsIconVisibleProperty); }
            set { SetValue(IsIconVisibleProperty, value); }
        }

        public HorizontalAlignment InnerHorizontalAligment
        {
            get { return (HorizontalAlignment)GetValue(InnerHorizontalAligmentProperty); }
            set { SetValue(InnerHorizontalAligmentProperty, value); }
        }

        public Thickness CaptionMargin
        {
            get { return (Thickness)GetValue(CaptionMarginProperty); }
            set { SetValue(CaptionMarginProperty, value); }
        }
        
        /// <summary>
        /// A plain CLR property with a private setter and no change notification. It is assigned
        /// only in the constructor, so a binding reads it once.
        /// </summary>
        public ICommand CloseErrorNotificationCommand { get; private set; }

        public bool IsCloseable
        {
            get { return (bool)GetValue(IsCloseableProperty); }
            set { SetValue(IsCloseableProperty, value); }
        }

        #endregion
    }
}
