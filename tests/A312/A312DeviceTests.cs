/*
 * Tests A312Device against ReaderServer, a simulated reader reached over local TCP. Each test
 * checks that commands return true and raise the matching events with the simulator's data. xUnit
 * builds one A312Fixture for the whole class and passes it to every test. As a result, m_Device
 * and its event queues (Tags, MultiReads, Inputs and the results read through NextResult) are
 * shared, and settings that one test writes stay in place for the tests after it. Tests that need
 * a fresh connection or their own handlers start their own reader with StartReader, connect to it
 * with Connect, and stop both at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using A312Reader;
using Nornerix.Connectors.Type;
using Nornerix.Devices.Remote.A312;
using Nornerix.Rfid.Types;
using Nornerix.Rfid.Types.Events;
using Xunit;

namespace Tests.A312
{
    public class A312DeviceTests : IClassFixture<A312Fixture>
    {
        private readonly A312Fixture m_Fixture;
        private readonly A312Device m_Device;

        public A312DeviceTests(A312Fixture fixture)
        {
            m_Fixture = fixture;
            m_Device = fixture.Device;
        }

        [Fact]
        public void ConnectWIthNetwork_HandshakeFillsVersionNameAndAntennas_ThenDisconnect()
        {
            ReaderServer reader = A312Fixture.StartReader();
            A312Device device = A312Fixture.Connect(reader.Port);
            // The handler is attached after Connect, so it only catches the Disconnect below.
            // Wait(5000) bounds the test if that event never comes.
            ManualResetEventSlim disconnected = new ManualResetEventSlim();
            device.ChangeConnectState += (sender, e) =>
            {
                if (e.State == ConnectState.Disconnect)
                    disconnected.Set();
            };

            // These are the simulator's handshake defaults: version 2.0.4, its default name, and
            // four antenna ports of which only port 1 is used, at power 30.
            Assert.Equal(new Version(2, 0, 4), device.Version);
            Assert.Equal(ReaderServer.DEFAULT_NAME, device.DeviceName);
            Assert.Equal(new bool[] { true, false, false, false }, device.AntennaParams.Select(antenna => antenna.Used));
            Assert.Equal(30, device.AntennaParams.GetParamInfo()[0].Power);

            device.Disconnect();
            Assert.True(disconnected.Wait(5000));
            Assert.Equal(ConnectState.Disconnect, device.ConnectState);
            reader.Stop();
        }

        [Fact]
        public void Inventory_RaisesInventoryTag_ThenStopActionEndsIt()
        {
            Assert.True(m_Device.Inventory());
            HashSet<string> epcs = new HashSet<string>();
            // A tag can be reported many times and in any order, so the loop keeps taking events
            // until both EPCs have been seen at least once.
            while (!epcs.IsSupersetOf(new string[] { A312Fixture.EPC1, A312Fixture.EPC2 }))
            {
                InventoryEventArgs tag = A312Fixture.Next(m_Fixture.Tags);
                if (tag.EPC == A312Fixture.EPC1)
                    Assert.Equal(new object[] { "3000", -55.5, 1 }, new object[] { tag.PC, tag.RSSI, tag.Antenna });
                epcs.Add(tag.EPC);
            }

            Assert.True(m_Device.StopAction());
            AccessResultEventArgs stop = m_Fixture.NextResult();
            // StopAction is acknowledged through the result queue with Action Stop and Result 0.
            Assert.Equal(ActionState.Stop, stop.Action);
            Assert.Equal(0u, stop.Result);
            // This drains any tags still arriving, stopping once 300 ms pass with none, so stray
            // inventory events don't land in a later test's queue.
            while (m_Fixture.Tags.TryTake(out _, 300)) { }
        }

        [Fact]
        public void ReadWriteAndLock_RaiseAccessResults()
        {
            // Reading 7 words from word 1 of the EPC bank returns the PC word 3000 followed by the
            // 6 EPC words. That is 28 hex digits, so EPC1 holds 24.
            Assert.True(m_Device.Read(BankType.EPC, 1, 7, string.Empty));
            AccessResultEventArgs read = m_Fixture.NextResult();
            Assert.Equal(ActionState.Read, read.Action);
            Assert.Equal("3000" + A312Fixture.EPC1, read.Data);

            Assert.True(m_Device.Write(BankType.User, 1, 1, "ABCD", string.Empty));
            Assert.Equal(0u, m_Fixture.NextResult().Result);
            Assert.True(m_Device.Read(BankType.User, 0, 2, string.Empty));
            // Word 1 was written as ABCD. Reading words 0 to 1 then gives 1111ABCD, which shows
            // that word 0 held 1111 and was left unchanged.
            Assert.Equal("1111ABCD", m_Fixture.NextResult().Data);

            Assert.True(m_Device.Lock(LockAction.SecurityLock, LockBlock.User, string.Empty));
            AccessResultEventArgs locked = m_Fixture.NextResult();
            Assert.Equal(new object[] { ActionState.Lock, 0u }, new object[] { locked.Action, locked.Result });
        }

        [Fact]
        public void AccessAndStopAction_WithNoAccessResultSubscriber_ReturnToStop_AndLaterInputsAreRaised()
        {
            // A fresh device is used here because this one must have no AccessResult handler; only
            // ChangeInputStatus is subscribed.
            ReaderServer reader = A312Fixture.StartReader();
            A312Device device = A312Fixture.Connect(reader.Port);
            BlockingCollection<ChangeInputStatusEventArgs> inputs = new BlockingCollection<ChangeInputStatusEventArgs>();
            device.ChangeInputStatus += (sender, e) => inputs.Add(e);

            Assert.True(device.Write(BankType.User, 1, 1, "ABCD", string.Empty));
            // The write's outcome is not observed, so the test polls for up to 3 s until the
            // device's Action falls back to Stop.
            Assert.True(SpinWait.SpinUntil(() => device.Action == ActionState.Stop, 3000));
            Assert.True(device.Inventory());
            Assert.True(device.StopAction());
            // The input change comes after a StopAction, so this checks that the device still
            // raises input events once that stop has been handled.
            reader.ChangeInput(true);
            Assert.True(A312Fixture.Next(inputs).Input);

            device.Disconnect();
            reader.Stop();
        }

        [Fact]
        public void InputChangesHeldWhileAStopIsPending_AreAllRaisedOnceItEnds()
        {
            ReaderServer reader = A312Fixture.StartReader();
            A312Device device = A312Fixture.Connect(reader.Port);
            ManualResetEventSlim release = new ManualResetEventSlim();
            BlockingCollection<ChangeInputStatusEventArgs> inputs = new BlockingCollection<ChangeInputStatusEventArgs>();
            // This handler blocks the stop's access result until release is set or 5 s pass, so
            // the stop stays pending while the two input changes below arrive.
            device.AccessResult += (sender, e) => release.Wait(5000);
            device.ChangeInputStatus += (sender, e) => inputs.Add(e);

            Assert.True(device.Inventory());
            Assert.True(device.StopAction());
            reader.ChangeInput(true);
            reader.ChangeInput(false);
            // The half-second pause lets both input changes reach the device while the stop is
            // still held. The test then releases it.
            Thread.Sleep(500);
            release.Set();
            // Both events are taken in order and then sorted (false before true), so the assert
            // passes whatever order the two changes were raised in.
            Assert.Equal(new bool[] { false, true }, new bool[] { A312Fixture.Next(inputs).Input, A312Fixture.Next(inputs).Input }.OrderBy(on => on));

            device.Disconnect();
            reader.Stop();
        }

        [Fact]
        public void MultReadMemory_RaisesMultiReadTag_ThenStopActionEndsIt()
        {
            // Only the middle flag is set. The event is expected to report the TID bank holding
            // TID1, seen on antenna 1, for EPC1.
            Assert.True(m_Device.MultReadMemory(false, 0, 0, true, 0, 4, false, 0, 0, string.Empty));
            MultiReadTagEventArgs tag = A312Fixture.Next(m_Fixture.MultiReads);
            Assert.Equal(new object[] { A312Fixture.EPC1, BankType.TID, A312Fixture.TID1, 1 }, new object[] { tag.EPC, tag.Bank, tag.Data, tag.Antenna });

            Assert.True(m_Device.StopAction());
            Assert.Equal(ActionState.Stop, m_Fixture.NextResult().Action);
            // This drains the remaining multi-read events, as in the inventory test, so they don't
            // carry over to a later test.
            while (m_Fixture.MultiReads.TryTake(out _, 300)) { }
        }

        [Fact]
        public void SetSelectionMask_InventoryAndReadTakeTheMatchingTag_ThenClearSelectionMask()
        {
            // Bit 32 of the EPC bank is where the EPC itself starts, after the CRC and PC words. A
            // 16-bit mask of 3008 therefore selects tags whose first EPC word is 3008, and the
            // next assert shows that only EPC2 does.
            Assert.True(m_Device.SetSelectionMask(BankType.EPC, 32, 16, "3008"));
            Assert.True(m_Device.UseSelectionMask);
            Assert.Equal("3008", m_Device.GetSelectionMask().Mask);
            Assert.Equal(new HashSet<string> { A312Fixture.EPC2 }, m_Fixture.InventoryOnce());
            // With the mask on, a single read also goes to the matching tag, so the data is the PC
            // word plus EPC2.
            Assert.True(m_Device.Read(BankType.EPC, 1, 7, string.Empty));
            Assert.Equal("3000" + A312Fixture.EPC2, m_Fixture.NextResult().Data);

            Assert.True(m_Device.ClearSelectionMask());
            Assert.False(m_Device.UseSelectionMask);
            // Contains is used rather than an exact set, because the point is only that EPC1 is
            // reported again once the mask is cleared.
            Assert.Contains(A312Fixture.EPC1, m_Fixture.InventoryOnce());
        }

        [Fact]
        public void AntParam_SetThenGet()
        {
            AntParamInfo info = new AntParamInfo(new bool[] { true, true, false, true }, new int[] { 100, 200, 300, 400 }, new int[] { 20, 21, 22, 23 });
            Assert.True(m_Device.SetAntParam(info));
            // The values are compared through ToString, so the test covers exactly the fields that
            // ToString prints.
            Assert.Equal(info.ToString(), m_Device.GetAntParam().ToString());
        }

        [Fact]
        public void RfidConfig_SetThenGet()
        {
            RfidConfigInfo info = new RfidConfigInfo(new bool[] { true, true, true, false }, new int[] { 500, 600, 700, 800 }, new int[] { 15, 16, 17, 18 });
            Assert.True(m_Device.SetRfidConfig(info));
            Assert.Equal(info.ToString(), m_Device.GetRfidConfig().ToString());
        }

        [Fact]
        public void InventoryOnce_ReportsNoTagOfAnAntennaThatAntParamOrRfidConfigMarkUnused()
        {
            int[] dwellTimes = new int[] { 100, 100, 100, 100 }, powers = new int[] { 20, 20, 20, 20 };
            // Only port 1 is marked used by both settings. Ports 2 and 3 are each marked used by
            // just one, and port 4 by neither. Expecting both EPCs means both tags must be seen on
            // port 1. These settings stay on the shared device afterwards.
            Assert.True(m_Device.SetAntParam(new AntParamInfo(new bool[] { true, false, true, false }, dwellTimes, powers)));
            Assert.True(m_Device.SetRfidConfig(new RfidConfigInfo(new bool[] { true, true, false, false }, dwellTimes, powers)));
            Assert.Equal(new HashSet<string> { A312Fixture.EPC1, A312Fixture.EPC2 }, m_Fixture.InventoryOnce());
        }

        [Fact]
        public void RfidAlgorithm_SetThenGet_KeepsMinAndMaxQ()
        {
            Assert.True(m_Device.SetRfidAlgorithm(new AlgorithmInfo(AlgorithmType.Dynamic, 5, 2, 12, 3)));
            AlgorithmInfo info = m_Device.GetRfidAlgorithm();
            // The constructor arguments map in order to Type, StartQ, MinQ, MaxQ and
            // ThresholdMultiplier. The test checks that MinQ 2 and MaxQ 12 come back as set.
            Assert.Equal(new object[] { AlgorithmType.Dynamic, 5, 2, 12, 3 }, new object[] { info.Type, info.StartQ, info.MinQ, info.MaxQ, info.ThresholdMultiplier });
        }

        [Fact]
        public void RfidQueryConfig_SetThenGet()
        {
            Assert.True(m_Device.SetRfidQueryConfig(new RfidQueryConfigInfo(TargetType.B, SessionType.S2, SelectionType.SL)));
            // The read-back config prints as target, session and selection, separated by ", ".
            Assert.Equal("B, S2, SL", m_Device.GetRfidQueryConfig().ToString());
        }

        [Fact]
        public void RfidInvConfig_SetThenGet()
        {
            RfidInvConfigInfo info = new RfidInvConfigInfo(AlgorithmType.Dynamic, 10, true, false);
            Assert.True(m_Device.SetRfidInvConfig(info));
            Assert.Equal(info.GetValue(), m_Device.GetRfidInvConfig().GetValue());
        }

        [Fact]
        public void TxOnOffTime_SetThenGet()
        {
            Assert.True(m_Device.SetTxOnOffTime(new RfidTxOnOffTimeInfo(true, 80, 120)));
            RfidTxOnOffTimeInfo info = m_Device.GetTxOnOffTime();
            // The constructor arguments map in order to Enable, OnTime and OffTime.
            Assert.Equal(new object[] { true, 80, 120 }, new object[] { info.Enable, info.OnTime, info.OffTime });
        }

        [Fact]
        public void LinkProfile_SetThenGet()
        {
            Assert.True(m_Device.SetLinkProfile(LinkProfile.ValueOf(2)));
            Assert.Equal(2u, m_Device.GetLinkProfile().Value);
        }

        [Fact]
        public void GlobalBand_SetThenGet()
        {
            Assert.True(m_Device.SetGlobalBand(GlobalBand.ETSI));
            Assert.Equal(GlobalBand.ETSI, m_Device.GetGlobalBand());
        }

        [Fact]
        public void DevName_SetThenGet()
        {
            Assert.True(m_Device.SetDevName("Dock 1"));
            Assert.Equal("Dock 1", m_Device.GetDevName());
        }

        [Fact]
        public void DigitalInputChange_AfterGetDigitalInputStatus_RaisesChangeInputStatus()
        {
            // Its return value is not checked. Per the test name, this call comes before the input
            // change that should raise ChangeInputStatus.
            m_Device.GetDigitalInputStatus();
            m_Fixture.Reader.ChangeInput(true);
            Assert.True(A312Fixture.Next(m_Fixture.Inputs).Input);
        }

        [Fact]
        public void A312Server_AcceptsADeviceThatConnects()
        {
            // Binding to port 0 makes the OS pick a free port, which is read and released at once
            // so A312Server can listen on it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            A312Server server = new A312Server();
            BlockingCollection<A312Device> devices = new BlockingCollection<A312Device>();
            server.AcceptClientEvent += (sender, e) => devices.Add(e.Device);
            Assert.True(server.Start(port));
            ReaderServer reader = A312Fixture.StartReader();
            // Here the simulated reader dials out to the server, and the accepted device arrives
            // through AcceptClientEvent. It already carries the handshake values checked below,
            // the same as a device that connects itself.
            reader.Connect("127.0.0.1", port);

            A312Device device = A312Fixture.Next(devices);
            Assert.Equal(ReaderServer.DEFAULT_NAME, device.DeviceName);
            Assert.Equal(new Version(2, 0, 4), device.Version);
            Assert.Equal(30, device.GetAntParam()[0].Power);
            device.Disconnect();
            reader.Stop();
        }
    }
}
