/*
 * Abstracts one action: playing a beep.
 */
namespace ItemTest.source.interfaces
{
    public interface IBeep
    {
        void Play();
    }
}
