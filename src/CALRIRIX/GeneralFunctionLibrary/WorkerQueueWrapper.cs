using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Collects items from any thread and drains them on one pool thread at a time. _mWorkState
    /// moves READY to PROCESSING in Enqueue, back to READY when the worker exits, and to STOP for
    /// good on Dispose.
    /// </summary>
    public abstract class WorkerQueueWrapper<T> : IDisposable
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly ThreadStart _worker;
        private readonly object _mWorkerAsynPadlock = new object();
        private int _mDisposeInProgress;
        private int _mWorkState;
        private IAsyncResult _mWorkerAsyn;
        private readonly int _batchDelay;

        protected WorkerQueueWrapper() : this(0)
        {
        }

        /// <summary>
        /// batchDelay is the number of milliseconds the worker keeps draining into one batch. A
        /// value of 0 gives one item per batch.
        /// </summary>
        protected WorkerQueueWrapper(int batchDelay)
        {
            _worker = Worker;
            _batchDelay = batchDelay;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public int Count
        {
            get
            {
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            // CompareExchange with equal values is an atomic read. Items that arrive after Dispose
            // has started are dropped.
            if (Interlocked.CompareExchange(ref _mDisposeInProgress, YES, YES) == YES)
            {
                return;
            }


            lock (_queue)
            {
                _queue.Enqueue(item);
            }

            // Only the caller that wins the READY to PROCESSING switch starts a worker. Otherwise
            // the running worker picks up the item, and after STOP nothing runs.
            lock (_mWorkerAsynPadlock)
            {
                // check again, just in case that previous thread has died here.
                if (Interlocked.CompareExchange(ref _mWorkState, WORK_PROCESSING, WORK_READY) != WORK_READY)
                {
                    return;
                }
                if (_mWorkerAsyn != null)
                {
                    // Each BeginInvoke is paired with an EndInvoke. The previous worker has
                    // already left its loop, so this returns quickly and rethrows any exception
                    // that escaped it.
                    _worker.EndInvoke(_mWorkerAsyn);
                    _mWorkerAsyn = null;
                }
                _mWorkerAsyn = _worker.BeginInvoke(null, null);
            }
        }

        ~WorkerQueueWrapper()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (Interlocked.CompareExchange(ref _mDisposeInProgress, YES, NO) == YES)
            {
                // Dispose is called, but in progress.
                return;
            }

            // STOP ends the worker loop after its current batch and keeps Enqueue from starting
            // another worker. Items still queued are not processed.
            Interlocked.Exchange(ref _mWorkState, WORK_STOP);
            lock (_mWorkerAsynPadlock)
            {
                if (_mWorkerAsyn == null)
                {
                    // Possible Dispose being called without any Enqueue
                    return;
                }
                try
                {
                    // Blocks until the running worker returns. Its exceptions reach the caller
                    // only through Dispose(); on the finalizer thread they are swallowed.
                    _worker.EndInvoke(_mWorkerAsyn);
                }
                catch (Exception)
                {
                    if (disposing)
                    {
                        throw;
                    }
                }
                _mWorkerAsyn = null;
            }
        }


        private void Worker()
        {
            // Set once an exit has put the state back to READY under the queue lock.
            bool readyAgain = false;
            try
            {
                TimeSpan maxWaitingTime = TimeSpan.FromMilliseconds(_batchDelay);
                while (Interlocked.CompareExchange(ref _mWorkState, WORK_PROCESSING, WORK_PROCESSING) == WORK_PROCESSING)
                {
                    IList<T> items = new List<T>();
                    DateTime startAt = DateTime.Now;
                    // Drains until the queue is empty or _batchDelay has passed, and never waits
                    // for new items. With 50 ms and 3 queued items, the batch holds all 3 and is
                    // handled at once.
                    do
                    {
                        T item;
                        lock (_queue)
                        {
                            if (_queue.Count > 0)
                            {
                                item = _queue.Dequeue();
                                items.Add(item);
                            }
                            else
                            {
                                if (items.Count == 0)
                                {
                                    // The queue is empty, so exit. The state goes back to READY
                                    // under the queue lock, so the next Enqueue, even one that
                                    // comes before this worker has returned, starts a new worker.
                                    Interlocked.CompareExchange(ref _mWorkState, WORK_READY, WORK_PROCESSING);
                                    readyAgain = true;
                                    return;
                                }
                                break;
                            }
                        }
                    } while (DateTime.Now - startAt < maxWaitingTime);

                    bool success = false;
                    try
                    {
                        // items is never empty here. Each item goes through ProcessItem in order,
                        // and ProcessItems runs only if ProcessItem returned true for all of them.
                        // A false from either call or any exception counts as failure.
                        success = items.All(ProcessItem) && ProcessItems(items);
                    }
                    catch (Exception)
                    {
                    }
                    if (success)
                    {
                        continue;
                    }
                    {
                        // On failure every queued item is discarded and the worker stops.
                        lock (_queue)
                        {
                            // _queue.Clear() = displose with lost message
                            _queue.Clear();
                            Interlocked.CompareExchange(ref _mWorkState, WORK_READY, WORK_PROCESSING);
                            readyAgain = true;
                        }
                    }
                    return;
                }
            }
            finally
            {
                // Conditional, so that a STOP set by Dispose, or the PROCESSING of a worker that
                // an Enqueue has started since, is not overwritten with READY.
                if (!readyAgain)
                {
                    Interlocked.CompareExchange(ref _mWorkState, WORK_READY, WORK_PROCESSING);
                }
            }
        }

        /// <summary>
        /// Caution: This message will be called in separated thread.
        /// Process one item on thread pool.
        /// When return true it will continue processing queue item, or return false the whole queue will be cleaned up.
        /// </summary>
        /// <param name="item">A item.</param>
        /// <returns></returns>
        protected virtual bool ProcessItem(T item)
        {
            return true;
        }

        /// <summary>
        /// Caution: This message will be called in separated thread.
        /// Process batch of items on thread pool.
        /// When return true it will continue processing queue item, or return false the whole queue will be cleaned up.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual bool ProcessItems(IList<T> items)
        {
            return true;
        }

        #region __ Constant __

        // constant indicate to state of thread, also to represent bool value
        private const int WORK_READY = 0;
        private const int WORK_PROCESSING = 1;
        private const int WORK_STOP = 2;
        private const int YES = 1;
        private const int NO = 0;

        #endregion

        #region __ DBG name/cat __

        private static readonly String DBG_CAT = typeof (WorkerQueueWrapper<T>).FullName;

        #endregion DBG name/cat

    }
}
