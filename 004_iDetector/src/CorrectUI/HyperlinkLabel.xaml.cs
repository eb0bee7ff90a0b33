/*
 * Defines a clickable label with an icon, a bindable command and bindable link text, plus back and
 * forward variants that each show only one of the two labels. Setting the command subscribes the
 * control's preview left-button-up event, which runs the command with the control as its
 * parameter. Setting the text calls a virtual hook that the variants use to fill their visible
 * label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for HyperlinkLabel.xaml
    /// </summary>
    public partial class HyperlinkLabel : UserControl
    {
        public ImageSource Source
        {
            get { return xIcon.Source; }
            set { xIcon.Source = value; }
        }

        // 定义依赖属性，此属性类型为命令
        public static readonly DependencyProperty ClickProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(HyperlinkLabel), new PropertyMetadata(null, OnPropertyChanged));

        // 注册属性
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(ClickProperty);
            }
            set
            {
                SetValue(ClickProperty, value);
            }
        }

        // 定义依赖属性，此属性类型为string
        // 依赖属性内容发生改变时触发此回调函数
        public static readonly DependencyProperty LinkContentProperty = DependencyProperty.Register("LinkContent", typeof(string), typeof(HyperlinkLabel), new PropertyMetadata(OnContentPropertyChanged));

        // 属性值改变时调用，用来清除事件句柄，避免重复添加
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HyperlinkLabel;
            if (control == null)
            {
                return;
            }
            // Subscribes only on a null-to-command change and unsubscribes only on a
            // command-to-null change, so swapping one command for another keeps exactly one
            // handler attached.
            if (e.OldValue == null && e.NewValue != null)
            {
                control.PreviewMouseLeftButtonUp += OnMouseLeftUp;
                return;
            }
            if (e.OldValue != null && e.NewValue == null)

            {
                control.PreviewMouseLeftButtonUp -= OnMouseLeftUp;
            }
        }
        // 鼠标抬起事件
        public static void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            var control = sender as DependencyObject;
            // The command is read at click time, so the handler always uses the current value, and
            // CanExecute is checked before Execute.
            var Command = (ICommand)control.GetValue(ClickProperty);
            if (Command == null)
            {
                return;
            }
            if (Command.CanExecute(control))
            {
                Command.Execute(control);
            }
        }

        // 依赖属性的CLR
        public string LinkContent
        {
            get
            {
                return (string)GetValue(LinkContentProperty);
            }
            set
            {
                SetValue(LinkContentProperty, value);
            }
        }

        // 依赖属性内容发生改变时触发此回调函数
        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HyperlinkLabel;
            // Every change, including one to null, is passed to the hook.
            var content = (string)control.GetValue(LinkContentProperty);
            control.SetLabelContent(content);
        }

        // 子类需要重写实现
        protected virtual void SetLabelContent(string content)
        {
        }

        public HyperlinkLabel()
        {
            InitializeComponent();
            // Default text for the forward label; HyperlinkForward shows it until LinkContent is
            // set.
            xForwardLabel.Content = "hello";
        }
    }

    public class HyperlinkBack : HyperlinkLabel
    {
        public string Caption
        {
            set
            {
                xBackLabel.Content = value;
            }

            get
            {
                return xBackLabel.Content.ToString();
            }
        }

        public HyperlinkBack()
        {
            // The base constructor has already loaded the XAML, so the labels exist here; the back
            // variant hides the forward label.
            xForwardLabel.Visibility = Visibility.Collapsed;
        }

        protected override void SetLabelContent(string content)
        {
            this.Caption = content;
        }
    }

    public class HyperlinkForward : HyperlinkLabel
    {
        public string Caption
        {
            set
            {
                xForwardLabel.Content = value;
            }

            get
            {
                return xForwardLabel.Content.ToString();
            }
        }

        public HyperlinkForward()
        {
            // Hides the back label and leaves the forward label, with its default text, visible.
            xBackLabel.Visibility = Visibility.Collapsed;
        }

        protected override void SetLabelContent(string content)
        {
            this.Caption = content;
        }
    }


}
