/*
 * Selects whether transmit power is configured universally or individually.
 */
namespace ItemTest.source.settings
{
    public enum TxPowerConfigurationType
    {
        Universal,
        Individual
    }
}
