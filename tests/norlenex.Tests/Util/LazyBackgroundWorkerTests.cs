/*
 * Holds the first pass of a LazyBackgroundWorker open while five more Run calls arrive, then
 * checks that those calls produce exactly one extra pass.
 */
using System.Threading;
using norlenex.Util;
using Xunit;

namespace norlenex.Tests.Util
{
    // Preview grids and text paths rebuild through LazyBackgroundWorker on each change.
    public class LazyBackgroundWorkerTests
    {
        [Fact]
        public void RunsDuringAPass_FoldIntoOneMorePass()
        {
            int passes = 0;
            using var firstPassStarted = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            using var secondPassDone = new ManualResetEventSlim();
            var worker = new LazyBackgroundWorker(() =>
            {
                int pass = Interlocked.Increment(ref passes);
                firstPassStarted.Set();
                // Blocks the first pass until release, so the later Run calls land mid-pass; once
                // release is set, later passes go straight through.
                release.Wait(5000);
                if (pass == 2) secondPassDone.Set();
            });

            worker.Run();
            Assert.True(firstPassStarted.Wait(5000));
            for (int i = 0; i < 5; i++) worker.Run();
            release.Set();

            Assert.True(secondPassDone.Wait(5000));
            // Leaves time for any third pass to show up before the count is checked.
            Thread.Sleep(200);
            Assert.Equal(2, Volatile.Read(ref passes));
        }
    }
}
