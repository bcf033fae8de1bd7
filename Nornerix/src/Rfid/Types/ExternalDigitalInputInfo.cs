using Nornerix.Rfid.Types.Events;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// The five external digital inputs as read on request; the same data as the input change
    /// event, whose Input1 to Input5, Inputs and ToString it shares.
    /// </summary>
    public class ExternalDigitalInputInfo : ChangeExtInputStatusEventArgs
    {
        public ExternalDigitalInputInfo(bool[] inputs)
            : base(inputs)
        {
        }
    }
}
