// Stand-in for the reader SDK's tag operations (namespace Impinj.OctaneSdk): each op acts on the simulated
// tag memory (see Org.LLRP.LTK.LLRPV1.SimulatedTag in the LLRP stand-in).
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Every op gets its own id when it is made. No simulated memory is locked, so access passwords are
    /// not checked.
    /// </summary>
    public abstract class TagOp
    {
        static int lastId;

        protected TagOp()
        {
            Id = (ushort)Interlocked.Increment(ref lastId);
        }

        public ushort Id { get; }
        public MemoryBank MemoryBank { get; set; }
        public ushort WordPointer { get; set; }
        public TagData AccessPassword { get; set; }

        internal abstract TagOpResult Run(SimulatedTag target, Tag tag);
    }

    public class TagReadOp : TagOp
    {
        /// <summary>
        /// 0 reads to the end of the bank.
        /// </summary>
        public ushort WordCount { get; set; }

        internal override TagOpResult Run(SimulatedTag target, Tag tag)
        {
            ushort[] words = target.Read((int)MemoryBank, WordPointer, WordCount);
            return new TagReadOpResult()
            {
                OpId = Id,
                Tag = tag,
                Data = new TagData(words ?? new ushort[0]),
                Result = words == null ? ReadResultStatus.NonspecificTagError : ReadResultStatus.Success
            };
        }
    }

    /// <summary>
    /// The TID bank is read-only; data past the end of a bank writes nothing.
    /// </summary>
    public class TagWriteOp : TagOp
    {
        public TagData Data { get; set; }

        internal override TagOpResult Run(SimulatedTag target, Tag tag)
        {
            WriteResultStatus result = WriteResultStatus.TagMemoryLockedError;
            if (MemoryBank != MemoryBank.Tid)
            {
                result = target.Write((int)MemoryBank, WordPointer, Data == null ? new ushort[0] : Data.Words)
                    ? WriteResultStatus.Success : WriteResultStatus.TagMemoryOverrunError;
            }
            return new TagWriteOpResult() { OpId = Id, Tag = tag, Result = result };
        }
    }

    /// <summary>
    /// Runs once, on the first tag read that matches the target.
    /// </summary>
    public class TagOpSequence
    {
        public TargetTag TargetTag { get; } = new TargetTag();
        public bool BlockWriteEnabled { get; set; }
        public ushort BlockWriteWordCount { get; set; }
        public List<TagOp> Ops { get; } = new List<TagOp>();
    }

    /// <summary>
    /// Matches a tag whose bank holds Data (hex) from BitPointer on; no data matches every tag.
    /// </summary>
    public class TargetTag
    {
        public MemoryBank MemoryBank { get; set; }
        public ushort BitPointer { get; set; }
        public string Data { get; set; }

        internal bool Matches(SimulatedTag tag)
        {
            string data = (Data ?? string.Empty).Replace(" ", string.Empty);
            return tag.Matches((int)MemoryBank, BitPointer, data, data.Length * 4);
        }
    }

    public class TagOpReport : IEnumerable<TagOpResult>
    {
        internal readonly List<TagOpResult> Results = new List<TagOpResult>();

        public IEnumerator<TagOpResult> GetEnumerator()
        {
            return Results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TagOpResult
    {
        public ushort OpId { get; set; }
        public Tag Tag { get; set; }
    }

    public class TagReadOpResult : TagOpResult
    {
        public TagData Data { get; set; }
        public ReadResultStatus Result { get; set; }
    }

    public class TagWriteOpResult : TagOpResult
    {
        public WriteResultStatus Result { get; set; }
    }
}
