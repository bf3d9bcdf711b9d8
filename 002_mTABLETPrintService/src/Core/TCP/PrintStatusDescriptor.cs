/*
 * Carries a print status, its description and a flag marking it final.
 */
namespace mTABLET_Print_Service.Core.TCP
{
    public class PrintStatusDescriptor
    {
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        public bool IsFinal { get; set; }

    }
}
