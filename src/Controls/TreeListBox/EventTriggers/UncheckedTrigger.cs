/*
 * Sets the event name to Unchecked for the inherited command handling.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.EventTriggers
{
    public class UncheckedTrigger : CommandTrigger
    {
        public UncheckedTrigger()
        {
            EventName = "Unchecked";
        }
    }
}
