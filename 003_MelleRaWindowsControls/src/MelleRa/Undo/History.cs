/*
 * Declares the undo contracts: a disposable transaction that exposes the multi-action it
 * accumulates, and a multi-action that is both an action and an editable list of actions; both
 * carry a settable IsDelayed flag.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Undo
{
    public interface ITransaction:IDisposable
    {
        /// <summary>
        /// Get-only, so the accumulating multi-action cannot be swapped out during the transaction;
        /// actions are added through its IList&lt;IAction&gt; members.
        /// </summary>
        IMultiAction AccumulatingAction
        {
            get;
        }

        bool IsDelayed
        {
            get;
            set;
        }
    }

   
    public interface IMultiAction:IAction,IList<IAction>
    {
        bool IsDelayed
        {
            get;
            set;
        }
    }
}
