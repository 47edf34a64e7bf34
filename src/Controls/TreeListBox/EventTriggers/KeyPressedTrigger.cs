/*
 * A KeyDown command trigger that fires for one key with one exact modifier set, and marks that key
 * event handled.
 */
using System;
using System.Windows.Input;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.EventTriggers
{
    public class KeyPressedTrigger : CommandTrigger
    {
        public KeyPressedTrigger()
        {
            EventName = "KeyDown";
        }

        public ModifierKeys Modifiers { get; set; }
        public Key Key { get; set; }

        protected override void OnEvent(EventArgs eventArgs)
        {
            var keyEventArgs = eventArgs as KeyEventArgs;
            // Modifiers must match exactly, so with Key = S and Modifiers = Control, Ctrl+Shift+S
            // does not fire. Args that are not KeyEventArgs are ignored.
            if (keyEventArgs != null && keyEventArgs.Key == Key && keyEventArgs.KeyboardDevice.Modifiers == Modifiers)
            {
                base.OnEvent(eventArgs);
                keyEventArgs.Handled = true;
            }
        }
    }
}
