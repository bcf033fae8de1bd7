/*
 * Runs the main window's inventory and direction modes against a reader at localhost. Tests drive
 * tag presence through tags.txt and input states through gpi.txt in the working folder. Continuous
 * inventory must report and log tags, and a timed run must end by itself without a log when its
 * name is empty. A GPI-triggered run must wait for its start input, and a margin test must lower
 * power until the weak tag drops out. Direction must raise TagMoved for entering tags and must
 * refuse to start on a host that cannot connect.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ItemTest;
using ItemTest.source.readermodes;
using ItemTest.source.viewmodel;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Tests.ItemTest
{
    /// <summary>
    /// The runs that the main window starts, against the reader SDK stand-in.
    /// </summary>
    public class RunTests : StandInRun
    {
        /// <summary>
        /// The container as ShellModule sets it up for the inventory run, without the windows.
        /// </summary>
        private static IUnityContainer NewContainer()
        {
            IUnityContainer container = new UnityContainer();
            // Both types are registered with a container-controlled lifetime, so each resolves to
            // one instance. This lets the run configuration a test edits be the same one the
            // inventory is built with.
            container.RegisterType<InventoryRunConfigurationViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<TagInventorySDK>(new ContainerControlledLifetimeManager());
            return container;
        }

        [Fact]
        public void ContinuousInventoryReportsTheFileTagsAndLogsThem()
        {
            TagInventorySDK inventory = NewContainer().Resolve<TagInventorySDK>();
            ConcurrentDictionary<string, string> seen = new ConcurrentDictionary<string, string>();
            // Keeps the last reader address seen for each EPC, so the count shows the number of
            // distinct tags.
            inventory.TagReport += (sender, e) => seen[e.Epc.ToHexString()] = e.ReaderAddress;

            inventory.SetupTagInventory(new[] { NewReader("localhost") }, "run", false);
            inventory.StartTagInventory();
            // StartTagInventory returns while reading continues in the Inventorying state. Stop
            // returns the run to Idle.
            Assert.Equal(ETagInventoryState.Inventorying, inventory.CurrentState);
            Assert.True(WaitFor(() => seen.Count == 2));
            inventory.Stop();

            Assert.Equal(ETagInventoryState.Idle, inventory.CurrentState);
            Assert.Equal("localhost", seen[EPC_1]);
            // Exactly one run_*.csv file is expected, and it must hold a line for each tag.
            string log = File.ReadAllText(Directory.GetFiles("log", "run_*.csv").Single());
            Assert.Contains(EPC_1 + ",1,-50", log);
            Assert.Contains(EPC_2 + ",1,-60", log);
        }

        [Fact]
        public async Task TimedInventoryStopsByItselfAfterItsRuns()
        {
            IUnityContainer container = NewContainer();
            InventoryRunConfigurationViewModel runConfiguration = container.Resolve<InventoryRunConfigurationViewModel>();
            runConfiguration.RunScenario = EInventoryRunScenario.Timed;
            // Two runs with an OnTime of 1. The 10-second race below requires the run to end
            // without any Stop call.
            runConfiguration.OnTime = 1;
            runConfiguration.TotalRuns = 2;
            TagInventorySDK inventory = container.Resolve<TagInventorySDK>();
            int reads = 0;
            inventory.TagReport += (sender, e) => System.Threading.Interlocked.Increment(ref reads);

            inventory.SetupTagInventory(new[] { NewReader("localhost") }, string.Empty, false);
            // StartAdvancedTagInventory returns only once its runs are done. It runs on a task so
            // the test can time it against a delay.
            Task run = Task.Run(() => inventory.StartAdvancedTagInventory());

            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(ETagInventoryState.Idle, inventory.CurrentState);
            Assert.Equal(2u, inventory.RunNumber);
            Assert.True(reads > 0);
            // With an empty name, no log folder is created.
            Assert.False(Directory.Exists("log"));
        }

        [Fact]
        public void GpiTriggeredInventoryReadsOnlyOnceTheStartInputGoesHigh()
        {
            IUnityContainer container = NewContainer();
            InventoryRunConfigurationViewModel runConfiguration = container.Resolve<InventoryRunConfigurationViewModel>();
            runConfiguration.RunScenario = EInventoryRunScenario.GPITriggered;
            runConfiguration.GpiConfigs[0].GpiActive = true;
            // Input 1 starts reading on a rising edge.
            runConfiguration.GpiConfigs[0].GpiStartTrigger = GpiTriggerOption.Rising;
            // A second input, without triggers, shows when the reader has read its inputs.
            runConfiguration.GpiConfigs[1].GpiActive = true;
            TagInventorySDK inventory = container.Resolve<TagInventorySDK>();
            int reads = 0;
            inventory.TagReport += (sender, e) => System.Threading.Interlocked.Increment(ref reads);
            ConcurrentQueue<string> inputs = new ConcurrentQueue<string>();
            inventory.GpiChangedEvent += (sender, e) => inputs.Enqueue(e.PortNumber + (e.State ? " high" : " low"));

            inventory.SetupTagInventory(new[] { NewReader("localhost") }, string.Empty, false);
            inventory.StartGPITriggeredTagInventory();
            // Writing "2" sets only input 2 high. Once that change is reported the reader has read
            // its inputs, yet no tag may have been read.
            File.WriteAllText("gpi.txt", "2");
            Assert.True(WaitFor(() => inputs.Contains("2 high")));
            Assert.Equal(0, reads);

            // Raising input 1 as well is the rising edge that starts reading.
            File.WriteAllText("gpi.txt", "1,2");
            Assert.True(WaitFor(() => reads > 0));
            inventory.Stop();
            Assert.Contains("1 high", inputs);
        }

        [Fact]
        public void MarginTestStopsReadingTheWeakTagBelowItsPower()
        {
            // At full power (30 dBm) the weak tag reads at -78 dBm, within the -80 dBm sensitivity; at 25 dBm it would read at -83.
            File.WriteAllLines("tags.txt", new[] { EPC_1 + ",1,-50", EPC_2 + ",1,-78" });
            IUnityContainer container = NewContainer();
            InventoryRunConfigurationViewModel runConfiguration = container.Resolve<InventoryRunConfigurationViewModel>();
            runConfiguration.RunScenario = EInventoryRunScenario.MarginTest;
            runConfiguration.OnTime = 1;
            // One step of 5 from 30 down to 25 makes two runs, as the RunNumber check expects.
            runConfiguration.StartPower = 30;
            runConfiguration.EndPower = 25;
            runConfiguration.PowerStep = 5;
            TagInventorySDK inventory = container.Resolve<TagInventorySDK>();
            ConcurrentQueue<string> reads = new ConcurrentQueue<string>();
            inventory.TagReport += (sender, e) => reads.Enqueue(e.Epc.ToHexString() + "," + e.Rssi);

            inventory.SetupTagInventory(new[] { NewReader("localhost") }, string.Empty, false);
            inventory.StartAdvancedTagInventory();

            Assert.Equal(2u, inventory.RunNumber);
            Assert.Contains(EPC_2 + ",-78", reads);
            // EPC_1 is listed at -50 and reads at -55 in the 25 dBm run, five lower, as the
            // comment above works out.
            Assert.Contains(EPC_1 + ",-55", reads);
            // Every EPC_2 read must be at -78, so none of them came from the 25 dBm run.
            Assert.DoesNotContain(reads, read => read.StartsWith(EPC_2) && read != EPC_2 + ",-78");
        }

        [Fact]
        public void DirectionRaisesTagMovedForATagEnteringASector()
        {
            TagDirectionSDK direction = new TagDirectionSDK();
            ConcurrentDictionary<string, ushort> moves = new ConcurrentDictionary<string, ushort>();
            // TryAdd keeps only the first move of each EPC.
            direction.TagMoved += (sender, e) => moves.TryAdd(e.EpcToMove, e.DestinationSector);

            direction.StartTagDirection(NewReader("localhost"), "direction", false, new VisualizationConfiguration());
            // Direction stops only after both tags have moved.
            Assert.True(WaitFor(() => moves.Count == 2));
            direction.StopDirection();

            Assert.Equal((ushort)TagDirectionSDK.Sectors.Sector2, moves[EPC_1]);
            Assert.Equal((ushort)TagDirectionSDK.Sectors.Sector3, moves[EPC_2]);
        }

        [Fact]
        public void DirectionOnAReaderThatCannotConnectSaysItDidNotStart()
        {
            TagDirectionSDK direction = new TagDirectionSDK();

            // A blank host cannot connect, so StartTagDirection must return false.
            Assert.False(direction.StartTagDirection(NewReader(" "), string.Empty, false, new VisualizationConfiguration()));
        }
    }
}
