/*
 * Extends TextBox with a placeholder string, a corner radius and a read-only HasText flag that a
 * template can bind to. HasText is recomputed after every text change, and a static constructor
 * points default style lookup at this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Controls
{
    public class  DefaultTextBox : TextBox
	{
	    public static readonly DependencyProperty DefaultTextProperty =
		    DependencyProperty.Register("DefaultText", typeof(string), typeof(DefaultTextBox));
    
        public string DefaultText {
		    get { return (string) GetValue(DefaultTextProperty); }
		    set { SetValue(DefaultTextProperty, value); }
	    }

        /// <summary>
        /// The key is internal, so only code in this assembly can write HasText.
        /// </summary>
        internal static readonly DependencyPropertyKey HasTextPropertyKey = 
            DependencyProperty.RegisterReadOnly(
                "HasText",
                typeof(bool),
                typeof(DefaultTextBox),
                new PropertyMetadata());

        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;	    

        /// <summary>
        /// The setter must write through the key because read-only properties reject SetValue on
        /// the public property.
        /// </summary>
        public bool HasText {
		    get { return (bool) GetValue(HasTextProperty); }
            set { SetValue(HasTextPropertyKey, value); }
	    }

		public static readonly DependencyProperty CornerRadiusProperty = 
			DependencyProperty.Register("CornerRadius", typeof(int), typeof(DefaultTextBox));
	
		public int CornerRadius {
			get { return (int) GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

        static DefaultTextBox()
        {
            // Makes the theme look up a style keyed on DefaultTextBox instead of inheriting
            // TextBox's look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DefaultTextBox), new FrameworkPropertyMetadata(typeof(DefaultTextBox)));
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Runs after the base handling, so an empty Text sets HasText to false.
            this.HasText = this.Text.Length > 0;
        }
    }
}
