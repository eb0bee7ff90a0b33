/*
 * Central place for message boxes. Instance methods use the window passed to the constructor as
 * owner and fall back when it is absent: ShowMessage without a title shows an unowned box, but
 * with a title it falls back to the application's main window. ShowYesNoMessage returns the user's
 * choice. The static helpers either use the main window as owner or give none.
 */
using System;
using System.Windows;


namespace iDetector
{
    public class Shell
    {
        private Window Window;
        /// <summary>
        /// Null when the parameterless constructor was used, and SDKInvokeProxy checks for this
        /// before dispatching.
        /// </summary>
        public  Window ParentUI
        {
            get
            {
                return Window;
            }
        }

        /// <summary>
        /// Leaves the window null, so every instance method takes its fallback path.
        /// </summary>
        public Shell()
        {
        }

        public Shell(System.Windows.Window window)
        {
            this.Window = window;
        }

        public void ShowMessage(String message, String title = null)
        {
            if (title == null)
            {
                if (this.Window == null)
                {
                    MessageBox.Show(message);
                }
                else
                {
                    MessageBox.Show(this.Window, message);
                }
            }
            else
            {
                if (this.Window == null)
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, message, title);
                }
                else
                {
                    MessageBox.Show(this.Window, message, title);
                }
            }
        }


        public MessageBoxResult ShowYesNoMessage(string message, string caption)
        {
            if (this.Window == null)
            {
                return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            else
            {
                return MessageBox.Show(this.Window, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
        }

        /// <summary>
        /// Passes no owner, so MessageBox uses the active window of the calling thread.
        /// </summary>
        public static void ShowMessageAutoOwner(string message)
        {
            MessageBox.Show(message);
        }

        public static void ShowMessageOwnerByMainwindow(String message, String title = null)
        {
            if (title == null)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, message);
            }
            else
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, message, title);
            }
        }


        /// <summary>
        /// Returns Yes or No according to the button the user clicks.
        /// </summary>
        public static MessageBoxResult ShowYesNoMessageOwnerByMainwindow(string message, string caption)
        {
            return MessageBox.Show(System.Windows.Application.Current.MainWindow,  message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
