/*
 * Button subclass that carries file details for a template to display: an instruction, a
 * description, a file name, a location, a size and a modification date, all strings defaulting to
 * empty, plus an icon image and its stretch mode. Each public property is a thin wrapper over a
 * dependency property registered once in the static constructor, so values can be set in XAML,
 * bound or styled. The class has no logic of its own; presentation comes entirely from the style
 * found through its default style key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FTP.Controls
{
    /// <summary>
    /// Ok. This is my CommandLink Control.
    /// A copy of http://www.codeproject.com/KB/WPF/WPFVistaUIElements.aspx
    /// but with an image instead of a radio button. 
    /// </summary>
    public class CommandLinkFile : System.Windows.Controls.Button
    {
        private static readonly DependencyProperty InstructionProperty;
        private static readonly DependencyProperty DescriptionProperty;
        private static readonly DependencyProperty FileNameProperty;
        private static readonly DependencyProperty LocationProperty;
        private static readonly DependencyProperty SizeProperty;
        private static readonly DependencyProperty DateModifiedProperty;
        private static readonly DependencyProperty IconProperty;
        private static readonly DependencyProperty IconStretchProperty;

        /// <summary>
        /// Registration happens once per type. The string passed to Register must match the
        /// wrapper's name, or bindings and XAML setters will not reach the stored value.
        /// </summary>
        static CommandLinkFile()
        {
            CommandLinkFile.InstructionProperty = DependencyProperty.Register("Instruction", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            CommandLinkFile.DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            CommandLinkFile.FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            CommandLinkFile.LocationProperty = DependencyProperty.Register("Location", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            CommandLinkFile.SizeProperty = DependencyProperty.Register("Size", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            CommandLinkFile.DateModifiedProperty = DependencyProperty.Register("DateModified", typeof(string), typeof(CommandLinkFile), new FrameworkPropertyMetadata(string.Empty));
            // With no icon set the value stays null, so the template has to cope with an absent
            // image.
            CommandLinkFile.IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(CommandLinkFile), new FrameworkPropertyMetadata(null));
            // Uniform keeps the image's aspect ratio while fitting it into the space the template
            // gives it.
            CommandLinkFile.IconStretchProperty = DependencyProperty.Register("IconStretch", typeof(Stretch), typeof(CommandLinkFile), new FrameworkPropertyMetadata(Stretch.Uniform));
            // Makes WPF look up a style keyed by CommandLinkFile rather than the inherited Button
            // style; without it none of these properties would be displayed.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandLinkFile), new FrameworkPropertyMetadata(typeof(CommandLinkFile)));
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public string Instruction
        {
            get { return (string)GetValue(InstructionProperty); }
            set { SetValue(InstructionProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Location
        {
            get { return (string)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        /// <summary>
        /// Held as a string rather than a number, so the caller formats it, for example "12 KB",
        /// before assigning.
        /// </summary>
        public string Size
        {
            get { return (string)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// Also a preformatted string; the control does no date parsing or localisation itself.
        /// </summary>
        public string DateModified
        {
            get { return (string)GetValue(DateModifiedProperty); }
            set { SetValue(DateModifiedProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Any Stretch value is accepted; None shows the image at its native size.
        /// </summary>
        public Stretch IconStretch
        {
            get { return (Stretch)GetValue(IconStretchProperty); }
            set { SetValue(IconStretchProperty, value); }
        }
    }
}
