/*
 * A user control pairing a label with a text value, exposing four dependency properties: the
 * label, the value, a shared grid column name and a spacing width. Each CLR property only forwards
 * to GetValue or SetValue, because WPF bindings read and write the registered property directly
 * and skip the wrapper, so logic added to a wrapper would not run for bound values.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace Amazon.Scvmm.AddIn.Resources
{
    /// <summary>
    /// Interaction logic for NameValuePairTextBox.xaml
    /// </summary>
    public partial class NameValuePairTextBox : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty DetailNameProperty =
            DependencyProperty.Register("DetailName", typeof(String), typeof(NameValuePairTextBox));

        /// <summary>
        /// No metadata is given, so DetailValue defaults to null and binds one-way unless a binding
        /// explicitly asks for two-way.
        /// </summary>
        public static readonly DependencyProperty DetailValueProperty =
            DependencyProperty.Register("DetailValue", typeof(String), typeof(NameValuePairTextBox));

        /// <summary>
        /// Registered under "SharedGridColumnName" rather than the field's name; this string must
        /// stay equal to the wrapper property name below.
        /// </summary>
        public static readonly DependencyProperty SharedColumnNameProperty =
            DependencyProperty.Register("SharedGridColumnName", typeof(String), typeof(NameValuePairTextBox));

        /// <summary>
        /// The Double default is 0.0, so the getter's unboxing cast always has a value to read.
        /// </summary>
        public static readonly DependencyProperty WidthBetweenNameValuePairProperty =
            DependencyProperty.Register("WidthBetweenNameValuePair", typeof(Double), typeof(NameValuePairTextBox));

        public String DetailName
        {
            get
            {
                return (String)GetValue(DetailNameProperty);
            }
            set
            {
                SetValue(DetailNameProperty, value);
            }
        }

        public String DetailValue
        {
            get
            {
                return (String)GetValue(DetailValueProperty);
            }
            set
            {
                SetValue(DetailValueProperty, value);
            }
        }

        public String SharedGridColumnName
        {
            get
            {
                return (String)GetValue(SharedColumnNameProperty);
            }
            set
            {
                SetValue(SharedColumnNameProperty, value);
            }
        }

        public Double WidthBetweenNameValuePair
        {
            get
            {
                return (Double)GetValue(WidthBetweenNameValuePairProperty);
            }
            set
            {
                SetValue(WidthBetweenNameValuePairProperty, value);
            }
        }

        #endregion

        public NameValuePairTextBox()
        {
            InitializeComponent();
        }
    }
}
