/*
 * Batches queued error messages into one text and raises MessageReady with it. ProcessItem appends
 * each item's lines, opening a batch with the header lines, and rearms a one-shot timer. If no
 * item arrives within MAX_Q_DELAY, the timer flushes. Once MAX_ERROR_MSG_ITEMS items are held, the
 * next item forces a flush with a trailing note. Two events keep the paths apart: ProcessItem
 * returns false while a flush runs, and the timer skips its flush while an item is mid-processing.
 * The emitted item carries the latest item's client ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

namespace L2AutoTrade
{
    public class ErrorMsgQueue : CALRIRIX.GeneralFunctionLibrary.WorkerQueueWrapper<ErrorMsgQueue.ErrorMsgItem>
    {
        /// <summary>
        /// Items per batch; with 3, the fourth item triggers the flush, and its own message is not
        /// added in that call.
        /// </summary>
        private const int MAX_ERROR_MSG_ITEMS = 3;
        /// <summary>
        /// Milliseconds used both as the quiet period before a timer flush and as the pause at the
        /// end of every flush.
        /// </summary>
        private const int MAX_Q_DELAY = 1000;

        /// <summary>
        /// Signaled when no flush is in progress; it starts signaled so the first item is accepted.
        /// </summary>
        private readonly ManualResetEvent _flushMsgEv = new ManualResetEvent(true);
        private readonly List<String> _linesTotal = new List<string>();
        /// <summary>
        /// Reset while ProcessItem runs so that a timer flush does not emit a half-built batch.
        /// </summary>
        private readonly ManualResetEvent _processItemEv = new ManualResetEvent(true);

        private readonly String[] _headerLines;

        private int _itemsCount = 0;

        private string _recentClientID;

        private System.Threading.Timer _timer;

        public ErrorMsgQueue(String header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }
            
            // Created disarmed; ProcessItem arms it as a one-shot after each item it adds.
            _timer = new System.Threading.Timer(new TimerCallback(OnTimerElapsed), null, Timeout.Infinite,
                                                            Timeout.Infinite);
            _headerLines = header.Split(new[] { "\n" }, StringSplitOptions.None);
        }

        public void Enqueue(ErrorMsgItem item)
        {
            base.Enqueue(item);
        }

        private void OnTimerElapsed(object state)
        {
            FlushMsg(true);
        }

        private void FlushMsg(Boolean calledByTimer)
        {
            // A timer flush gives up if an item is mid-processing; that call either flushes itself
            // or rearms the timer, so the lines still go out.
            if (calledByTimer && !_processItemEv.WaitOne(0))
            {
                return;
            }
            _flushMsgEv.Reset();
            try
            {
                var sb = new System.Text.StringBuilder();
                lock (_linesTotal)
                {
                    foreach (var line in _linesTotal)
                    {
                        sb.AppendLine(line);
                    }
                    _linesTotal.Clear();
                    _itemsCount = 0;
                }
                var handler = this.MessageReady;
                if (handler != null)
                {
                    var item = new ErrorMsgItem(sb.ToString(), _recentClientID);
                    handler(this, new EventArgs<ErrorMsgItem>(item));
                }
            }
            finally
            {
                // Kept in finally so the pause applies even if a handler throws; ProcessItem
                // refuses items until the event is set again.
                Thread.Sleep(MAX_Q_DELAY);
                _flushMsgEv.Set();
            }
        }

        public event EventHandler<EventArgs<ErrorMsgItem>> MessageReady;

        protected override Boolean ProcessItem(ErrorMsgItem item)
        {
            if (!_flushMsgEv.WaitOne(0))
            {
                return false;
            }
            _processItemEv.Reset();
            try
            {
                Interlocked.Exchange(ref _recentClientID, item.ClientID);
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                lock (_linesTotal)
                {
                    // Example: with header H1 and items A, B and C held, item D appends the note
                    // and flushes H1, A, B, C and the note, leaving D unadded.
                    if (_itemsCount >= MAX_ERROR_MSG_ITEMS)
                    {
                        _linesTotal.Add("\nMore errors, not detailed.");
                        FlushMsg(false);
                        return false;
                    }
                    // An empty list means a new batch, so the header goes first.
                    if (_linesTotal.Count == 0)
                    {
                        foreach (string line in _headerLines)
                        {
                            _linesTotal.Add(line);
                        }
                    }
                    ++_itemsCount;
                }
                var lines = item.Message.Split(new[] { "\n" }, StringSplitOptions.None);
                lock (_linesTotal)
                {
                    foreach (var line in lines)
                    {
                        _linesTotal.Add(line);
                    }
                }
                _timer.Change(MAX_Q_DELAY, Timeout.Infinite);
                return true;
            }
            finally
            {
                _processItemEv.Set();
            }
        }

        ~ErrorMsgQueue()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public class ErrorMsgItem
        {
            public readonly String ClientID;
            public readonly String Message;

            public ErrorMsgItem(String message, String clientID)
            {
                Message = message;
                ClientID = clientID;
            }
        }
    }
}
