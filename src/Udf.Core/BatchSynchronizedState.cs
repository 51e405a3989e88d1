/*
 * Provides a simple write flag for derived types: AcquireWriteLock sets it and returns true only
 * if it was clear, ReleaseWriteLock clears it, and Locked reports it.
 */
#define CODE_ANALYSIS

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public abstract class BatchSynchronizedState
    {
        private bool _writeLock;
        #region public
        public bool Locked
        {
            get
            {
                return _writeLock;
            }
        }
        public bool AcquireWriteLock()
        {
            if (_writeLock)
            {
                return false;
            }
            _writeLock = true;
            return true;
        }
        public void ReleaseWriteLock()
        {
            _writeLock = false;
        }
        #endregion
    }
}
