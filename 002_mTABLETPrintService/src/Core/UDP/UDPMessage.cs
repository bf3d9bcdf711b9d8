namespace mTABLET_Print_Service.Core.UDP
{
    /// <summary>
    /// Base shape of a UDP datagram; the base Validate accepts anything, so subclasses add the
    /// checks.
    /// </summary>
    public class UDPMessage
    {
        public string RequestType { get; set; }
        public object Data { get; set; }

        /// <summary>
        /// Validates that the contents of this instance are valid. Throws an exception if a problem is encountered.
        /// </summary>
        public virtual void Validate()
        {

        }
    }
}
