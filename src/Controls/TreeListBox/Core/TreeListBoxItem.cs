/*
 * A bindable tree row holding a value, its depth, its child items and its expand flags; each
 * setter raises a change notification only when the stored value actually changes.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using NorveVia.UI.Framework.Guards;
    using NorveVia.UI.Framework.Mvvm;

    public class TreeListBoxItem : BaseViewModel
    {
        private bool _isExpanded;
        private int _level;
        private object _value;
        private bool _isExpandable;

        public TreeListBoxItem(object obj)
            : this(obj, 0)
        {
        }

        /// <summary>
        /// Starts as an empty sequence rather than null, so the first assignment can compare
        /// emptiness.
        /// </summary>
        private IEnumerable<TreeListBoxItem> _children = Enumerable.Empty<TreeListBoxItem>();

        public TreeListBoxItem(object obj, int level)
        {
            Guard.ArgumentIsNotNull(obj);
            // The value must be non-null and the level at least 0; the one-argument constructor
            // uses level 0.
            Guard.Argument(level >= 0);

            Value = obj;
            Level = level;
        }

        public IEnumerable<TreeListBoxItem> Children
        {
            get
            {
                return _children;
            }

            set
            {
                if (ReferenceEquals(_children, value))
                    return;

                var oldChildren = Children;
                _children = value;

                // IsExpandable changes only when the sequence switches between empty and
                // non-empty. Replacing the initial empty children with a one-item list sets it to
                // true, while swapping one non-empty list for another leaves it alone. Any()
                // enumerates both sequences.
                if (oldChildren != null && oldChildren.Any() != Children.Any())
                    IsExpandable = Children.Any();

                RaisePropertyChanged(nameof(Children));

                Guard.ArgumentIsNotNull(_children);
            }
        }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The comparison is by reference, so assigning an equal but distinct object still
                // replaces the value and notifies.
                if (ReferenceEquals(_value, value))
                    return;

                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }

            private set
            {
                if (value == _level)
                    return;

                _level = value;
                RaisePropertyChanged(nameof(Level));
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsExpandable
        {
            get
            {
                return _isExpandable;
            }

            set
            {
                if (_isExpandable == value)
                    return;

                _isExpandable = value;
                RaisePropertyChanged(nameof(IsExpandable));
            }
        }
    }
}
