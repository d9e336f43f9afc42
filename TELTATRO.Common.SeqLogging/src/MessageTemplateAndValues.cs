/*
 * Holds a message template string together with the values for its placeholders, both settable
 * after construction.
 */
namespace TELTATRO.Common.SeqLogging
{
    public class MessageTemplateAndValues
    {
        public string MessageTemplate { get; set; }
        public object[] PropertyValues { get; set; }

        /// <summary>
        /// Stores both arguments as given, without null checks or copying the array.
        /// </summary>
        public MessageTemplateAndValues(string messageTemplate, object[] propertyValues)
        {
            MessageTemplate = messageTemplate;
            PropertyValues = propertyValues;
        }
    }
}
