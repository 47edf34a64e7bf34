/*
 * Defines a lookless WPF control that holds the parts of an alert as dependency properties:
 * header, image, description, action and footer content, a link, a details view and an attention
 * type. A style or template can bind to each of these properties. The static constructor registers
 * every property and keys the default style to this type, so the control's look comes from a style
 * and not from code. Each instance gets its own ActionList collection. Once loaded, the control
 * copies its ShowActivated flag onto the Window that hosts it. Icon and ProductType are attached
 * properties, which can be set on any DependencyObject through static accessors.
 */
using NorveVia.UI.Framework.Guards;
using NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame;
using NorveVia.Pure.RestoreTool.Visuals.Enums;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.AlertControl
{
    /// <summary>
    /// Derives from Control, not ContentControl, so there is no single Content slot; each part of
    /// the alert has its own property below.
    /// </summary>
    public class AlertControl : Control
    {
        /// <summary>
        /// These handles stay null until the static constructor assigns them, and the runtime runs
        /// that constructor before any instance or static member of the type is used.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty;
        public static readonly DependencyProperty HeaderContentProperty;
        public static readonly DependencyProperty ComponentProperty;
        public static readonly DependencyProperty AlertImageTextContentProperty;
        public static readonly DependencyProperty AlertImageContentProperty;
        public static readonly DependencyProperty DescriptionContentProperty;
        public static readonly DependencyProperty ActionListProperty;
        public static readonly DependencyProperty ActionContentProperty;
        public static readonly DependencyProperty AdditionalActionContentProperty;
        public static readonly DependencyProperty FooterContentProperty;
        public static readonly DependencyProperty FooterContentMarginProperty;
        public static readonly DependencyProperty AttentionTypeProperty;
        public static readonly DependencyProperty InformationCommandProperty;
        public static readonly DependencyProperty FrameButtonTypeProperty;
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty ProductTypeProperty;
        public static readonly DependencyProperty AlertImageStretchProperty;
        public static readonly DependencyProperty AlertImageWidthProperty;
        public static readonly DependencyProperty AlertImageHeightProperty;
        public static readonly DependencyProperty LinkTextProperty;
        public static readonly DependencyProperty LinkCommandProperty;
        public static readonly DependencyProperty IsDetailsVisibleProperty;
        public static readonly DependencyProperty DetailsGoBackCommandProperty;
        public static readonly DependencyProperty DetailsHeaderProperty;
        public static readonly DependencyProperty DetailsDescriptionHeaderProperty;
        public static readonly DependencyProperty DetailsDescriptionProperty;

        /// <summary>
        /// Registers every property once for the type. A property registered without metadata takes
        /// its type's default: null for strings, objects, images and commands, 0 for
        /// AlertImageWidth and AlertImageHeight, a zero Thickness for FooterContentMargin, and
        /// Stretch.None for AlertImageStretch.
        /// </summary>
        static AlertControl()
        {
            HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(AlertControl));
            HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(object), typeof(AlertControl), new PropertyMetadata((object)null));
            ComponentProperty = DependencyProperty.Register("Component", typeof(object), typeof(AlertControl));
            AlertImageTextContentProperty = DependencyProperty.Register("AlertImageTextContent", typeof(object), typeof(AlertControl));
            // Typed as ImageSource, unlike AlertImageTextContent, which can hold any content
            // object.
            AlertImageContentProperty = DependencyProperty.Register("AlertImageContent", typeof(ImageSource), typeof(AlertControl));
            DescriptionContentProperty = DependencyProperty.Register("DescriptionContent", typeof(object), typeof(AlertControl));
            // The metadata default is null. The constructor gives each instance its own
            // collection, because a collection placed in shared metadata would be one list used by
            // every AlertControl.
            ActionListProperty = DependencyProperty.Register("ActionList", typeof(ObservableCollection<UIElement>), typeof(AlertControl), new PropertyMetadata((object)null));
            ActionContentProperty = DependencyProperty.Register("ActionContent", typeof(object), typeof(AlertControl));
            AdditionalActionContentProperty = DependencyProperty.Register("AdditionalActionContent", typeof(object), typeof(AlertControl));
            FooterContentProperty = DependencyProperty.Register("FooterContent", typeof(object), typeof(AlertControl));
            FooterContentMarginProperty = DependencyProperty.Register("FooterContentMargin", typeof(Thickness), typeof(AlertControl));
            // A new alert is a Success alert until AttentionType is set.
            AttentionTypeProperty = DependencyProperty.Register("AttentionType", typeof(AttentionType), typeof(AlertControl), new PropertyMetadata(AttentionType.Success));
            InformationCommandProperty = DependencyProperty.Register("InformationCommand", typeof(ICommand), typeof(AlertControl), new PropertyMetadata((object)null));
            // The frame button starts as the Help value of WindowFrameButtonType.
            FrameButtonTypeProperty = DependencyProperty.Register("FrameButtonType", typeof(WindowFrameButtonType), typeof(AlertControl), new PropertyMetadata(WindowFrameButtonType.Help));
            // RegisterAttached lets Icon and ProductType be stored on any element through the
            // static Get and Set methods below, not only on an AlertControl.
            IconProperty = DependencyProperty.RegisterAttached("Icon", typeof(ImageSource), typeof(AlertControl));
            ProductTypeProperty = DependencyProperty.RegisterAttached("ProductType", typeof(string), typeof(AlertControl));
            AlertImageStretchProperty = DependencyProperty.Register("AlertImageStretch", typeof(Stretch), typeof(AlertControl));
            AlertImageWidthProperty = DependencyProperty.Register("AlertImageWidth", typeof(double), typeof(AlertControl));
            AlertImageHeightProperty = DependencyProperty.Register("AlertImageHeight", typeof(double), typeof(AlertControl));
            LinkTextProperty = DependencyProperty.Register("LinkText", typeof(string), typeof(AlertControl));
            LinkCommandProperty = DependencyProperty.Register("LinkCommand", typeof(ICommand), typeof(AlertControl));
            // The details view starts hidden. IsDetailsVisible, the Details texts and
            // DetailsGoBackCommand are separate properties, and this class only stores them, so
            // nothing here switches between views.
            IsDetailsVisibleProperty = DependencyProperty.Register("IsDetailsVisible", typeof(bool), typeof(AlertControl), new PropertyMetadata(false));
            DetailsGoBackCommandProperty = DependencyProperty.Register("DetailsGoBackCommand", typeof(ICommand), typeof(AlertControl), new PropertyMetadata((object)null));
            DetailsHeaderProperty = DependencyProperty.Register("DetailsHeader", typeof(string), typeof(AlertControl));
            DetailsDescriptionHeaderProperty = DependencyProperty.Register("DetailsDescriptionHeader", typeof(string), typeof(AlertControl));
            DetailsDescriptionProperty = DependencyProperty.Register("DetailsDescription", typeof(string), typeof(AlertControl));
            // WPF then looks up the default style by the AlertControl type. Without this line the
            // control would use the plain Control style and would have no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlertControl), new FrameworkPropertyMetadata(typeof(AlertControl)));
        }

        public AlertControl()
        {
            // This is a local value, so it outranks style setters. A binding or a direct set on
            // ActionList still replaces it.
            ActionList = new ObservableCollection<UIElement>();
            // Set before the Loaded handler reads it, so a caller can change it between
            // construction and load, for example in an object initializer.
            ShowActivated = true;
            // Loaded can fire more than once if the control is removed and added again. Each time,
            // OnLoaded runs again.
            Loaded += (o, e) => OnLoaded();
        }

        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be bound or styled. It is
        /// read only in OnLoaded, so a change made after load reaches the window only if Loaded
        /// fires again.
        /// </summary>
        public bool ShowActivated { get; set; }

        /// <summary>
        /// A string header. HeaderContent is a separate object slot, and nothing in this class ties
        /// the two together.
        /// </summary>
        public string HeaderText
        {
            get
            {
                return (string)GetValue(HeaderTextProperty);
            }

            set
            {
                SetValue(HeaderTextProperty, value);
            }
        }

        public object HeaderContent
        {
            get
            {
                return GetValue(HeaderContentProperty);
            }

            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        public object Component
        {
            get
            {
                return GetValue(ComponentProperty);
            }

            set
            {
                SetValue(ComponentProperty, value);
            }
        }

        public object AlertImageTextContent
        {
            get
            {
                return GetValue(AlertImageTextContentProperty);
            }

            set
            {
                SetValue(AlertImageTextContentProperty, value);
            }
        }

        public ImageSource AlertImageContent
        {
            get
            {
                return (ImageSource)GetValue(AlertImageContentProperty);
            }

            set
            {
                SetValue(AlertImageContentProperty, value);
            }
        }

        public object DescriptionContent
        {
            get
            {
                return GetValue(DescriptionContentProperty);
            }

            set
            {
                SetValue(DescriptionContentProperty, value);
            }
        }

        /// <summary>
        /// Adding to or removing from this collection raises collection-change notifications.
        /// Assigning a new collection replaces the whole list.
        /// </summary>
        public ObservableCollection<UIElement> ActionList
        {
            get
            {
                return (ObservableCollection<UIElement>)GetValue(ActionListProperty);
            }

            set
            {
                SetValue(ActionListProperty, value);
            }
        }

        public object ActionContent
        {
            get
            {
                return GetValue(ActionContentProperty);
            }

            set
            {
                SetValue(ActionContentProperty, value);
            }
        }

        public object AdditionalActionContent
        {
            get
            {
                return GetValue(AdditionalActionContentProperty);
            }

            set
            {
                SetValue(AdditionalActionContentProperty, value);
            }
        }

        public object FooterContent
        {
            get
            {
                return GetValue(FooterContentProperty);
            }

            set
            {
                SetValue(FooterContentProperty, value);
            }
        }

        public Thickness FooterContentMargin
        {
            get
            {
                return (Thickness)GetValue(FooterContentMarginProperty);
            }

            set
            {
                SetValue(FooterContentMarginProperty, value);
            }
        }

        public AttentionType AttentionType
        {
            get
            {
                return (AttentionType)GetValue(AttentionTypeProperty);
            }

            set
            {
                SetValue(AttentionTypeProperty, value);
            }
        }

        /// <summary>
        /// This class only stores the command and never executes it. The same holds for LinkCommand
        /// and DetailsGoBackCommand.
        /// </summary>
        public ICommand InformationCommand
        {
            get
            {
                return (ICommand)GetValue(InformationCommandProperty);
            }

            set
            {
                SetValue(InformationCommandProperty, value);
            }
        }

        public WindowFrameButtonType FrameButtonType
        {
            get
            {
                return (WindowFrameButtonType)GetValue(FrameButtonTypeProperty);
            }

            set
            {
                SetValue(FrameButtonTypeProperty, value);
            }
        }

        /// <summary>
        /// obj must not be null, because the call is made on it directly. The result is null where
        /// no Icon was set.
        /// </summary>
        public static ImageSource GetIcon(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(IconProperty);
        }

        public static void SetIcon(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(IconProperty, value);
        }

        /// <summary>
        /// Stores the product type string on element. GetProductType returns null where none was
        /// set.
        /// </summary>
        public static void SetProductType(DependencyObject element, string value)
        {
            element.SetValue(ProductTypeProperty, value);
        }

        public static string GetProductType(DependencyObject element)
        {
            return (string)element.GetValue(ProductTypeProperty);
        }

        public Stretch AlertImageStretch
        {
            get
            {
                return (Stretch)GetValue(AlertImageStretchProperty);
            }

            set
            {
                SetValue(AlertImageStretchProperty, value);
            }
        }

        public double AlertImageWidth
        {
            get
            {
                return (double)GetValue(AlertImageWidthProperty);
            }

            set
            {
                SetValue(AlertImageWidthProperty, value);
            }
        }

        public double AlertImageHeight
        {
            get
            {
                return (double)GetValue(AlertImageHeightProperty);
            }

            set
            {
                SetValue(AlertImageHeightProperty, value);
            }
        }

        public string LinkText
        {
            get
            {
                return (string)GetValue(LinkTextProperty);
            }

            set
            {
                SetValue(LinkTextProperty, value);
            }
        }

        public ICommand LinkCommand
        {
            get
            {
                return (ICommand)GetValue(LinkCommandProperty);
            }

            set
            {
                SetValue(LinkCommandProperty, value);
            }
        }

        public bool IsDetailsVisible
        {
            get
            {
                return (bool)GetValue(IsDetailsVisibleProperty);
            }

            set
            {
                SetValue(IsDetailsVisibleProperty, value);
            }
        }

        public ICommand DetailsGoBackCommand
        {
            get
            {
                return (ICommand)GetValue(DetailsGoBackCommandProperty);
            }

            set
            {
                SetValue(DetailsGoBackCommandProperty, value);
            }
        }

        public string DetailsHeader
        {
            get
            {
                return (string)GetValue(DetailsHeaderProperty);
            }

            set
            {
                SetValue(DetailsHeaderProperty, value);
            }
        }

        public string DetailsDescriptionHeader
        {
            get
            {
                return (string)GetValue(DetailsDescriptionHeaderProperty);
            }

            set
            {
                SetValue(DetailsDescriptionHeaderProperty, value);
            }
        }

        public string DetailsDescription
        {
            get
            {
                return (string)GetValue(DetailsDescriptionProperty);
            }

            set
            {
                SetValue(DetailsDescriptionProperty, value);
            }
        }

        /// <summary>
        /// Copies the current ShowActivated value onto the host window on every load.
        /// </summary>
        private void OnLoaded()
        {
            // Window.GetWindow returns null when the control is not inside a Window. The guard
            // checks for that case before the flag is written.
            var window = Window.GetWindow(this);
            Guard.IsNotNull(window, "window must be not null.");
            window.ShowActivated = ShowActivated;
        }
    }
}
