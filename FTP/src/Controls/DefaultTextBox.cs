/*
 * A TextBox that exposes DefaultText and CornerRadius for its style, and keeps a read-only HasText
 * flag that is true only while text is present, for styles to trigger on.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Controls
{
    public class DefaultTextBox : TextBox
    {
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(DefaultTextBox));

        /// <summary>
        /// The key is internal, so only this assembly can set HasText; the public property below
        /// reads through HasTextProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(DefaultTextBox), new PropertyMetadata());

        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(int), typeof(DefaultTextBox));

        static DefaultTextBox()
        {
            // Makes the control look up the default style keyed by its own type instead of
            // TextBox's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultTextBox), new FrameworkPropertyMetadata(typeof(DefaultTextBox)));
        }

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set { SetValue(HasTextPropertyKey, value); }
        }

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Recomputed after every text change, so clearing the text sets HasText back to false.
            HasText = Text.Length != 0;
        }
    }
}
