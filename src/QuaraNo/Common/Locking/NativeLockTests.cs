/*
 * Tests NativeLock, which runs an action while holding a lock on a uint key and returns false when
 * that key is already held. The first test runs an uncontended action. It then expects a timeout
 * during a long action. Finally, a second thread holds key 1 so that a competing call must fail.
 * The second test holds keys 1 and 2 on two threads at once, chaining them with ManualResetEvents,
 * to show that different keys don't block each other.
 */
using System;
using QuaraNo.Common.Encryption;
using QuaraNo.Common.Locking;
using QuaraNo.Common.Threading;
using Xunit;

namespace QuaraNo.Common.Locking
{
    public class NativeLockTests
    {
        [Fact]
        public void LockedActionTest()
        {
            var rand = new RandomHelper();
            var locker = new NativeLock<LockTestModel, uint>(rand);

            bool executed = false;
            locker.LockedAction(1, (cancellation) =>
            {
                executed = true;
            });

            Assert.True(executed);

            // The key is free at this point, so only the 30 s sleep can exceed the 1 ms limit, and
            // the call is expected to throw LockingTimeoutException.
            Assert.Throws<LockingTimeoutException>(() =>
            {
                return locker.LockedAction(1, TimeSpan.FromMilliseconds(1), (cancellation) =>
                {
                    System.Threading.Thread.Sleep(30000);
                });
            });

            var waitEvent = new System.Threading.ManualResetEvent(false);
            var waitForThread = new System.Threading.ManualResetEvent(false);
            var thread1 = RunInThread(() =>
            {
                locker.LockedAction(1, (cancellation) =>
                {
                    waitForThread.Set();
                    waitEvent.WaitOne();
                });
            });

            // Waits until the thread is inside its locked action, so key 1 is surely held before
            // the competing call; 10 s bounds the wait.
            waitForThread.WaitOne(10000);

            Assert.False(locker.LockedAction(1, (cancellation) =>
            {
            }));

            // Lets the background thread leave its lock and finish.
            waitEvent.Set();
        }

        /// <summary>
        /// Starts the action on a new thread and returns without joining it; a null action leaves
        /// the thread doing nothing.
        /// </summary>
        protected System.Threading.Thread RunInThread(Action action)
        {
            var thread = new System.Threading.Thread(() => { action?.Invoke(); });

            thread.Start();

            return thread;
        }

        [Fact]
        public void MultipleKeysLockTest()
        {
            var rand = new RandomHelper();
            var locker = new NativeLock<LockTestModel, uint>(rand);

            var waitForThread1 = new System.Threading.ManualResetEvent(false);
            var waitForThread2 = new System.Threading.ManualResetEvent(false);
            var waitForThread1Done = new System.Threading.ManualResetEvent(false);
            var waitForThread2Done = new System.Threading.ManualResetEvent(false);
            bool thread1Executed = false;
            bool thread2Executed = false;
            var thread1 = RunInThread(() =>
            {
                waitForThread1.Set();
                Assert.True(locker.LockedAction(1, (cancellation) =>
                {
                    // Thread 1 stays inside its key 1 lock until thread 2 signals from inside its
                    // key 2 lock, so both locks are held at the same moment.
                    waitForThread2.WaitOne(10000);
                    thread1Executed = true;
                }));
                waitForThread1Done.Set();
            });
            waitForThread1.WaitOne(10000);

            var thread2 = RunInThread(() =>
            {
                Assert.True(locker.LockedAction(2, (cancellation) =>
                {
                    waitForThread2.Set();
                    thread2Executed = true;
                }));
                waitForThread2Done.Set();
            });

            waitForThread1Done.WaitOne(10000);
            waitForThread2Done.WaitOne(10000);

            Assert.True(thread1Executed);
            Assert.True(thread2Executed);
        }

        /// <summary>
        /// Empty type passed as the first generic argument of NativeLock.
        /// </summary>
        public class LockTestModel
        {
        }
    }
}
