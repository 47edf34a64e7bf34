/*
 * Content control that frames tooltip content and can let the user resize another element by
 * dragging a grip. All of its dependency properties and its default style key are set up in the
 * static constructor, so the static readonly fields are assigned before any instance is created.
 * When the template is applied, a Thumb named PART_ResizeThumb, if the template has one, is hooked
 * up so that each drag step grows or shrinks ResizeTarget. The new width and height are held at or
 * above the target's own minimum size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.ToolTipDecorator
{
    public class ToolTipDecorator : ContentControl
    {
        static ToolTipDecorator()
        {
            // Defaults: resizing off, no resize target, shadow on; the effect, brush and margin
            // get their types' defaults.
            CanResizeProperty = DependencyProperty.Register("CanResize", typeof(bool), typeof(ToolTipDecorator), new PropertyMetadata(false));
            ResizeTargetProperty = DependencyProperty.Register("ResizeTarget", typeof(FrameworkElement), typeof(ToolTipDecorator), new PropertyMetadata(null));
            HasShadowProperty = DependencyProperty.Register("HasShadow", typeof(bool), typeof(ToolTipDecorator), new PropertyMetadata(true));
            DropShadowEffectProperty = DependencyProperty.Register("DropShadowEffect", typeof(Effect), typeof(ToolTipDecorator));
            ThumbBorderBrushProperty = DependencyProperty.Register("ThumbBorderBrush", typeof(Brush), typeof(ToolTipDecorator));
            MarginTooltipProperty = DependencyProperty.Register("MarginTooltip", typeof(Thickness), typeof(ToolTipDecorator));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolTipDecorator), new FrameworkPropertyMetadata(typeof(ToolTipDecorator)));
        }

        /// <summary>
        /// Declared without initializers because the static constructor assigns each of them.
        /// </summary>
        public static readonly DependencyProperty CanResizeProperty;
        public static readonly DependencyProperty ResizeTargetProperty;
        public static readonly DependencyProperty HasShadowProperty;
        public static readonly DependencyProperty DropShadowEffectProperty;
        public static readonly DependencyProperty ThumbBorderBrushProperty;
        public static readonly DependencyProperty MarginTooltipProperty;

        /// <summary>
        /// Template part looked up in OnApplyTemplate; it stays null when the template lacks it,
        /// and then dragging resizes nothing.
        /// </summary>
        private Thumb _resizeThumb;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Attach events handler
            _resizeThumb = Template.FindName("PART_ResizeThumb", this) as Thumb;

            if (_resizeThumb != null)
            {
                _resizeThumb.DragDelta += ResizeDecoratorOnDragDelta;
            }
        }

        private void ResizeDecoratorOnDragDelta(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            // Each DragDelta reports movement since the previous event, so it is added to the
            // target's current size. With an unset (NaN) Height the sum stays NaN, the comparison
            // below is false, and the height snaps to MinHeight.
            var height = ResizeTarget.Height + dragDeltaEventArgs.VerticalChange;
            var width = ResizeTarget.Width + dragDeltaEventArgs.HorizontalChange;
            // Falls back to MinWidth when the new width does not exceed MinWidth; e.g. Width 100
            // and a drag of -250 gives -50, so MinWidth is used.
            width = width > ResizeTarget.MinWidth ? width : ResizeTarget.MinWidth;
            // Same floor for height; e.g. Height 80, a drag of +30 and MinHeight 50 give 110,
            // while a drag of -60 gives 20 and falls back to 50.
            height = height > ResizeTarget.MinHeight ? height : ResizeTarget.MinHeight;
            ResizeTarget.Width = width;
            ResizeTarget.Height = height;
        }

        public bool CanResize
        {
            get => (bool)GetValue(CanResizeProperty);
            set => SetValue(CanResizeProperty, value);
        }
        /// <summary>
        /// Element whose own Width, Height, MinWidth and MinHeight the thumb reads and writes; the
        /// decorator's size is not touched.
        /// </summary>
        public FrameworkElement ResizeTarget
        {
            get => (FrameworkElement)GetValue(ResizeTargetProperty);
            set => SetValue(ResizeTargetProperty, value);
        }
        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }
        public Effect DropShadowEffect
        {
            get => (Effect)GetValue(DropShadowEffectProperty);
            set => SetValue(DropShadowEffectProperty, value);
        }
        public Brush ThumbBorderBrush
        {
            get => (Brush)GetValue(ThumbBorderBrushProperty);
            set => SetValue(ThumbBorderBrushProperty, value);
        }
        public Thickness MarginTooltip
        {
            get => (Thickness)GetValue(MarginTooltipProperty);
            set => SetValue(MarginTooltipProperty, value);
        }
    }
}
