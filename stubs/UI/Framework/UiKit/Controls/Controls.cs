// Stand-in for the maker's framework: the search box, a button that opens its context menu, and the
// text-input placeholder and flow types.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace NorveVia.UI.Framework.UiKit.Controls
{
    /// <summary>Placeholder text shown by a text input while it is empty.</summary>
    public class TextInputLocPlaceholder
    {
        public string Text { get; set; }
    }

    public enum TextInputFlowBehaviorType
    {
        Default
    }

    /// <summary>A search text box; setting SetFocusFlag moves the keyboard focus into it.</summary>
    public class Search : TextBox
    {
        private bool _setFocusFlag;

        public bool SetFocusFlag
        {
            get => _setFocusFlag;
            set
            {
                _setFocusFlag = value;
                if (value)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        Focus();
                        Keyboard.Focus(this);
                        _setFocusFlag = false;
                    }, DispatcherPriority.Input);
                }
            }
        }
    }

    /// <summary>A button that opens its context menu below itself when clicked.</summary>
    public class ContextMenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
