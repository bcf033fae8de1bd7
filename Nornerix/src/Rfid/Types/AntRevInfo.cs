namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// The echo (reverse power) check of the reader's two reverse-power detector inputs: for input
    /// 0 and 1, the reverse reading Rev and the ADC level Adc.
    /// </summary>
    public class AntRevInfo
    {
        public int Rev0 { get; private set; }
        public int Rev1 { get; private set; }
        public int Adc0 { get; private set; }
        public int Adc1 { get; private set; }

        public AntRevInfo(int rev0, int rev1, int adc0, int adc1)
        {
            this.Rev0 = rev0;
            this.Rev1 = rev1;
            this.Adc0 = adc0;
            this.Adc1 = adc1;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}", this.Rev0, this.Rev1, this.Adc0, this.Adc1);
        }
    }
}
