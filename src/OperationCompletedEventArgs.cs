/*
 * Event data that carries the IAsyncResult of a finished asynchronous operation. The constructor
 * sets it, and handlers can read or replace it.
 */
using System;

namespace Pwned
{
    public class OperationCompletedEventArgs : EventArgs
    {
        private IAsyncResult asyncResult;

        public IAsyncResult AsyncResult
        {
            get { return asyncResult; }
            set { asyncResult = value; }
        }

        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }

    }
}
