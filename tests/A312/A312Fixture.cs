using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using A312Reader;
using Nornerix.Connectors.Type;
using Nornerix.Connectors.Type.Events;
using Nornerix.Devices.Remote.A312;
using Nornerix.Rfid.Types;
using Nornerix.Rfid.Types.Events;
using Xunit;

namespace Tests.A312
{
    /// <summary>
    /// The device stand-in on a free loopback port, and an A312Device connected to it whose events
    /// are collected here: the driver raises each event to one subscriber only.
    /// </summary>
    public class A312Fixture : IDisposable
    {
        public const string EPC1 = "E20000172211011818909D3F";
        public const string EPC2 = "300833B2DDD9014000000001";
        public const string EPC3 = "AD0000000000000000000003";
        public const string EPC4 = "AD0000000000000000000004";
        public const string TID1 = "E2801160200071AB";

        public ReaderServer Reader { get; private set; }
        public A312Device Device { get; private set; }
        public BlockingCollection<InventoryEventArgs> Tags { get; private set; }
        public BlockingCollection<AccessResultEventArgs> Results { get; private set; }
        public BlockingCollection<MultiReadTagEventArgs> MultiReads { get; private set; }
        public BlockingCollection<ChangeInputStatusEventArgs> Inputs { get; private set; }

        public A312Fixture()
        {
            Reader = StartReader();
            Device = Connect(Reader.Port);
            Tags = new BlockingCollection<InventoryEventArgs>();
            Results = new BlockingCollection<AccessResultEventArgs>();
            MultiReads = new BlockingCollection<MultiReadTagEventArgs>();
            Inputs = new BlockingCollection<ChangeInputStatusEventArgs>();
            Device.InventoryTag += (sender, e) => Tags.Add(e);
            Device.AccessResult += (sender, e) => Results.Add(e);
            Device.MultiReadTag += (sender, e) => MultiReads.Add(e);
            Device.ChangeInputStatus += (sender, e) => Inputs.Add(e);
        }

        /// <summary>
        /// Two tags on antenna 1, one on antenna 2 and one on antenna 3; the first, which tag access
        /// acts on when no mask is in force, has TID and user memory.
        /// </summary>
        public static ReaderServer StartReader()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new string[] { "# EPC antenna RSSI TID user", EPC1 + " 1 -55.5 " + TID1 + " 1111 2222", EPC2 + " 1 -61.0", EPC3 + " 2 -60.0", EPC4 + " 3 -60.0" });
            ReaderServer reader = new ReaderServer(file);
            File.Delete(file);
            reader.Start(0);
            return reader;
        }

        public static A312Device Connect(int port)
        {
            A312Device device = new A312Device();
            ManualResetEventSlim connected = new ManualResetEventSlim();
            EventHandler<ConnectStateEventArgs> handler = (sender, e) =>
            {
                if (e.State == ConnectState.Connected)
                    connected.Set();
            };
            device.ChangeConnectState += handler;
            Assert.True(device.ConnectWIthNetwork("127.0.0.1", port));
            Assert.True(connected.Wait(15000));
            device.ChangeConnectState -= handler;
            return device;
        }

        public static T Next<T>(BlockingCollection<T> events)
        {
            T e;
            Assert.True(events.TryTake(out e, 5000));
            return e;
        }

        /// <summary>
        /// Waits for the next access result, and for the driver's return to Stop that follows it.
        /// </summary>
        public AccessResultEventArgs NextResult()
        {
            AccessResultEventArgs e = Next(Results);
            Assert.True(SpinWait.SpinUntil(() => Device.Action == ActionState.Stop, 3000));
            return e;
        }

        /// <summary>
        /// Runs one inventory round and gives the EPCs it reported.
        /// </summary>
        public HashSet<string> InventoryOnce()
        {
            Assert.True(Device.InventoryOnce());
            Assert.Equal(ActionState.Stop, NextResult().Action);
            HashSet<string> epcs = new HashSet<string>();
            InventoryEventArgs tag;
            while (Tags.TryTake(out tag, 300))
                epcs.Add(tag.EPC);
            return epcs;
        }

        public void Dispose()
        {
            Device.Disconnect();
            Reader.Stop();
        }
    }
}
