/*
 * Singleton with two auto-mode flags; anyAutoModeEnabled is true if either is set, and
 * ResetAutoModes clears both.
 */
using GameCreator.Core;

public class PersistentVariablesStorage : Singleton<PersistentVariablesStorage>
{
    public bool nodeSkipEnabled;
    public bool nodeAutoplayEnabled;

    public bool anyAutoModeEnabled { get { return nodeSkipEnabled || nodeAutoplayEnabled; } }

    public void ResetAutoModes()
    {
        this.nodeSkipEnabled = false;
        this.nodeAutoplayEnabled = false;
    }
}
