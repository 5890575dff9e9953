// Stand-in for WPF's PresentationCore at run time only, for the tests under Mono, which has no WPF.
// The projects compile against the real WPF reference assemblies; this copy sits beside the tests so
// that Mono can load the classes that name these types. It holds only those types, empty: nothing
// here is drawn.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Resources
{
    public sealed class AssemblyAssociatedContentFileAttribute : Attribute
    {
        public AssemblyAssociatedContentFileAttribute(string relativeContentFilePath)
        {
        }
    }
}
