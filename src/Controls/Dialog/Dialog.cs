/*
 * Defines a templated content control that adds header, footer and extra content regions,
 * paddings, a corner radius, separator flags and an optional close button with its command. The
 * class holds these values as dependency properties so that its default style's template can bind
 * to them. It reacts to none of these values itself: it has no change callbacks, and no method
 * reads or combines them. Its only code outside the property declarations points WPF at a default
 * style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.Dialog
{
    public class Dialog : ContentControl
    {
        #region Depedency Properties

        /// <summary>
        /// Typed as object, so the header can hold plain text or a whole element tree. It is
        /// registered without metadata, so it defaults to null.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register(nameof(HeaderContent), typeof(object), typeof(Dialog));

        public static readonly DependencyProperty FooterContentProperty =
            DependencyProperty.Register(nameof(FooterContent), typeof(object), typeof(Dialog));
        /// <summary>
        /// The header padding defaults to a zero Thickness. Because Thickness is a value type, each
        /// read returns its own copy of the default.
        /// </summary>
        public static readonly DependencyProperty HeaderPaddingProperty =
            DependencyProperty.Register(nameof(HeaderPadding), typeof(Thickness), typeof(Dialog), 
                new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// The footer defaults to 10 units of padding on every side, unlike the header, which has
        /// none.
        /// </summary>
        public static readonly DependencyProperty FooterPaddingProperty =
            DependencyProperty.Register(nameof(FooterPadding), typeof(Thickness), typeof(Dialog), 
                new PropertyMetadata(new Thickness(10, 10, 10, 10)));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(Dialog));

        /// <summary>
        /// It is registered without metadata, so it defaults to false. The separator, like the
        /// header separator and the close button, stays off until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty ShowFooterSeparatorProperty =
            DependencyProperty.Register(nameof(ShowFooterSeparator), typeof(bool), typeof(Dialog));

        public static readonly DependencyProperty HasCloseButtonProperty =
            DependencyProperty.Register(nameof(HasCloseButton), typeof(bool), typeof(Dialog));

        /// <summary>
        /// The class never executes this command itself; it only stores it for whatever the
        /// template attaches it to.
        /// </summary>
        public static readonly DependencyProperty CloseButtonCommandProperty =
            DependencyProperty.Register(nameof(CloseButtonCommand), typeof(ICommand), typeof(Dialog));

        public static readonly DependencyProperty ShowHeaderSeparatorProperty =
            DependencyProperty.Register(nameof(ShowHeaderSeparator), typeof(bool), typeof(Dialog));


        public static readonly DependencyProperty AdditionalContentProperty =
            DependencyProperty.Register(nameof(AdditionalContent), typeof(object), typeof(Dialog));


        #endregion
        /// <summary>
        /// Overriding the default style key makes WPF look up a style keyed by typeof(Dialog)
        /// rather than the ContentControl style. Without it, the control renders like a plain
        /// ContentControl and none of the extra properties appear.
        /// </summary>
        static Dialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Dialog),
                new FrameworkPropertyMetadata(typeof(Dialog)));
        }

        #region CLR Properties

        public object HeaderContent
        {
            get => GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        public object FooterContent
        {
            get => GetValue(FooterContentProperty);
            set => SetValue(FooterContentProperty, value);
        }
        public Thickness HeaderPadding
        {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }
        public Thickness FooterPadding
        {
            get { return (Thickness)GetValue(FooterPaddingProperty); }
            set { SetValue(FooterPaddingProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool ShowFooterSeparator
        {
            get { return (bool)GetValue(ShowFooterSeparatorProperty); }
            set { SetValue(ShowFooterSeparatorProperty, value); }
        }

        public bool HasCloseButton
        {
            get { return (bool)GetValue(HasCloseButtonProperty); }
            set { SetValue(HasCloseButtonProperty, value); }
        }

        public ICommand CloseButtonCommand
        {
            get { return (ICommand)GetValue(CloseButtonCommandProperty); }
            set { SetValue(CloseButtonCommandProperty, value); }
        }

        public bool ShowHeaderSeparator
        {
            get { return (bool)GetValue(ShowHeaderSeparatorProperty); }
            set { SetValue(ShowHeaderSeparatorProperty, value); }
        }

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }
        #endregion

        public Dialog()
        {
        }
    }
}
