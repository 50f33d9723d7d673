/*
 * A TextBox that filters keyboard input to signed numbers. The Space key is swallowed at key-down.
 * Each text composition is rejected if it contains any character other than '+', '-' or a digit,
 * and Float mode also allows '.'. Each composition is checked by its characters, not the resulting
 * text, so sign and dot positions are not checked.
 */
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.ComponentModel;

#pragma warning disable 1591

namespace MusicStudio.Controls
{
    // http://stackoverflow.com/questions/8152186/wpf-text-box-number-only
    public class NumericTextBox : TextBox
    {
        public enum Modes : int { Integer, Float }

        [Category("Layout"), Description("Gets or sets the mode enum of the TextBox.")]
        public Modes Mode { get; set; }

        public NumericTextBox()
        {
            Mode = Modes.Integer;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The regex matches any run of forbidden characters. "7" does not match and goes
            // through, while "7a" matches and the whole composition is dropped.
            var regex = new Regex("[^\\+\\-0-9]+");
            if (Mode == Modes.Float)
            {
                regex = new Regex("[^\\+\\-0-9\\.]+");
            }
            // Setting Handled to true stops the input from reaching the TextBox, so the base
            // handler runs only for accepted text.
            e.Handled = regex.IsMatch(e.Text);
            if (!e.Handled)
            {
                base.OnPreviewTextInput(e);
            }
        }
    }
}
