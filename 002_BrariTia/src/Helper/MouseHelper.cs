/*
 * Hides the two clipboard menus when the left mouse button is released outside them, using a
 * MouseHook that is subscribed and started as soon as the helper is built.
 */
using System.Windows.Controls;
using System.Windows.Forms;

namespace BrariTia.Helper
{
    public class MouseHelper
    {
        private ClipboardMenu clipboardMenu;
        private ClipboardMenuForFastInput clipboardMenuForFastInput;
        private MouseHook mouseHook;
        public MouseHelper(ClipboardMenu clipboardMenuInput, ClipboardMenuForFastInput _clipboardMenuForFastInput) {
            clipboardMenu = clipboardMenuInput;
            clipboardMenuForFastInput = _clipboardMenuForFastInput;
            mouseHook = new MouseHook();
            mouseHook.MouseUp += new System.Windows.Forms.MouseEventHandler(mouseHook_MouseUp);
            mouseHook.Start();
        }
        private void mouseHook_MouseUp(object sender, MouseEventArgs e)
        {
            // Only left-button releases count. Each menu is checked on its own and hidden if
            // present with mouseIn false, so a click inside one menu still hides the other.
            if (e.Button== System.Windows.Forms.MouseButtons.Left)
            {
                if (clipboardMenu != null && (!clipboardMenu.mouseIn))
                {
                    clipboardMenu.Hide();
                }
                if (clipboardMenuForFastInput != null && (!clipboardMenuForFastInput.mouseIn))
                {
                    clipboardMenuForFastInput.Hide();
                }
            }
        }
    }
}
