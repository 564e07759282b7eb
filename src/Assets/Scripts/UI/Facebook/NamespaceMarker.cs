namespace Assets.Scripts.UI.Facebook
{
    /// <summary>
    /// TechTreeButton imports this namespace without using any of its types; this keeps it in existence.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
