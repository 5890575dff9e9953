/*
 * Button subclass with two string dependency properties, Instruction and Description, both
 * defaulting to empty, so a template can show a headline and a longer explanation.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Controls
{
    /// <summary>
    /// Ok. This is my CommandLink Control.
    /// A copy of http://www.codeproject.com/KB/WPF/WPFVistaUIElements.aspx
    /// but with an image instead of a radio button. 
    /// </summary>
    public class CommandLink : Button
    {
        private static readonly DependencyProperty InstructionProperty;
        private static readonly DependencyProperty DescriptionProperty;

        /// <summary>
        /// Runs once per type before first use. The registered names must match the wrapper
        /// properties so that XAML and bindings resolve them through GetValue and SetValue.
        /// </summary>
        static CommandLink()
        {
            CommandLink.InstructionProperty = DependencyProperty.Register("Instruction", typeof(string), typeof(CommandLink), new FrameworkPropertyMetadata(string.Empty));
            CommandLink.DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(CommandLink), new FrameworkPropertyMetadata(string.Empty));
            // Without this override the control would pick up the plain Button style instead of a
            // style keyed by the CommandLink type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CommandLink), new FrameworkPropertyMetadata(typeof(CommandLink)));
        }

        #region Constructors

        public CommandLink()
        {
        }

        #endregion Constructors

        #region Public Properties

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

        #endregion Public Properties
    }
}
