/*
 * Defines a lookless WPF control with one AttentionType dependency property for its style to use,
 * and keys the default style to this type.
 */
using System.Windows;
using System.Windows.Controls;
using NorveVia.Pure.RestoreTool.Visuals.Enums;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.AttentionIcon
{
    public class AttentionIcon : Control
    {
        public static readonly DependencyProperty AttentionTypeProperty;

        static AttentionIcon()
        {
            // With no metadata, the default is the enum's zero value, unlike AlertControl's
            // Success default.
            AttentionTypeProperty = DependencyProperty.Register("AttentionType", typeof(AttentionType), typeof(AttentionIcon));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttentionIcon), new FrameworkPropertyMetadata(typeof(AttentionIcon)));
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
    }
}
