// Stand-in for Stylet: files of CaltaTo import the StyletIoC namespace but use no type from it.
namespace StyletIoC
{
}
