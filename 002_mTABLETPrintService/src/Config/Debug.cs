using System.Diagnostics;

namespace mTABLET_Print_Service.Config
{

    /// <summary>
    /// Debug
    /// </summary>
    public static class Debug
    {
        public static readonly bool IsDebugEnabled = false;

        static Debug()
        {
            
#if DEBUG
        IsDebugEnabled = true;
#endif
        }


    }
}
