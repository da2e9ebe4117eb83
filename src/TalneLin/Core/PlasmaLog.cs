/*
 * Logging helpers that prefix every message with a fixed tag. Messages flagged allLogOnly are
 * printed only while debugAll is true, and LogSequence prints the next line of a fixed list,
 * wrapping around.
 */
using UnityEngine;

namespace TalneLin.Core
{
	public static class PlasmaLog
    {
		/// <summary>
		/// Index into sequence for the next LogSequence call; it only advances while debugAll is
		/// on.
		/// </summary>
		private static int sequenceCount = 0;
		private static string[] sequence = {
		"Memories broken",
		"The truth goes unspoken",
		"I've even forgotten my NAAAAAME!",
		"I don't know the season",
		"Or what is the reson",
		"I'm standing here holding my BLAAAAADE!",
		"A desolate place! (place!)",
		"Without any trace! (trace!)",
		"It's only the cold wind I feel",
		"It's me that I spite",
		"As I stand up and fight",
		"The only thing I know for real...",
		"THERE WILL BE",
		"BLOOD! (BLOOD!)",
		"SHED! (SHED!)",
		"THE MAN IN THE MIRROR NODS HIS HEAD!",
		"THE ONLY ONE!",
		"LEFT!",
		"WILL RIDE UPON THE DRAGON'S BACK!",
		"Because the mountains don't give back what they taaake",
		"OH NO, THERE WILL BE",
		"BLOOD! (BLOOD!)",
		"SHED! (SHED!)",
		"IT'S THE ONLY THING I'VE EVER KNOOOOWN!",
		"Losing my identityyy",
		"Wondering, have I gone insane?",
		"To find the truth in fronta meee",
		"I must climb this mountain range",
		"Looking downward from this deadly height",
		"And never realizing why I fiiiiight!"
		};

		/// <summary>
		/// Public and writable, so other code can enable verbose output at runtime; it also gates
		/// the unmatched-shader warning in StubShaders.
		/// </summary>
		public static bool debugAll = false;

        public static void Log(string output, bool allLogOnly = false)
        {
			// Prints when the message is not verbose-only or verbose mode is on: Log("x") always
			// prints, Log("x", true) prints only when debugAll is true.
			if (!allLogOnly || debugAll)
			{
				Debug.Log("[SSCPPlugin.SyneRel]: " + output);
			}
		}

		public static void LogWarn(string output, bool allLogOnly = false)
		{
			if (!allLogOnly || debugAll)
			{
				Debug.LogWarning("[SSCPPlugin.SyneRel]: " + output);
			}
		}

		public static void LogError(string output, bool allLogOnly = false)
		{
			if (!allLogOnly || debugAll)
			{
				Debug.LogError("[SSCPPlugin.SyneRel]: " + output);
			}
		}

		public static void LogSequence()
		{
			if (debugAll)
			{
				Debug.LogWarning("[SSCPPlugin.SyneRel]: " + sequence[sequenceCount]);
				sequenceCount++;
				// Wraps to the start after the last entry: with 30 entries, index 29 is printed
				// and the counter goes back to 0.
				if (sequenceCount >= sequence.Length)
				{
					sequenceCount = 0;
				}
			}
		}
	}
}
