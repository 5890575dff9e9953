// Stand-in for the WpfControls AutoCompleteTextBox, which no package registry serves: a text box whose
// popup lists the suggestions its Provider gives for the typed text; picking one puts it in the box.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WpfControls.Editors
{
    public interface ISuggestionProvider
    {
        IEnumerable GetSuggestions(string filter);
    }

    /// <summary>The list of suggestions under the text box.</summary>
    public class SelectionAdapter
    {
        public SelectionAdapter(Selector selectorControl)
        {
            SelectorControl = selectorControl;
        }

        public Selector SelectorControl { get; private set; }
    }

    public class AutoCompleteTextBox : ContentControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((AutoCompleteTextBox)d).Editor.Text = (string)e.NewValue));

        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(ISuggestionProvider), typeof(AutoCompleteTextBox));

        private readonly Popup _popup;
        private readonly ListBox _list;
        private bool _choosing;

        public AutoCompleteTextBox()
        {
            Editor = new TextBox();
            _list = new ListBox { MaxHeight = 300 };
            _popup = new Popup { Child = _list, PlacementTarget = Editor, Placement = PlacementMode.Bottom, StaysOpen = false };
            SelectionAdapter = new SelectionAdapter(_list);
            var grid = new Grid();
            grid.Children.Add(Editor);
            grid.Children.Add(_popup);
            Content = grid;

            Editor.TextChanged += (s, e) => OnTextChanged();
            Editor.PreviewKeyDown += OnEditorKeyDown;
            _list.SelectionChanged += (s, e) => Choose(_list.SelectedItem as string);
            _list.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    _popup.IsOpen = false;
                    Editor.Focus();
                }
            };
        }

        public TextBox Editor { get; private set; }

        public SelectionAdapter SelectionAdapter { get; private set; }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ISuggestionProvider Provider
        {
            get { return (ISuggestionProvider)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        private void OnTextChanged()
        {
            Text = Editor.Text;
            if (_choosing || Provider == null || !Editor.IsKeyboardFocusWithin)
                return;
            IEnumerable suggestions = Provider.GetSuggestions(Editor.Text);
            _list.ItemsSource = suggestions;
            _popup.IsOpen = suggestions != null && _list.Items.Count > 0;
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && _popup.IsOpen && _list.Items.Count > 0)
            {
                _list.SelectedIndex = 0;
                (_list.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                _popup.IsOpen = false;
            }
        }

        private void Choose(string suggestion)
        {
            if (suggestion == null)
                return;
            _choosing = true;
            Editor.Text = suggestion;
            Editor.CaretIndex = suggestion.Length;
            _choosing = false;
        }
    }
}
