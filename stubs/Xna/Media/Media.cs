// Stand-in for XNA 3.1's Media namespace: the game imports it in four files but uses nothing in
// it, so the namespace only has to exist.
namespace Microsoft.Xna.Framework.Media
{
    internal static class NothingUsed { }
}
