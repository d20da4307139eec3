// Stand-in for the Ookii.Dialogs package: written for this project, not the package's code.
// src only imports the namespace; no type from it is used.
namespace Ookii.Dialogs
{
    internal static class NamespaceMarker { }
}
