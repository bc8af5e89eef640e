// Stand-in for outside code: the GongSolutions.Wpf.DragDrop library (not served). PelbeTro.Video.Controls' TickControl imports
// these namespaces and uses none of their types, so only the namespaces stand here (compiled into PelbeTro.Video.Controls).
namespace GongSolutions.Wpf.DragDrop.Utilities { }
namespace GongSolutions.Wpf.DragDrop.DragAdorners { }
