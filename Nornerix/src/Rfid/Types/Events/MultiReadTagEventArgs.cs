/*
 * Holds one multi-bank read result: a tag's PC and EPC, the memory bank read, the data returned
 * from it and the antenna, all fixed by the internal constructor.
 */
using System;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="Devices.A1000.A1000Device.MultiReadTagEvent"/>, <see cref="Devices.A8000.A8000Device.MultiReadEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class MultiReadTagEventArgs : EventArgs
    {
        public string PC { get; private set; }

        public string EPC { get; private set; }

        public BankType Bank { get; private set; }

        public string Data { get; private set; }

        public int Antenna { get; private set; }

        internal MultiReadTagEventArgs(string pc, string epc, BankType bank, string data, int ant)
        {
            this.PC = pc;
            this.EPC = epc;
            this.Bank = bank;
            this.Data = data;
            this.Antenna = ant;
        }

        /// <summary>
        /// PC, EPC and Data are bracketed so an empty value still shows as []; Bank prints through
        /// its enum's ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}], [{1}], {2}, [{3}], {4}", this.PC, this.EPC, this.Bank, this.Data, this.Antenna);
        }
    }
}
