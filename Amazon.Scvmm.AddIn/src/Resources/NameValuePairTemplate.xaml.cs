/*
 * A user control that exposes three dependency properties (a label text, a shared grid column name
 * and a spacing width) so that markup can bind and style them. Each CLR property only forwards to
 * GetValue or SetValue on its registered property, and the constructor only loads the component.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace Amazon.Scvmm.AddIn.Resources
{
    /// <summary>
    /// Interaction logic for NameValuePairTemplate.xaml
    /// </summary>
    public partial class NameValuePairTemplate : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty DetailNameProperty =
                DependencyProperty.Register("DetailName", typeof(String), typeof(NameValuePairTemplate));

        /// <summary>
        /// The field is named SharedColumnNameProperty but registers as "SharedGridColumnName",
        /// which matches the CLR wrapper below; bindings and setters use the registered string, so
        /// renaming the wrapper requires changing this string too.
        /// </summary>
        public static readonly DependencyProperty SharedColumnNameProperty =
            DependencyProperty.Register("SharedGridColumnName", typeof(String), typeof(NameValuePairTemplate));

        /// <summary>
        /// Registered without metadata, so the default is 0.0 and the getter's unboxing cast never
        /// sees null.
        /// </summary>
        public static readonly DependencyProperty WidthBetweenNameValuePairProperty =
            DependencyProperty.Register("WidthBetweenNameValuePair", typeof(Double), typeof(NameValuePairTemplate));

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

        public NameValuePairTemplate()
        {
            InitializeComponent();
        }
    }
}
