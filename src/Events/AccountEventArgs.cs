/*
 * Carries an account, and optionally the UI element it belongs to, to event handlers; both are set
 * only by the constructor.
 */
using BelreRen.Classes;
using System;
using System.Windows;

namespace BelreRen.Events
{
    public class AccountEventArgs : EventArgs
    {
        public Account Acc { get; private set; }
        public FrameworkElement Element { get; private set; }

        public AccountEventArgs(Account account, FrameworkElement element = null)
        {
            Acc = account;
            Element = element;
        }
    }
}
