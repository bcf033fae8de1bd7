/*
 * Runs one read or one write of a single tag's memory on a chosen reader and blocks the caller
 * until a matching result arrives or the timeout passes. Each call connects the reader, subscribes
 * OnTagOpComplete, configures and starts the operation, and then waits on an AutoResetEvent. The
 * handler sets that event once it sees a result whose operation id and EPC match. EndOperation
 * then unsubscribes, stops and disconnects the reader and resets the completion flag. The event
 * and the operation id are static, so all instances share them. Read data ends up on ActiveTag as
 * hex words.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Impinj.OctaneSdk;

namespace ItemTest
{

    public class TagAccessOperation:INotifyPropertyChanged
    {
        /// <summary>
        /// Milliseconds passed to WaitOne; as a ushort it cannot exceed 65535.
        /// </summary>
        public const ushort TAG_TIMEOUT = 5000;
        /// <summary>
        /// Id of the operation most recently queued; the handler ignores results that carry another
        /// id.
        /// </summary>
        public static int opIdMemory;
        /// <summary>
        /// Auto-reset, so each Set releases one waiting call and the event returns to unsignalled.
        /// </summary>
        static AutoResetEvent tagAccessWaiter = new AutoResetEvent(false);
        TagInfo activeTagValue;
        TagReadOpResult readResult;
        TagWriteOpResult writeResult;
        /// <summary>
        /// Set by the handler on a matching result and read after the wait to tell a result from a
        /// timeout.
        /// </summary>
        bool complete;
        public event PropertyChangedEventHandler PropertyChanged;

        public TagInfo ActiveTag { get => activeTagValue; set { activeTagValue = value; NotifyPropertyChanged("ActiveTag"); }}
        public MemoryBank ActiveMemoryBank { get; set; }
        public ushort ActiveWordCount { get; set; }
        public ushort ActiveWordOffset { get; set; }
        public ReaderConfiguration ActiveReaderToUse { get; set; }
        public string AccessPassword { get; set; }

        /// <summary>
        /// Created once per instance by a factory and reused across calls, each of which connects
        /// and disconnects it.
        /// </summary>
        IReader Reader = ConcreteImpinjFactory.Instance.CreateImpinjReader();

        /// <summary>
        /// Starts with the EPC bank selected; word offset and count stay zero until they are set.
        /// </summary>
        public TagAccessOperation(TagRow tagRow)
        {
            ActiveTag = new TagInfo(tagRow.EPC);
            ActiveTag.TID = tagRow.TID;
            ActiveMemoryBank = MemoryBank.Epc;
        }

        internal TagReadOpResult ReadMemory()
        {
            readResult = null;
            try
            {
                Reader.Connect(ActiveReaderToUse.Name);
                // Subscribed after connecting and before Start, so reports from this operation
                // reach the handler.
                Reader.TagOpComplete += OnTagOpComplete;

                Settings settings = Reader.QueryDefaultSettings();
                settings.ReaderMode = ReaderMode.AutoSetDenseReaderDeepScan;
                TagReadOp readOp = new TagReadOp();
                readOp.MemoryBank = ActiveMemoryBank;
                readOp.WordPointer = ActiveWordOffset;
                readOp.WordCount = ActiveWordCount;

                if (!string.IsNullOrEmpty(AccessPassword))
                {
                    readOp.AccessPassword = TagData.FromHexString(AccessPassword);
                }
                // An optimized read op runs alongside inventory on the tags the reader reports,
                // which is why the handler also checks the EPC.
                settings.Report.OptimizedReadOps.Add(readOp);
                opIdMemory = readOp.Id;
                Reader.ApplySettings(settings);
                Reader.Start();
                // The wait's return value is ignored; complete alone decides between a result and
                // a timeout.
                tagAccessWaiter.WaitOne(TAG_TIMEOUT);
                if (!complete)
                {
                    // On timeout the result is discarded, even if the handler stored a
                    // non-matching result along the way.
                    readResult = null;
                    Reader.TagOpComplete -= OnTagOpComplete;
                }
            }
            catch (OctaneSdkException e)
            {
                // SDK failures are shown in a message box and the method returns null. Other
                // exception types propagate after finally runs.
                MessageBox.Show(e.Message);
            }
            finally
            {
                EndOperation();
            }
            return readResult;
        }

        internal TagWriteOpResult WriteMemory(TagData writeData)
        {
            writeResult = null;
            try
            {
                Reader.Connect(ActiveReaderToUse.Name);
                Reader.TagOpComplete += OnTagOpComplete;

                Settings settings = Reader.QueryDefaultSettings();
                settings.ReaderMode = ReaderMode.AutoSetDenseReaderDeepScan;
                Reader.ApplySettings(settings);

                TagOpSequence seq = new TagOpSequence();
                // The sequence targets only the tag whose EPC-bank data, starting at bit 32,
                // equals the active tag's EPC.
                seq.TargetTag.MemoryBank = MemoryBank.Epc;
                seq.TargetTag.BitPointer = 32;
                seq.TargetTag.Data = ActiveTag.EPC;
                if (ActiveTag.TIDManufacturerSection == "801")
                {
                    seq.BlockWriteEnabled = true;
                    seq.BlockWriteWordCount = 2;
                }

                TagWriteOp writeOp = new TagWriteOp();
                writeOp.MemoryBank = ActiveMemoryBank;
                writeOp.Data = writeData;
                writeOp.WordPointer = ActiveWordOffset;

                if (!string.IsNullOrEmpty(AccessPassword))
                {
                    writeOp.AccessPassword = TagData.FromHexString(AccessPassword);
                }
                // The id is recorded before the sequence is added, and the handler compares write
                // results against it.
                opIdMemory = writeOp.Id;

                seq.Ops.Add(writeOp);
                Reader.AddOpSequence(seq);
                Reader.Start();
                tagAccessWaiter.WaitOne(TAG_TIMEOUT);
                if (!complete)
                {
                    writeResult = null;
                    Reader.TagOpComplete -= OnTagOpComplete;
                }
            }
            catch (OctaneSdkException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                EndOperation();
            }
            return writeResult;
        }

        
        void EndOperation()
        {
            // Also detaches the handler when a step threw before the result came.
            Reader.TagOpComplete -= OnTagOpComplete;
            Reader.Stop();
            Reader.Disconnect();
            // Reset so the next read or write starts as not complete.
            complete = false;

        }

        void OnTagOpComplete(IReader reader, TagOpReport results)
        {
            // Loop through each result in the tag op report.
            foreach (TagOpResult result in results)
            {
                // A result with another id or another tag's EPC is still stored in readResult or
                // writeResult but does not end the wait.
                switch (result)
                {
                    case TagReadOpResult tagReadOpResult:
                        readResult = tagReadOpResult;
                        if (readResult.OpId == opIdMemory && readResult.Tag.Epc.ToHexString() == ActiveTag.EPC)
                        {
                            Reader.TagOpComplete -= OnTagOpComplete;
                            // The data becomes a space-separated hex word string split into one
                            // string per word, so a two-word read gives an array of two strings.
                            ActiveTag.ActiveMemoryData = readResult.Data.ToHexWordString().Split(' ');
                            complete = true;
                        }
                        break;

                    case TagWriteOpResult tagWriteOpResult:
                        writeResult = tagWriteOpResult;
                        if (writeResult.OpId == opIdMemory && writeResult.Tag.Epc.ToHexString() == ActiveTag.EPC)
                        {
                            Reader.TagOpComplete -= OnTagOpComplete;
                            complete = true;
                        }
                        break;
                }
            }
            // Signals only after the whole report is processed, which releases the WaitOne in
            // ReadMemory or WriteMemory.
            if (complete == true)
                tagAccessWaiter.Set();
        }

        public void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
