// Stand-in for the object slicer plug-in's samples namespace (BzKovSoft.ObjectSlicer.Samples):
// named only in using lines, so it is empty.
namespace BzKovSoft.ObjectSlicer.Samples
{
}
