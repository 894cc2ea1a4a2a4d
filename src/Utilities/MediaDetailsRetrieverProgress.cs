/*
 * Counts processed items atomically and raises OnInformThresholdTriggered each time the count
 * reaches a multiple of InformThreshold; with a threshold of 10 it fires on the 10th, 20th and
 * 30th increment.
 */
using System;
using System.Threading;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    internal class MediaDetailsRetrieverProgress
    {
        #region Public Properties

        /// <summary>
        /// A threshold of 0 makes Increment throw DivideByZeroException.
        /// </summary>
        public int InformThreshold { get; internal set; }

        #endregion

        #region Events

        public event EventHandler OnInformThresholdTriggered;

        #endregion

        #region Private Fields

        #region [Data]

        private int _count;

        #endregion

        #endregion


        #region Ctors

        public MediaDetailsRetrieverProgress(int threshold)
        {
            InformThreshold = threshold;
            _count = 0;
        }

        #endregion

        #region Public Methods

        public void Reset()
        {
            _count = 0;
        }

        public void Increment()
        {
            // Using the value Interlocked returns means each multiple is seen by exactly one
            // caller, even under concurrent increments; the event runs on that caller's thread.
            if (Interlocked.Increment(ref _count) % InformThreshold == 0)
            {
                OnInformThresholdTriggered?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
