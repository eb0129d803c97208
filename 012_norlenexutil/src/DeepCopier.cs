/*
 * Deep-copies values of any type by handing the work to CopierGenerator<T> with a CopyContext,
 * either a per-thread one or one the caller supplies.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;

namespace norlenex.Util
{
    public static class DeepCopier
    {
        internal static readonly CopyPolicy CopyPolicy = new CopyPolicy();

        internal static readonly MethodInfos MethodInfos = new MethodInfos();
        /// <summary>
        /// Each thread has its own context, and that context is reset after every top-level copy.
        /// </summary>
        private static readonly ThreadLocal<CopyContext> Context = new(() => new CopyContext());

        public static T Copy<T>(T original)
        {
            var context = Context.Value;
            try
            {
                return CopierGenerator<T>.Copy(original, context);
            }
            finally
            {
                context.Reset();
            }
        }

        /// <summary>
        /// The caller owns this context; unlike the single-argument overload, this one does not
        /// reset it.
        /// </summary>
        public static T Copy<T>(T original, CopyContext context)
        {
            return CopierGenerator<T>.Copy(original, context);
        }
    }
}
