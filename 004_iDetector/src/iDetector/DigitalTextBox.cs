/*
 * Two numeric text boxes that keep their content to decimal digits and read as "0" whenever they
 * are empty or hold anything else. DigitalTextBox filters at the keyboard: it rejects non-digit
 * keys in OnKeyDown, then strips any non-digit text that still gets inserted, for example by
 * pasting. DigitalResultTextBox has no key filter. It keeps the last accepted text and restores it
 * whenever the content stops being all digits. Both set MaxLength to 5, so typed input stays at or
 * below 99999 and always fits an int.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace iDetector
{
    /// <summary>
    /// Shift and Ctrl reach OnKeyDown as separate keys, so Shift+2 still arrives as D2;
    /// OnTextChanged removes whatever character that inserts.
    /// </summary>
    public class DigitalTextBox : TextBox
    {
        public int Length
        {
            get { return base.Text.Length; }
        }

        /// <summary>
        /// Hides TextBox.Text so that callers read "0" for empty or non-digit content. For example
        /// "" gives "0", "12a" gives "0" and "042" gives "042". The setter writes through
        /// unchanged, and validation then happens in OnTextChanged.
        /// </summary>
        public new string Text
        {
            get
            {
                if (base.Text.Length == 0)
                {
                    return "0";
                }
                if (!Regex.IsMatch(base.Text, "^[0-9]+$"))
                {
                    return "0";
                }
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Parses the filtered Text, so the result is 0 for empty or invalid content. "042" parses
        /// to 42.
        /// </summary>
        public int Value
        {
            get
            {
                int number = 0;
                int.TryParse(Text, out number);
                return number;
            }
        }

        public DigitalTextBox()
        {
            MaxLength = 5;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The D0–D9 and NumPad0–NumPad9 keys form two contiguous ranges of the Key enum, so
            // each range check accepts exactly ten keys. Back and Return pass through. Other keys
            // are marked handled, and only the keys that are not Shift or right Ctrl show the
            // message.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (e.Key != Key.Back && Key.Return != e.Key)
                    {
                        if (Key.RightCtrl != e.Key && Key.RightShift != e.Key && Key.LeftShift != e.Key)
                        {
                            System.Windows.MessageBox.Show("Please input a digital!");
                        }
                        e.Handled = true;
                    }
                }
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            TextChange[] changes = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(changes, 0);
            // Only the first change is inspected, and the whole text is tested, not just the
            // inserted part. For example, typing "a" at offset 2 in "12" gives "12a"; the check
            // fails, so one character is removed at offset 2 and the caret goes back there.
            // Assigning Text raises this handler again, but that change adds nothing, so it passes
            // straight through.
            int offset = changes[0].Offset;
            if (changes[0].AddedLength > 0 && !Regex.IsMatch(base.Text, "^[0-9]+$"))
            {
                Text = base.Text.Remove(offset, changes[0].AddedLength);
                Select(offset, 0);
            }
            base.OnTextChanged(e);
        }
    }

    public class DigitalResultTextBox : TextBox
    {
        public int Length
        {
            get { return base.Text.Length; }
        }

        public new string Text
        {
            get
            {
                if (base.Text.Length == 0)
                {
                    return "0";
                }
                if (!Regex.IsMatch(base.Text, "^[0-9]+$"))
                {
                    return "0";
                }
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Holds the most recent all-digit or empty content, which is what the box falls back to
        /// when an edit makes the text invalid.
        /// </summary>
        protected string LastText { get; set; }

        public int Value
        {
            get
            {
                int number = 0;
                int.TryParse(Text, out number);
                return number;
            }
        }

        public DigitalResultTextBox()
        {
            LastText = "";
            MaxLength = 5;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // An empty box is accepted and recorded as LastText, so clearing it is allowed.
            if (string.IsNullOrEmpty(base.Text))
            {
                base.Text = "";
            }
            else if (!Regex.IsMatch(base.Text, "^[0-9]+$"))
            {
                // Writing LastText raises a nested OnTextChanged, which passes the check and
                // raises the event for the restored text. The return keeps the rejected edit from
                // raising the event or overwriting LastText.
                base.Text = LastText;
                return;
            }
            base.OnTextChanged(e);
            LastText = base.Text;
        }
    }
}
