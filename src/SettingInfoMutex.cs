/*
 * Holds a named mutex from TwCommon for the lifetime of the object: the constructor fetches it and
 * waits up to 60 seconds to own it, and Dispose releases and closes it. mSettingSyncLocked records
 * whether ownership was actually gained, so a release is attempted only then. Timeouts and errors
 * are logged rather than thrown, so the caller carries on even when the lock was not obtained.
 * Wrapping work in a using block ties ownership to that block's scope.
 */
using System;
using System.Threading;
using twitterAPforSV.Common;
using twitterAPforSV;
using twitterAPforSV.Model;

namespace twitterAPforSV
{
    public class SettingInfoMutex : IDisposable
    {
        private System.Threading.Mutex mSettingSyncMutex;
        /// <summary>
        /// True only while this instance owns the mutex; syncExit checks it so ReleaseMutex is
        /// never called on a mutex this thread does not hold.
        /// </summary>
        private bool mSettingSyncLocked;
        private bool disposed;

        public SettingInfoMutex()
        {
            mSettingSyncMutex = TwCommon.GetGlobalMutex("TwitterAP For SmartVision Data Synchro", false);
            this.syncEnter();
        }

        protected void syncEnter()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".syncEnter");
            try
            {
                // WaitOne returns false after 60000 ms without ownership, and the object then
                // stays usable but unlocked.
                mSettingSyncLocked = mSettingSyncMutex.WaitOne(60000, false);
                if (!mSettingSyncLocked)
                {
                    AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".syncEnter:Timeout");
                }
            }
            catch (AbandonedMutexException ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Warning, this.GetType().FullName + ".syncEnter:" + ex.Message);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                // A wait that ends with AbandonedMutexException still gives this thread ownership,
                // so it counts as locked and must be released later.
                mSettingSyncLocked = true;
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".syncEnter:" + ex.Message);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                mSettingSyncLocked = false;
            }
        }

        protected void syncExit()
        {
            AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".syncExit(locked:"+ mSettingSyncLocked.ToString()+")");
            try
            {
                if (mSettingSyncLocked)
                {
                    // Cleared before ReleaseMutex so that a throwing release does not leave the
                    // flag set for a second attempt.
                    mSettingSyncLocked = false;

                    mSettingSyncMutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                AppLog.OutLog(AppLog.LogLevel.Error, this.GetType().FullName + ".syncExit:" + ex.Message);
                AppLog.OutLog(AppLog.LogLevel.Debug, ex.ToString());
                mSettingSyncLocked = false;
            }
        }

        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        ~SettingInfoMutex()
        {
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            // Only the explicit Dispose path releases and closes the mutex; the finalizer path
            // just marks the object disposed.
            if (disposing)
            {
                try
                {
                    this.syncExit();
                    mSettingSyncLocked = false;
                    this.mSettingSyncMutex.Close();
                    this.mSettingSyncMutex = null;
                }
                catch(Exception ex)
                {
                    AppLog.OutLog(AppLog.LogLevel.Info, this.GetType().FullName + ".Dispose Error:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run, whichever path called it.
        /// </summary>
        protected void ThrowExceptionIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

    }
}
