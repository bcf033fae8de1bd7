/*
 * Holds one tag read from an inventory event: PC, EPC, signal strength and antenna, set once by
 * the internal constructor and read-only afterwards.
 */
using System;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="Devices.A252Device.InventoryEvent"/>, <see cref="Devices.A1000.A1000Device.InventoryEvent"/>, <see cref="Devices.A8000.A8000Device.InventoryEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class InventoryEventArgs : EventArgs
    {
        public string PC { get; private set; }

        public string EPC { get; private set; }

        public double RSSI { get; private set; }

        public int Antenna { get; private set; }

        internal InventoryEventArgs(string pc, string epc, double rssi, int ant)
        {
            this.PC = pc;
            this.EPC = epc;
            this.RSSI = rssi;
            this.Antenna = ant;
        }

        /// <summary>
        /// RSSI is shown with two decimals in the current culture, so pc "3000", epc "E200", rssi
        /// -61.456 and antenna 1 give "[3000], [E200], -61.46, 1".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}], [{1}], {2:0.00}, {3}", this.PC, this.EPC, this.RSSI, this.Antenna);
        }
    }
}
