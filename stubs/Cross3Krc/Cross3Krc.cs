// Plain stand-in for the robot controller's variable interface (Cross3Krc). The controller is a
// device that is not rebuilt here: every service of this process shares one in-memory table of
// KRL variables, so a robot program is played by writing variables through the SyncVar service.
using System.Collections.Concurrent;

namespace PrimaryInterOp.Cross3Krc
{
    public interface ICKSyncVar
    {
        void SetVar(string name, string value);
        string ShowVar(string name);
    }

    public interface ICKAsyncVar
    {
        string ShowVar(string name);
    }

    public class KrcServiceFactoryClass
    {
        /// <summary>
        /// "WBC_KrcLib.SyncVar" and "WBC_KrcLib.AsyncVar" are served; any other service gives null.
        /// </summary>
        public object GetService(string service, string client)
        {
            return service == "WBC_KrcLib.SyncVar" || service == "WBC_KrcLib.AsyncVar" ? new KrcVariables() : null;
        }
    }

    internal class KrcVariables : ICKSyncVar, ICKAsyncVar
    {
        private static readonly ConcurrentDictionary<string, string> _variables = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The value is kept as written, quotes included.
        /// </summary>
        public void SetVar(string name, string value)
        {
            _variables[name] = value;
        }

        /// <summary>
        /// A variable never written reads as an empty string.
        /// </summary>
        public string ShowVar(string name)
        {
            return _variables.TryGetValue(name, out var value) ? value : string.Empty;
        }
    }
}
