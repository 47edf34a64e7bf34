/*
 * Holds the header content for a WPF window frame: whether to show an icon and a title, primary
 * and secondary title objects, a collection of button elements and a corner radius. When the
 * control first loads, and whenever CornerRadius changes, the last element in Buttons gets its
 * corners set through CornerBehavior. Only the top-right value is taken from CornerRadius and the
 * other three corners are zeroed. Buttons added at other times are not reshaped until one of those
 * two triggers happens again.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame
{
    public class WindowFrameHeader : Control
    {
        public WindowFrameHeader()
        {
            // Each header gets its own collection here instead of through a metadata default,
            // which every instance would share.
            Buttons = new ObservableCollection<FrameworkElement>();

            // OnLoaded removes itself after it runs, so the load-time corner pass happens once per
            // instance.
            Loaded += OnLoaded;
        }

        public static readonly DependencyProperty ShowIconProperty = 
            DependencyProperty.Register(nameof(ShowIcon), typeof(bool), typeof(WindowFrameHeader));   

        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);
            set => SetValue(ShowIconProperty, value);
        }

        public static readonly DependencyProperty ShowTitleProperty =
            DependencyProperty.Register(nameof(ShowTitle), typeof(bool), typeof(WindowFrameHeader));

        public bool ShowTitle
        {
            get => (bool)GetValue(ShowTitleProperty);
            set => SetValue(ShowTitleProperty, value);
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(WindowFrameHeader));

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Attached property that can be set on any DependencyObject; nothing in this class reads
        /// it.
        /// </summary>
        public static readonly DependencyProperty HideSecondaryTitleProperty =
            DependencyProperty.RegisterAttached("HideSecondaryTitle", typeof(bool), typeof(WindowFrameHeader));

        public static bool GetHideSecondaryTitle(DependencyObject obj) => (bool)obj.GetValue(HideSecondaryTitleProperty);
        public static void SetHideSecondaryTitle(DependencyObject obj, bool value) => obj.SetValue(HideSecondaryTitleProperty, value);

        public static readonly DependencyProperty SecondaryTitleProperty =
            DependencyProperty.Register(nameof(SecondaryTitle), typeof(object), typeof(WindowFrameHeader));

        public object SecondaryTitle
        {
            get => GetValue(SecondaryTitleProperty);
            set => SetValue(SecondaryTitleProperty, value);
        }

        public static readonly DependencyProperty ButtonsProperty =
           DependencyProperty.Register(nameof(Buttons), typeof(ObservableCollection<FrameworkElement>), typeof(WindowFrameHeader));

        public ObservableCollection<FrameworkElement> Buttons
        {
            get => (ObservableCollection<FrameworkElement>)GetValue(ButtonsProperty);
            set => SetValue(ButtonsProperty, value);
        }


        /// <summary>
        /// Every change runs OnCornerRadiusChanged, so the last button follows the header's
        /// top-right corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(WindowFrameHeader),
                new PropertyMetadata(OnCornerRadiusChanged));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetButtonCorner();

            // Unsubscribing stops a second pass if the control is unloaded and loaded again.
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// The property is registered on WindowFrameHeader, so d is the header whose radius
        /// changed.
        /// </summary>
        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowFrameHeader)d).SetButtonCorner();
        }

        private void SetButtonCorner()
        {
            // An empty Buttons gives null and nothing is changed. For example, CornerRadius
            // 8,8,8,8 gives the last button 0,8,0,0 (top-left, top-right, bottom-right,
            // bottom-left).
            var lastButton = Buttons.LastOrDefault();

            if (lastButton is not null)
                CornerBehavior.SetRadius(lastButton, new CornerRadius()
                {
                    TopLeft = 0,
                    TopRight = CornerRadius.TopRight,
                    BottomLeft = 0,
                    BottomRight = 0
                });
        }
    }
}
