/*
 * Defines inventory run scenarios, each with display text in a Description attribute, and the GPI
 * edge options, where None selects no edge.
 */
using System.ComponentModel;


namespace ItemTest.source.viewmodel
{
    public enum EInventoryRunScenario
    {
        [Description("Continuous - Runs Forever")]
        Continuous,
        [Description("Timed - Runs for the Specific Interval(s)")]
        Timed,
        [Description("Margin Test - Increasing Power Runs")]
        MarginTest,
        [Description("GPI - Run Controlled by GPI Triggering")]
        GPITriggered
    }

    public enum GpiTriggerOption
    {
        None,
        Rising,
        Falling
    }
}
