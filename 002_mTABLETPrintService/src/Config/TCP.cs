/*
 * Fixed settings for the TCP side: the listen backlog and a read timeout.
 */
namespace mTABLET_Print_Service.Config
{
    /// <summary>
    /// TCP Configuration
    /// </summary>
    public static class TCP
    {
        public static readonly int Backlog = 20;
        public static readonly int TCPReadTimeout = 30000;
    }
}
