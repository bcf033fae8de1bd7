/*
 * Names the states of an ItemTest inventory run, each carrying a Description attribute with
 * readable text for it.
 */
using System.ComponentModel;

namespace ItemTest.source.readermodes
{
    //The finite state machine capability
    public enum ETagInventoryState
    {
        [Description("ItemTest is currently not running any inventories.")]
        Idle,
        /// <summary>
        /// Setup has two outcomes, SetupComplete and SetupFailed, rather than one end state.
        /// </summary>
        [Description("ItemTest has finished applying settings to all active readers.")]
        SetupComplete,
        [Description("ItemTest has failed applying settings to all active readers.")]
        SetupFailed,
        /// <summary>
        /// Delaying, Inventorying and Paused each pair with a matching Complete state that marks
        /// the end of that phase, so a run passes through both states of a pair.
        /// </summary>
        [Description("ItemTest is waiting a set amount of time before starting")]
        Delaying,
        [Description("ItemTest completed waiting a set amount of time before starting")]
        DelayingComplete,
        [Description("ItemTest is inventorying tags")]
        Inventorying,
        [Description("ItemTest just finished inventorying tags")]
        InventoryingComplete,
        [Description("ItemTest is waiting a set amount of time not inventorying")]
        Paused,
        [Description("ItemTest completed waiting a set amount of time not inventorying")]
        PausedComplete,       
    }
}
