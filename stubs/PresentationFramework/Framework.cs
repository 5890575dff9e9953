// Stand-in for WPF's PresentationFramework at run time only, for the tests under Mono, which has no
// WPF. The projects compile against the real WPF reference assemblies; this copy sits beside the
// tests so that Mono can load the client's classes (and WCF can scan them for its contracts). It
// holds only the types those classes derive from or implement or wear, empty: nothing here is
// shown.
namespace System.Windows
{
    public class Application
    {
    }

    public class Window
    {
    }

    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Control
    {
    }

    public class ContentControl : Control
    {
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ContentControl
    {
    }

    public class TextBox : Control
    {
    }

    public class ListView : Control
    {
    }

    public class TabControl : Control
    {
    }

    public class Image
    {
    }

    public class Panel
    {
    }

    public class ViewBase
    {
    }

    public class GridView : ViewBase
    {
    }

    public class DataTemplateSelector
    {
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ValueConversionAttribute : Attribute
    {
        public ValueConversionAttribute(Type sourceType, Type targetType)
        {
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class Adorner
    {
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
    }
}
