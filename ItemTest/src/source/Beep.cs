using ItemTest.source.interfaces;

namespace ItemTest.source
{
    /// <summary>
    /// Plays the system beep sound.
    /// </summary>
    public class Beep : IBeep
    {
        public void Play()
        {
            System.Media.SystemSounds.Beep.Play();
        }
    }
}
