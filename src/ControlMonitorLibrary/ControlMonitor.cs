using DeviceState;
using ScriptInterface;

namespace ControlMonitorLibrary
{
    public enum EngineModes
    {
        CACHE
    }

    //Engine that holds the device state and the scripts of a session while it is in use
    public class ControlMonitor
    {
        private EngineModes engineMode;
        private DeviceStateManager deviceStateManager;
        private ScriptManager scriptManager;

        //The view that shows the engine; null when the library is used from code
        private object view;

        public void InitEngine(EngineModes mode, DeviceStateManager deviceState, ScriptManager scripts, object engineView)
        {
            engineMode = mode;
            deviceStateManager = deviceState;
            scriptManager = scripts;
            view = engineView;
        }

        public void DestroyEngine()
        {
            //A script still running is stopped; with none running there is nothing to stop
            if (scriptManager != null)
            {
                scriptManager.AbortScript();
            }
            deviceStateManager = null;
            scriptManager = null;
            view = null;
        }
    }
}
