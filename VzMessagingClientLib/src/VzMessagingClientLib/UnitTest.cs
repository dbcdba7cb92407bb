/*
 * Placeholder disposable class whose constructor and Dispose(bool) do nothing; Dispose only
 * suppresses finalization for the instance.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;

namespace VzMessagingClientLib
{
    public sealed unsafe class UnitTest : IDisposable
    {
        public UnitTest()
        { 
        
        }

        #region IDisposable Members

        protected void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
