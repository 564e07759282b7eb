// Stand-in for outside namespaces the game only imports with `using` and never calls into.
namespace TorveTor
{
    internal static class NamespaceMarker
    {
    }
}

namespace SampleClassLibrary
{
    internal static class NamespaceMarker
    {
    }
}

namespace Foundation.Tasks
{
    internal static class NamespaceMarker
    {
    }
}
