// Stand-in for WPF's PresentationCore, which Mono lacks: it holds only ImageSource, so that the
// library's classes that name it in their signatures load. Nothing of WPF works through it.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
