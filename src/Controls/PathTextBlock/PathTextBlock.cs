using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using NorveVia.UI.Core;
using NorveVia.UI.Core.LongNameIO;
using NorveVia.UI.Core.RelayCommand;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.PathTextBlock
{
    /// <summary>
    /// Элемент, предназначенный для отображения пути с возможностью обрезки отображаемого текста по заранее
    /// определенным правилам.
    /// </summary>
    public class PathTextBlock : TextBlock
    {
        #region Конструктор

        /// <summary>
        /// Инициализация <see cref="PathTextBlock"/>.
        /// </summary>
        static PathTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PathTextBlock),
                                                     new FrameworkPropertyMetadata(typeof(PathTextBlock)));
        }

        /// <summary>
        /// Инициализация <see cref="PathTextBlock"/>.
        /// </summary>
        public PathTextBlock()
        {
            // Inlines are built when the control is loaded so that a binding set in markup on Text
            // is already in place.
            Loaded += (o, e) => InitInlines();
        }

        #endregion

        #region Публичные свойства

        /// <summary>
        /// Полный путь.
        /// </summary>
        public string FullPath
        {
            get => (string)GetValue(FullPathProperty);
            set => SetValue(FullPathProperty, value);
        }

        /// <summary>
        /// Команда при навигации на полный путь.
        /// </summary>
        public ICommand NavigationCommand
        {
            get => (ICommand)GetValue(NavigationCommandProperty);
            set => SetValue(NavigationCommandProperty, value);
        }

        /// <summary>
        /// Показатель возможности навигации.
        /// </summary>
        public bool IsNavigationEnabled
        {
            get => (bool)GetValue(IsNavigationEnabledProperty);
            set => SetValue(IsNavigationEnabledProperty, value);
        }

        /// <summary>
        /// Ограничена ли ширина контрола.
        /// </summary>
        public bool IsTrimmed
        {
            get => (bool)GetValue(IsTrimmedProperty);
            set => SetValue(IsTrimmedProperty, value);
        }

        #endregion

        #region Прикладные данные

        /// <summary>
        /// Свойство зависимости полного путь.
        /// </summary>
        public static readonly DependencyProperty FullPathProperty =
            DependencyProperty.Register("FullPath", typeof(string), typeof(PathTextBlock),
                                        new PropertyMetadata(string.Empty));

        /// <summary>
        /// Свойство зависимости команды при навигации на полный путь.
        /// </summary>
        public static readonly DependencyProperty NavigationCommandProperty =
            DependencyProperty.Register("NavigationCommand", typeof(ICommand), typeof(PathTextBlock),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Свойство зависимости показателя возможности навигации.
        /// </summary>
        public static readonly DependencyProperty IsNavigationEnabledProperty =
            DependencyProperty.Register("IsNavigationEnabled", typeof(bool), typeof(PathTextBlock));

        /// <summary>
        /// Свойство зависимости ограничена ли ширина контрола.
        /// </summary>
        public static readonly DependencyProperty IsTrimmedProperty =
            DependencyProperty.Register("IsTrimmed", typeof(bool), typeof(PathTextBlock));

        /// <summary>
        /// Обработчик изменения размера, который обрезает текущий путь.
        /// </summary>
        private SizeChangedEventHandler _sizeChangedHandler;

        #endregion Свойства зависимости

        #region Методы

        private void InitInlines()
        {
            // Only a bound Text is moved into an inline; plain text stays as is and is never
            // trimmed.
            var bindingExpression = BindingOperations.GetBindingExpressionBase(this, TextProperty);
            if (bindingExpression == null)
                return;

            var pathInline = new PathInline();

            if (IsNavigationEnabled)
            {
                var defaultNavigateCommand = new RelayCommand(NavigateToFullPath);
                var hyperlink = new Hyperlink();

                hyperlink.Inlines.Add(pathInline);
                // NavigationCommand is read on each execute, so a command bound later takes
                // precedence over opening the path in the explorer.
                hyperlink.Command = new RelayCommand(() => (NavigationCommand ?? defaultNavigateCommand).Execute(null),
                                                     () => (NavigationCommand ?? defaultNavigateCommand)
                                                            .CanExecute(null));

                Inlines.Clear();
                Inlines.Add(hyperlink);
            }
            else
            {
                Inlines.Clear();
                Inlines.Add(pathInline);
            }

            pathInline.FlowDirection = FlowDirection.LeftToRight;
            // The inline reuses the outer binding, so it receives the same values and trims them
            // itself.
            pathInline.SetBinding(TextProperty, bindingExpression.ParentBindingBase);

            // Each size change trims again for the new width. The handler of the last Load
            // replaces the one before, so only the current inline is trimmed.
            SizeChanged -= _sizeChangedHandler;
            _sizeChangedHandler = (o, e) => pathInline.CoerceValue(TextProperty);
            SizeChanged += _sizeChangedHandler;
        }

        private void NavigateToFullPath()
        {
            if (string.IsNullOrWhiteSpace(FullPath))
                return;

            var path = LongPath.TryResolveDevicePath(FullPath);
            if (!path.HasValue)
                return;
            // Only a valid, rooted path is passed on to the explorer; anything else quietly does
            // nothing.
            if (!LongPath.IsValid(path.Value, LongPathValidationFlags.MaxPath | LongPathValidationFlags.FileName))
                return;
            if (!LongPath.IsPathRooted(path.Value))
                return;

            var explorerLauncher = new ExplorerLauncher();
            if (LongPathFile.Exists(path.Value))
            {
                explorerLauncher.OpenWithFocusOnFile(path.Value);
            }
            else if (LongPathDirectory.Exists(path.Value))
            {
                explorerLauncher.OpenDirectory(path.Value);
            }
            else
            { 
                // If neither a file nor a folder exists at the path, the parent folder is opened
                // if that exists; otherwise nothing happens.
                var parentPath = LongPath.GetParentPath(path.Value);
                if (LongPathDirectory.Exists(parentPath))
                    explorerLauncher.OpenDirectory(parentPath);
            }
        }

        #endregion Методы
    }
}
