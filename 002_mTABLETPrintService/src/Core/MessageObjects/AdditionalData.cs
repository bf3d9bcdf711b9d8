namespace mTABLET_Print_Service.Core.MessageObjects
{
    /// <summary>
    /// A named value sent along with a message; Type names the value's type, such as "String".
    /// </summary>
    public class AdditionalData
    {
        private string type;

        public string Key { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Senders that set only Key and Value get the name of Value's type.
        /// </summary>
        public string Type
        {
            get { return type ?? Value?.GetType().Name; }
            set { type = value; }
        }
    }
}
