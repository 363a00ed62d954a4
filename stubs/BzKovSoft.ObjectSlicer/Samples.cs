// Stand-in for the BzKovSoft object slicer plug-in: its samples namespace, named only in using lines.
namespace BzKovSoft.ObjectSlicer.Samples
{
}
