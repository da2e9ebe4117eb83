// Stand-in for the MonoMod.RuntimeDetour namespace, which the plug-in imports but whose members it
// does not call (the MonoMod namespace it also imports exists through MonoMod.Cil).
namespace MonoMod.RuntimeDetour
{
    internal static class NamespaceAnchor { }
}
