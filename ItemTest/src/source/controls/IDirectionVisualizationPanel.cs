/*
 * Exposes a direction panel's WPF parts: entry and exit report areas, border, label and an active
 * flag.
 */
using System.Windows.Controls;

namespace ItemTest.source.controls
{
    public interface IDirectionVisualizationPanel
    {
        WrapPanel EntryReportPanel { get; }
        WrapPanel ExitReportPanel { get; }
        Border Border { get; }
        Label Label { get; }
        bool IsActive { get; set; }
    }
}
