/*
 * Repeatedly queues an action onto the dispatcher of the thread that constructed it, timed from a
 * background task. The loop wakes once per interval and reads the state: 0 (Skip) waits, 1
 * (Execute) queues the action at Background priority, and 2 (Close) ends the loop. The state
 * starts at 0, so the owner must call SetState with Execute before anything runs. Construction
 * must happen on the UI thread that should run the action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using brataVia.Model;

namespace brataVia.Infrastructure
{
    public class TimedActionExecutor
    {
        readonly Action mCommandToPerform;
        readonly Dispatcher mDispatcher;
        /// <summary>
        /// Nothing in this class calls Set on it, so each WaitOne acts as a timed sleep.
        /// </summary>
        readonly AutoResetEvent mPollWait = new AutoResetEvent(false);
        readonly int mInitialWaitInMs;
        /// <summary>
        /// Every constructor passes through the three-argument one, which overwrites this value;
        /// the one-argument form uses 250 ms.
        /// </summary>
        readonly int mPollReadTime = 1000;
        int mPollValue;

        public TimedActionExecutor(Action commandToPerform) : this(commandToPerform, 250, 0){}
        public TimedActionExecutor(Action commandToPerform, int pollTimeInMs) : this(commandToPerform, pollTimeInMs, 0) { }

        public TimedActionExecutor(Action commandToPerform, int pollTimeInMs, int initialWaitInMs)
        {
            mCommandToPerform = commandToPerform;
            mPollReadTime = pollTimeInMs;
            mInitialWaitInMs = initialWaitInMs;
            mDispatcher = Dispatcher.CurrentDispatcher;
            var task = new Task(GetUpdatedValues, TaskCreationOptions.PreferFairness);
            task.Start();
        }

        void GetUpdatedValues()
        {
            // Initial delays under 500 ms are skipped, so 300 starts polling at once.
            if (mInitialWaitInMs >= 500)
                mPollWait.WaitOne(mInitialWaitInMs);
            while (mPollValue != 2)
            {
                try
                {
                    if (mPollValue == 1)
                    {
                        // BeginInvoke queues the action and returns without waiting for it to run.
                        mDispatcher.BeginInvoke(DispatcherPriority.Background, mCommandToPerform);
                    }
                }
                catch (Exception)
                {
                }
                // A state change is noticed only on the next wake-up, up to one interval later.
                mPollWait.WaitOne(mPollReadTime);
            }
            mPollWait.Dispose();
        }

        public void SetState(PollEnum pollState)
        {
            switch (pollState)
            {
                case PollEnum.Skip:
                    // Each PollEnum value maps to the 0/1/2 codes the polling loop checks.
                    Interlocked.Exchange(ref mPollValue, 0);
                    break;
                case PollEnum.Execute:
                    Interlocked.Exchange(ref mPollValue, 1);
                    break;
                case PollEnum.Close:
                    Interlocked.Exchange(ref mPollValue, 2);
                    break;
            }
        }

        public void SetStateToSkip()
        {
            SetState(PollEnum.Skip);
        }

        public void SetStateToExecute()
        {
            SetState(PollEnum.Execute);
        }

        public void SetStateToClose()
        {
            SetState(PollEnum.Close);
        }
    }
}
