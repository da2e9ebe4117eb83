// Stand-in for the MonoMod and MonoMod.RuntimeDetour namespaces, which the plug-in imports but
// whose members it does not call.
namespace MonoMod
{
}

namespace MonoMod.RuntimeDetour
{
    public class Hook { }
}
