using System;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Action state
    /// </summary>
    public enum ActionState
    {
        /// <summary>
        /// Stop action
        /// </summary>
        Stop,

        /// <summary>
        /// Inventory in once
        /// </summary>
        InventoryOnce,

        /// <summary>
        /// Start of the inventory
        /// </summary>
        Inventory,

        /// <summary>
        /// Tag data reading
        /// </summary>
        Read,

        /// <summary>
        /// Tag data writing
        /// </summary>
        Write,

        /// <summary>
        /// Tag lock
        /// </summary>
        Lock,

        /// <summary>
        /// Tag Kill
        /// </summary>
        Kill,

        /// <summary>
        /// Block of data writing
        /// </summary>
        BlockWrite,

        /// <summary>
        /// Block of data eraseing
        /// </summary>
        BlockErase,

        /// <summary>
        /// Multi-tags data reading
        /// </summary>
        MultiRead,

        /// <summary>
        /// Tag reading
        /// </summary>
        TagRead,

        /// <summary>
        /// Tag writing
        /// </summary>
        TagWrite,

        /// <summary>
        /// Tag password checking
        /// </summary>
        CheckPassword,
    }
}
