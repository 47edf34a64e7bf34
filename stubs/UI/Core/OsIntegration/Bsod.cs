// Stand-in for the maker's framework: decides from a stack trace whether an exception calls for
// the product's BSOD event, and a plain stand-in for raising that event, whose native part cannot
// be had here: it only traces the request.
using System;
using System.Linq;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Framework.Log;

namespace NorveVia.UI.Core.OsIntegration
{
    public abstract class BsodDesider
    {
        /// <summary>Each inner array: frames that must all stand, in this order, at the top of the stack.</summary>
        protected abstract string[][] BsodStackTopSignatures { get; set; }

        /// <summary>Each inner array: frames that must all stand in the stack, in call order (caller first).</summary>
        protected abstract string[][] BsodMethodChainsSignatures { get; set; }

        public bool ShouldGenerateBsod(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return false;
            }

            var frames = stackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                   .Select(f => f.Trim())
                                   .ToArray();

            return (BsodStackTopSignatures ?? Array.Empty<string[]>()).Any(chain => IsChainAt(frames, chain, 0))
                   || (BsodMethodChainsSignatures ?? Array.Empty<string[]>()).Any(chain => ContainsChain(frames, chain));
        }

        private static bool IsChainAt(string[] frames, string[] chain, int start)
        {
            return chain.Length > 0 && frames.Length - start >= chain.Length
                   && chain.Select((signature, i) => frames[start + i].Contains(signature, StringComparison.Ordinal)).All(x => x);
        }

        /// <summary>A stack trace lists the callee first, so the chain, caller first, is looked for from the bottom up.</summary>
        private static bool ContainsChain(string[] frames, string[] chain)
        {
            var position = frames.Length - 1;
            foreach (var signature in chain)
            {
                while (position >= 0 && !frames[position].Contains(signature, StringComparison.Ordinal))
                {
                    position--;
                }

                if (position < 0)
                {
                    return false;
                }

                position--;
            }

            return chain.Length > 0;
        }
    }

    public static class BsodInitiator
    {
        private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Exception);

        public static void GenerateBsod()
        {
            Tracer.TraceWarning($"BSOD event requested (stand-in: no native event is raised).");
        }
    }
}
