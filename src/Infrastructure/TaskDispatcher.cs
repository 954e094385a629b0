/*
 * Runs queued actions one at a time, in enqueue order, on a single background thread owned by a
 * lazily created singleton. Nothing runs until Start is called. Producers enqueue and then pulse
 * under the queue lock. The worker drains the queue and waits only if it is still empty.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace brataVia.Infrastructure
{
    public class TaskDispatcher
    {
        private static TaskDispatcher _instance;
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        private readonly Thread thread;

        private TaskDispatcher()
        {
            thread = new Thread(Exectute) { IsBackground = true };
        }

        public static TaskDispatcher GetInstance()
        {
            return _instance ?? (_instance = new TaskDispatcher());
        }

        public void Start()
        {
            thread.Start();
        }

        private void Exectute()
        {
            while (true)
            {
                while (queue.Count > 0)
                {
                    Action action;
                    if (queue.TryDequeue(out action))
                    {
                        action();
                    }
                }
                // The emptiness check and Wait happen under the same lock that AddAction takes to
                // pulse, so an action enqueued just after draining is not left waiting.
                lock (queue)
                {
                    if (queue.Count == 0)
                        Monitor.Wait(queue);
                }
            }
        }

        private void AddAction(Action actionToAdd)
        {
            queue.Enqueue(actionToAdd);
            lock (queue)
            {
                Monitor.Pulse(queue);
            }
        }

        public static void AddActionTask(Action actionToAdd)
        {
            GetInstance().AddAction(actionToAdd);
        }
    }
}
