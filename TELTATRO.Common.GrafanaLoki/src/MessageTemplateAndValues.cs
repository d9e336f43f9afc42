/*
 * Holds a message template string together with the array of values meant to fill it; both are
 * reassignable.
 */
namespace TELTATRO.Common.GrafanaLoki
{
    public class MessageTemplateAndValues
    {
        public string MessageTemplate { get; set; }

        public object[] PropertyValues { get; set; }

        public MessageTemplateAndValues(string messageTemplate, object[] propertyValues)
        {
            MessageTemplate = messageTemplate;
            PropertyValues = propertyValues;
        }
    }
}
