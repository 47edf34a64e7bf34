/*
 * Carries icon settings on a host element through attached properties and wires a state-driven
 * brush for icons. Most properties only store values for styles and templates to read, and
 * StateConverter is the only one with a change callback. When it is set on a Path or an Image, the
 * callback waits until the element is loaded. It then binds the State of the nearest ButtonBase
 * ancestor through ResFromCollectionExtension, together with the StateConverter collection, onto
 * the Path's Fill or the Image's SvgBrush. On any other element type the value is only stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using NorveVia.UI.Framework.UiKit.Localization.Markup.Converting;
using VisualStateService = NorveVia.UI.Framework.UiKit.Controls.VisualStates.StateService;
using ImageProps = NorveVia.UI.Framework.UiKit.Controls.Properties.ImageProps;

namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors
{
    public static class IconBehavior
    {
        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.RegisterAttached("Style", typeof(Style), typeof(IconBehavior));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(IconBehavior));

        /// <summary>
        /// Defaults to LeftToRight instead of following the host's FlowDirection; plain
        /// PropertyMetadata sets no Inherits flag, so a right-to-left parent does not change it.
        /// </summary>
        public static readonly DependencyProperty IconFlowDirectionProperty =
            DependencyProperty.RegisterAttached(
                "IconFlowDirection",
                typeof(FlowDirection),
                typeof(IconBehavior),
                new PropertyMetadata(FlowDirection.LeftToRight));

        /// <summary>
        /// Kept apart from Style, and nothing here combines the two, so any merging is left to
        /// whatever reads them.
        /// </summary>
        public static readonly DependencyProperty AdditionalStyleProperty =
            DependencyProperty.RegisterAttached("AdditionalStyle", typeof(Style), typeof(IconBehavior));

        /// <summary>
        /// The default must be written as the double 16.0: WPF checks a metadata default against
        /// the registered type, and an int literal 16 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(double), typeof(IconBehavior), new PropertyMetadata(16.0));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.RegisterAttached("Height", typeof(double), typeof(IconBehavior), new PropertyMetadata(16.0));

        /// <summary>
        /// This is the only attached property here that reacts to being set; because its default is
        /// null, the callback does not run until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty StateConverterProperty =
            DependencyProperty.RegisterAttached(
                "StateConverter",
                typeof(ResourceCollection),
                typeof(IconBehavior),
                new PropertyMetadata(null, OnStateConverterChanged));

        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.RegisterAttached(
                "Location",
                typeof(IconLocation),
                typeof(IconBehavior),
                new PropertyMetadata(IconLocation.Left));

        /// <summary>
        /// No default is given, so Margin reads as a zero Thickness on all four sides until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(IconBehavior));

        /// <summary>
        /// Defaults to Center; like Location and Margin, it is only stored in this class.
        /// </summary>
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.RegisterAttached(
                "VerticalAlignment",
                typeof(VerticalAlignment),
                typeof(IconBehavior),
                new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// Geometry value with no default: it reads null until set, and nothing in this class draws
        /// it.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.RegisterAttached("Data", typeof(Geometry), typeof(IconBehavior));
        /// <summary>
        /// The four state brushes have no defaults and are never read in this class; they are
        /// separate from the StateConverter route, which builds its binding from a resource
        /// collection.
        /// </summary>
        public static readonly DependencyProperty BrushDisabledProperty =
            DependencyProperty.RegisterAttached("BrushDisabled", typeof(Brush), typeof(IconBehavior));
        public static readonly DependencyProperty BrushHoverProperty =
            DependencyProperty.RegisterAttached("BrushHover", typeof(Brush), typeof(IconBehavior));
        public static readonly DependencyProperty BrushNormalProperty =
            DependencyProperty.RegisterAttached("BrushNormal", typeof(Brush), typeof(IconBehavior));
        public static readonly DependencyProperty BrushPressedProperty =
            DependencyProperty.RegisterAttached("BrushPressed", typeof(Brush), typeof(IconBehavior));

        public static Style GetStyle(DependencyObject obj)
        { return (Style)obj.GetValue(StyleProperty); }
        public static void SetStyle(DependencyObject obj, Style value)
        { obj.SetValue(StyleProperty, value); }

        public static ImageSource GetImageSource(DependencyObject obj)
        { return (ImageSource)obj.GetValue(ImageSourceProperty); }
        public static void SetImageSource(DependencyObject obj, ImageSource value)
        { obj.SetValue(ImageSourceProperty, value); }

        public static FlowDirection GetIconFlowDirection(DependencyObject obj)
        { return (FlowDirection)obj.GetValue(IconFlowDirectionProperty); }
        public static void SetIconFlowDirection(DependencyObject obj, FlowDirection value)
        { obj.SetValue(IconFlowDirectionProperty, value); }

        public static Style GetAdditionalStyle(DependencyObject obj)
        { return (Style)obj.GetValue(AdditionalStyleProperty); }
        public static void SetAdditionalStyle(DependencyObject obj, Style value)
        { obj.SetValue(AdditionalStyleProperty, value); }

        //------------------ Icon Size -------------------------
        public static double GetWidth(DependencyObject obj)
        { return (double)obj.GetValue(WidthProperty); }
        public static void SetWidth(DependencyObject obj, double value)
        { obj.SetValue(WidthProperty, value); }

        public static double GetHeight(DependencyObject obj)
        { return (double)obj.GetValue(HeightProperty); }
        public static void SetHeight(DependencyObject obj, double value)
        { obj.SetValue(HeightProperty, value); }

        public static ResourceCollection GetStateConverter(DependencyObject obj)
        { return (ResourceCollection)obj.GetValue(StateConverterProperty); }

        public static void SetStateConverter(DependencyObject obj, ResourceCollection value)
        { obj.SetValue(StateConverterProperty, value); }

        /// <summary>
        /// Reacts only to Path and Image. The two types are disjoint, so at most one branch runs,
        /// and any other element just keeps the stored value.
        /// </summary>
        private static void OnStateConverterChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject is Path path)
            {
                // Builds the binding at once if the element is already loaded, otherwise on
                // Loaded; either way GetStateConverter is read at build time, so the latest
                // collection is used.
                if (path.IsLoaded)
                {
                    SetFillProperty(path);
                }
                else
                {
                    // The lambda is never unsubscribed, so every later Loaded event, for example
                    // after the Path is removed and re-added, rebuilds the Fill binding, and each
                    // change made before the first load adds another such handler.
                    path.Loaded += (sender, args) => SetFillProperty(path);
                }
            }

            if (dependencyObject is Image image)
            {
                if (image.IsLoaded)
                {
                    SetVectorBrush(image);
                }
                else
                {
                    // Same deferral as for the Path, ending in SetVectorBrush.
                    image.Loaded += (sender, args) => SetVectorBrush(image);
                }
            }
        }

        /// <summary>
        /// Binds Fill to the StateService.State of the nearest ButtonBase ancestor, passed through
        /// ResFromCollectionExtension with the current collection; SetBinding replaces any Fill
        /// value or earlier binding set locally on the Path.
        /// </summary>
        private static void SetFillProperty(Path path)
        {
            // AncestorLevel 1 selects the closest ButtonBase above the element; a Path that sits
            // outside any button has no source for this binding.
            Binding stateBind = new()
            {
                Path = new PropertyPath(VisualStateService.StateProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ButtonBase), 1),
            };

            // Only Collection and Source are set here; how a state value selects an entry from the
            // collection is decided inside ResFromCollectionExtension.
            var res = new ResFromCollectionExtension
            {
                Collection = GetStateConverter(path),
                Source = stateBind,
            };

            path.SetBinding(Shape.FillProperty, res.ProvideBinding(path));
        }

        /// <summary>
        /// Mirrors SetFillProperty with the same ancestor state binding and collection, but targets
        /// the SvgBrush attached property from ImageProps, because an Image has no Fill.
        /// </summary>
        private static void SetVectorBrush(Image image)
        {
            Binding stateBind = new()
            {
                Path = new PropertyPath(VisualStateService.StateProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ButtonBase), 1),
            };

            var res = new ResFromCollectionExtension
            {
                Collection = GetStateConverter(image),
                Source = stateBind,
            };

            image.SetBinding(ImageProps.SvgBrushProperty, res.ProvideBinding(image));
        }

        public static IconLocation GetLocation(DependencyObject obj)
        { return (IconLocation)obj.GetValue(LocationProperty); }
        public static void SetLocation(DependencyObject obj, IconLocation value)
        { obj.SetValue(LocationProperty, value); }

        public static Thickness GetMargin(DependencyObject obj)
        { return (Thickness)obj.GetValue(MarginProperty); }
        public static void SetMargin(DependencyObject obj, Thickness value)
        { obj.SetValue(MarginProperty, value); }

        public static VerticalAlignment GetVerticalAlignment(DependencyObject obj)
        { return (VerticalAlignment)obj.GetValue(VerticalAlignmentProperty); }
        public static void SetVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        { obj.SetValue(VerticalAlignmentProperty, value); }

        //------------------ Icon Data -------------------------
        public static Geometry GetData(DependencyObject obj)
        { return (Geometry)obj.GetValue(DataProperty); }
        public static void SetData(DependencyObject obj, Geometry value)
        { obj.SetValue(DataProperty, value); }

        //------------------ Icon Brushes -------------------------
        public static Brush GetBrushDisabled(DependencyObject obj)
        { return (Brush)obj.GetValue(BrushDisabledProperty); }
        public static void SetBrushDisabled(DependencyObject obj, Brush value)
        { obj.SetValue(BrushDisabledProperty, value); }

        public static Brush GetBrushHover(DependencyObject obj)
        { return (Brush)obj.GetValue(BrushHoverProperty); }
        public static void SetBrushHover(DependencyObject obj, Brush value)
        { obj.SetValue(BrushHoverProperty, value); }

        public static Brush GetBrushNormal(DependencyObject obj)
        { return (Brush)obj.GetValue(BrushNormalProperty); }
        public static void SetBrushNormal(DependencyObject obj, Brush value)
        { obj.SetValue(BrushNormalProperty, value); }

        public static Brush GetBrushPressed(DependencyObject obj)
        { return (Brush)obj.GetValue(BrushPressedProperty); }
        public static void SetBrushPressed(DependencyObject obj, Brush value)
        { obj.SetValue(BrushPressedProperty, value); }
    }
}
