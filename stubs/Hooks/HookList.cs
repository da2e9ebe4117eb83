// Stand-in for the MonoMod hook generator's On.* events: each On.X.Y event keeps its hooks in a
// HookList, and the stand-in's X.Y runs them around its own body, the last added outermost.
using System;
using System.Collections.Generic;

namespace On
{
    internal sealed class HookList<THook> where THook : Delegate
    {
        readonly List<THook> hooks = new List<THook>();

        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook)
        {
            int i = hooks.LastIndexOf(hook);
            if (i >= 0) hooks.RemoveAt(i);
        }

        /// <summary>The body wrapped by every hook; wrap(hook, inner) gives the orig that calls hook with inner.</summary>
        public TOrig Chain<TOrig>(TOrig body, Func<THook, TOrig, TOrig> wrap)
        {
            var chained = body;
            foreach (var hook in hooks.ToArray()) chained = wrap(hook, chained);
            return chained;
        }
    }
}
