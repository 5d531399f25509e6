// Stand-in for Stylet: files of CaltaTo import the StyletIoC namespace but use no type from it. A
// namespace is seen by other assemblies only through a type in it, so it holds this one.
namespace StyletIoC
{
    internal static class NamespaceMarker
    {
    }
}
