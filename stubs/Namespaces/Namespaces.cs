// Stand-ins for plug-in namespaces the scripts name only in using lines (TextMeshPro, ToolBox
// serialization).
namespace TMPro { }
namespace ToolBox.Serialization { }
