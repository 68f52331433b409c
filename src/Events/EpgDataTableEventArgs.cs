/*
 * Carries one StalkerEpgDataTableItem to event handlers; the item is fixed when the arguments are
 * constructed.
 */
using iptv.Xtream.Entities;
using System;

namespace BelreRen.Events
{
    public class EpgDataTableEventArgs : EventArgs
    {
        public StalkerEpgDataTableItem EpgDataTableItem { get; private set; }

        public EpgDataTableEventArgs(StalkerEpgDataTableItem magEpgDataTableItem)
        {
            EpgDataTableItem = magEpgDataTableItem;
        }
    }
}
