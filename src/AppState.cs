/*
 * Declares five application states: starting, started, stopping, stopped, error.
 */
namespace PGDRIVER2DLL
{
    public enum AppState { Starting, Started, Stoping, Stoped, Error }
}
