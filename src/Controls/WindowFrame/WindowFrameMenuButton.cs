/*
 * Window frame menu button that adds nothing to ContextMenuButton's behaviour.
 */
using NorveVia.UI.Framework.UiKit.Controls;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.WindowFrame
{
    public class WindowFrameMenuButton : ContextMenuButton
    {
        public WindowFrameMenuButton()
        {
        }
    }
}
