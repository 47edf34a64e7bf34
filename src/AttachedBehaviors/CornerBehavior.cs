/*
 * Holds a corner radius on any element through two attached properties that have no change
 * callbacks, so they take effect only where a style or template binds to them.
 */
using System.Windows;

namespace NorveVia.Pure.RestoreTool.Visuals.AttachedBehaviors
{
    public static class CornerBehavior
    {
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.RegisterAttached("Radius", typeof(CornerRadius), typeof(CornerBehavior));

        /// <summary>
        /// Uniform radius as a plain double; it is stored separately from Radius and nothing here
        /// keeps the two in sync.
        /// </summary>
        public static readonly DependencyProperty RadiusDoubleProperty =
            DependencyProperty.RegisterAttached("RadiusDouble", typeof(double), typeof(CornerBehavior));

        public static CornerRadius GetRadius(DependencyObject obj)
        { return (CornerRadius)obj.GetValue(RadiusProperty); }
        public static void SetRadius(DependencyObject obj, CornerRadius value)
        { obj.SetValue(RadiusProperty, value); }

        public static double GetRadiusDouble(DependencyObject obj)
        { return (double)obj.GetValue(RadiusDoubleProperty); }
        public static void SetRadiusDouble(DependencyObject obj, double value)
        { obj.SetValue(RadiusDoubleProperty, value); }
    }
}
