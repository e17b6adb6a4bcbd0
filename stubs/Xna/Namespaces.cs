// Stand-in for Microsoft XNA Framework 3.1: namespaces the game imports and uses nothing of.
// A namespace exists in an assembly only through a type in it.
namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class Namespace
    {
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    internal static class Namespace
    {
    }
}
