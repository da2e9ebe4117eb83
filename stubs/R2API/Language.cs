// Stand-in for R2API's LanguageAPI and SoundAPI: tokens and overlays feed the game's Language
// lookup; sound banks are read from their files.
using System.Collections.Generic;
using System.IO;

namespace R2API
{
    public static class LanguageAPI
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        internal static readonly List<LanguageOverlay> overlays = new List<LanguageOverlay>();

        public static void Add(string key, string value) => tokens[key] = value;

        public static LanguageOverlay AddOverlay(string key, string value)
        {
            var overlay = new LanguageOverlay(key, value);
            overlays.Add(overlay);
            return overlay;
        }

        /// <summary>The text for a token: the newest overlay first, then what was added.</summary>
        internal static bool TryGet(string key, out string value)
        {
            for (int i = overlays.Count - 1; i >= 0; i--)
                if (overlays[i].key == key) { value = overlays[i].value; return true; }
            return tokens.TryGetValue(key, out value);
        }

        public class LanguageOverlay
        {
            internal readonly string key, value;
            internal LanguageOverlay(string key, string value) { this.key = key; this.value = value; }
            public void Remove() => overlays.Remove(this);
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            internal static readonly Dictionary<uint, byte[]> banks = new Dictionary<uint, byte[]>();
            public static uint Add(string path)
            {
                var id = (uint)banks.Count + 1;
                banks[id] = File.ReadAllBytes(path);
                return id;
            }
        }
    }
}
