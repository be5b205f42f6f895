//  Description:
//      Data structures used by more than one object

namespace CShellApp
{
    /// <summary>
    /// none is the default value of a new field.
    /// </summary>
    public enum activeAppExitBehavior { none, restartApp, restartSystem, logout, shutdown }

    /// <summary>
    /// Values rise with verbosity, so a level can be compared numerically against a threshold.
    /// </summary>
    public enum debug { noLogging = 0, errorOnly = 1, warningAndErrors = 2, logAll = 3 }
}
