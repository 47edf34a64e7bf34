using System.Windows;
using System.Windows.Media;
using NorveVia.Pure.RestoreTool.Visuals.Enums;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PopupPanel
{
    /// <summary>
    /// Элемент уведомления.
    /// </summary>
    public class PopupPanel : System.Windows.Controls.ContentControl
    {
        #region Конструкторы

        /// <summary>
        /// Инициализация <see cref="PopupPanel"/>.
        /// </summary>
        static PopupPanel()
        {
            // Makes the control take its template from the default style keyed by this type, where
            // the border brush is expected to be chosen from AttentionType.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PopupPanel),
                new FrameworkPropertyMetadata(typeof(PopupPanel)));
        }

        #endregion

        #region Публичные данные

        /// <summary>
        /// Тип уведомления.
        /// </summary>
        public AttentionType AttentionType
        {
            // The default is Success, so a panel with no type set shows the success border.
            get => (AttentionType)GetValue(AttentionTypeProperty);
            set => SetValue(AttentionTypeProperty, value);
        }

        /// <summary>
        /// Цвет границы критичного уведомления.
        /// </summary>
        public Brush CriticalBorderBrush
        {
            // No default brush is registered; without a style or local value, the border for this
            // severity has no brush.
            get => (Brush)GetValue(CriticalBorderBrushProperty);
            set => SetValue(CriticalBorderBrushProperty, value);
        }

        /// <summary>
        /// Цвет границы уведомления о том, что рекомендуется выполнить действия.
        /// </summary>
        public Brush WarningBorderBrush
        {
            get => (Brush)GetValue(WarningBorderBrushProperty);
            set => SetValue(WarningBorderBrushProperty, value);
        }

        /// <summary>
        /// Цвет границы информационного уведомления.
        /// </summary>
        public Brush SuccessBorderBrush
        {
            get => (Brush)GetValue(SuccessBorderBrushProperty);
            set => SetValue(SuccessBorderBrushProperty, value);
        }

        #endregion

        #region Свойства зависимости

        /// <summary>
        /// Тип уведомления.
        /// </summary>
        public static readonly DependencyProperty AttentionTypeProperty =
            DependencyProperty.Register("AttentionType", typeof(AttentionType), typeof(PopupPanel),
                                        new PropertyMetadata(AttentionType.Success));

        /// <summary>
        /// Цвет границы критичного уведомления.
        /// </summary>
        public static readonly DependencyProperty CriticalBorderBrushProperty =
            DependencyProperty.Register("CriticalBorderBrush", typeof(Brush), typeof(PopupPanel));

        /// <summary>
        /// Цвет границы уведомления о том, что рекомендуется выполнить действия.
        /// </summary>
        public static readonly DependencyProperty WarningBorderBrushProperty =
            DependencyProperty.Register("WarningBorderBrush", typeof(Brush), typeof(PopupPanel));

        /// <summary>
        /// Цвет границы информационного уведомления.
        /// </summary>
        public static readonly DependencyProperty SuccessBorderBrushProperty =
            DependencyProperty.Register("SuccessBorderBrush", typeof(Brush), typeof(PopupPanel));

        #endregion
    }
}
