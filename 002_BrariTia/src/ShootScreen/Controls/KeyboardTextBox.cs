/*
 * A WPF control that keeps a single character: a letter key sets the text to that letter, a digit
 * key to that digit, and every key press is then swallowed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrariTia.ShootScreen.Controls
{
    public class KeyboardTextBox : Control
    {
        static KeyboardTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardTextBox), new FrameworkPropertyMetadata(typeof(KeyboardTextBox)));
        }
        public KeyboardTextBox()
        {
            // The preview event runs before the inner TextBox handles the key.
            AddHandler(PreviewKeyDownEvent, new KeyEventHandler(Keyboard_KeyDown));
            DataContext = Models.AppModel.Current;
        }
        private void Keyboard_KeyDown(object sender, KeyEventArgs e)
        {
            var keyId = (int)e.Key;
            TextBox textEditor = e.OriginalSource as TextBox;
            if (keyId >= (int)Key.A && keyId <= (int)Key.Z)
            {
                textEditor.Text = e.Key.ToString();
                textEditor.Select(1, 0);
            }
            else if (keyId >= (int)Key.D0 && keyId <= (int)Key.D9)
            {
                // A digit key's name is like "D7", so Substring(1) leaves "7".
                textEditor.Text = e.Key.ToString().Substring(1);
                textEditor.Select(1, 0);

            }
            // Any other key is also marked handled and never reaches the TextBox.
            e.Handled = true;
        }
    }
}
