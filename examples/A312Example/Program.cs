using System;
using System.Threading;

using Nornerix.Connectors.Type;
using Nornerix.Devices.Remote.A312;
using Nornerix.Rfid.Types;

namespace A312Example
{
    /// <summary>
    /// A312Example [host] [port]: connects to a reader over TCP, prints its version and name, reads
    /// and sets the antenna parameters, runs an inventory for a few seconds, reads the EPC bank of
    /// a tag and writes a word to it, then disconnects.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5000;

            A312Device device = new A312Device();
            ManualResetEvent connected = new ManualResetEvent(false);
            AutoResetEvent accessed = new AutoResetEvent(false);
            string readData = null;
            uint accessResult = 0;

            // 1. Connect over TCP; Connected comes once the driver's handshake is done.
            device.ChangeConnectState += (sender, e) =>
            {
                Console.WriteLine("Connect state: {0}", e);
                if (e.State == ConnectState.Connected)
                    connected.Set();
            };
            device.InventoryTag += (sender, e) => Console.WriteLine("Tag: {0}", e);
            device.AccessResult += (sender, e) =>
            {
                readData = e.Data;
                accessResult = e.Result;
                accessed.Set();
            };

            device.ConnectWIthNetwork(host, port);
            if (!connected.WaitOne(20000))
            {
                Console.WriteLine("Not connected to {0}:{1}", host, port);
                return 1;
            }

            // 2. Version and device name, read during the handshake.
            Console.WriteLine("Version: {0}, device name: {1}", device.Version, device.DeviceName);

            // 3. Antenna parameters: read, then use every antenna.
            AntParamInfo antennas = device.GetAntParam();
            Console.WriteLine("Antennas: {0}", antennas);
            for (int i = 0; i < antennas.Count; i++)
                antennas[i].Used = true;
            device.SetAntParam(antennas);
            Console.WriteLine("Antennas set: {0}", device.GetAntParam());

            // 4. Inventory for a few seconds.
            device.Inventory();
            Thread.Sleep(2000);
            device.StopAction();
            accessed.WaitOne(3000);
            WaitIdle(device);

            // 5. Read the EPC bank (CRC, PC and EPC words) of the tag in the field, then write its
            // last EPC word.
            device.Read(BankType.EPC, 0, 8, string.Empty);
            accessed.WaitOne(3000);
            WaitIdle(device);
            Console.WriteLine("EPC bank: {0}", readData);

            device.Write(BankType.EPC, 7, 1, "1234", string.Empty);
            accessed.WaitOne(3000);
            WaitIdle(device);
            Console.WriteLine("Write result: {0}", accessResult);

            device.Read(BankType.EPC, 0, 8, string.Empty);
            accessed.WaitOne(3000);
            WaitIdle(device);
            Console.WriteLine("EPC bank: {0}", readData);

            // 6. Disconnect.
            device.Disconnect();
            return 0;
        }

        /// <summary>
        /// The driver returns to Stop just after raising an access result; the next command waits
        /// for that.
        /// </summary>
        private static void WaitIdle(A312Device device)
        {
            while (device.Action != ActionState.Stop)
                Thread.Sleep(10);
        }
    }
}
