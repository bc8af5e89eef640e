// The namespace of the GUI string resources, imported by TrackList.cs, which takes nothing from it.
namespace GUI.Resources.Strings { }
