/*
 * Pages implement this to be told when they are shown and to receive command responses,
 * program-running changes and heartbeats.
 */
using SOLSALOR.Comm;
using Common;

namespace SOLSALOR.GUI
{
    public interface IPage
    {
        void NavigatedHere();
        void OnResponse(CommandResponseArgs cr);
        void OnProgramRunning(ProgramRunningEventArgs p);
        void OnHearthBeat(HeathBeatEventArgs h);
    }
}
