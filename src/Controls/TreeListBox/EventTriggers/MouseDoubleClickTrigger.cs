/*
 * Sets the event name to MouseDoubleClick for the inherited command handling.
 */
namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.EventTriggers
{
    public class MouseDoubleClickTrigger : CommandTrigger
    {
        public MouseDoubleClickTrigger()
        {
            EventName = "MouseDoubleClick";
        }
    }
}
