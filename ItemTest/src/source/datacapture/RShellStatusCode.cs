/*
 * Lists RShell command status codes, where only Success is zero.
 */
namespace ItemTest.source.datacapture
{
    public enum RShellStatusCode
    {
        Success = 0,
        /// <summary>
        /// The members that follow take consecutive values 1 through 15, so SuccessRebootRequired
        /// is 14, not zero.
        /// </summary>
        InvalidCommand,
        InvalidCommandParameter,
        InvalidParameterValue,
        ParameterDependencyError,
        IncompleteParameterList,
        SystemResourceLimit,
        UnsupportedCommand,
        PermissionDenied,
        PreviousCommandInProgress,
        CommandBeingProcessed,
        Failure,
        ProviderUnavailable,
        StatusWasLost,
        SuccessRebootRequired,
        IncompatibleWithEnabledFeature
    }
}
