namespace mTABLET_Print_Service.Core.TCP
{
    /// <summary>
    /// Object used to send data about supported services to PC
    /// </summary>
    public class RequestData
    {
        /// <summary>
        /// Name and description of one supported request type.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
