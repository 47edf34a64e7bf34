/*
 * Sets the event name to Checked for the inherited command handling.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.EventTriggers
{
    public class CheckedTrigger : CommandTrigger
    {
        public CheckedTrigger()
        {
            EventName = "Checked";
        }
    }
}
