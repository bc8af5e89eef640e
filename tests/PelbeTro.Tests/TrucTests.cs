/*
 * Checks that Truc calls its handler's target while holding it only weakly, so the target can be
 * collected and Handler then returns null.
 */
using System;
using System.Runtime.CompilerServices;
using PelbeTro.Utilities;
using Xunit;

namespace PelbeTro.Tests
{
    public class TrucTests
    {
        private class Listener
        {
            public int Calls;
            public void OnEvent(object sender, EventArgs e) { Calls++; }
        }

        /// <summary>
        /// NoInlining keeps the listener's only strong reference in this frame, so it is gone once
        /// the method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Truc HoldListener()
        {
            var listener = new Listener();
            var truc = new Truc(listener.OnEvent);
            truc.Handler(null, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);
            return truc;
        }

        [Fact]
        public void TheHandlerReachesItsTargetWithoutKeepingItAlive()
        {
            Truc truc = HoldListener();
            // Collecting again after finalizers have run also reclaims objects freed by them
            // before the check.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(truc.Target.IsAlive);
            Assert.Null(truc.Handler);
        }
    }
}
