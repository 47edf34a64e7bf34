/*
 * Base for event triggers that run a bindable command. Each subclass only chooses the event name.
 * When the base trigger reports that event, the command runs with its parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NorveVia.UI.Framework.UiKit.Interactivity.Core;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.EventTriggers
{
    public abstract class CommandTrigger : NorveVia.UI.Framework.UiKit.Interactivity.Core.EventTrigger
    {
        /// <summary>
        /// Command and CommandParameter are dependency properties so XAML can bind them.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandTrigger));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandTrigger));

        public ICommand Command
        {
            get
            {
                return (ICommand) GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty);}
            set { SetValue(CommandParameterProperty, value);}
        }

        protected override void OnEvent(EventArgs eventArgs)
        {
            base.OnEvent(eventArgs);

            // A null command is skipped. CanExecute gets the same parameter that Execute gets, so
            // a command that refuses does nothing.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
