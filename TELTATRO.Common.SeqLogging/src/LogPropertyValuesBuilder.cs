/*
 * Builds, for each kind of log entry, a message template string and the ordered array of values
 * that fills its holes, and returns them together as a MessageTemplateAndValues. Every overload
 * follows the same path: it turns the tags into one space-joined string of braced names, asks the
 * Seq configuration whether a run environment is set, chooses a template that starts with a
 * run-environment hole only when one is set, and fills an array whose order matches the holes one
 * for one. Messages, exception messages, extra debugging info and JSON from ToJson pass through
 * LogRedactor.Redact before they go into the array. The error overloads drop the Tags hole when
 * there are no tags, while the other overloads keep it and fill it with an empty string.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.Logging.LogEntryTypes;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.SeqLogging.Configuration;
using TELTATRO.Common.ErrorHandling.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.Common.SeqLogging;

/// <summary>
/// The class holds no fields. Each result depends only on the arguments and on what the
/// configuration, ToJson and LogRedactor return, so nothing carries over from one call to the next.
/// </summary>
public static class LogPropertyValuesBuilder
{
    /// <summary>
    /// Builds the entry for an ObjectEventLog by logging the associated object's runtime type name
    /// and the object itself. With a run environment there are eight holes and eight values, and
    /// without one there are seven of each. AssociatedObject must be non-null, because GetType is
    /// called on it first.
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, ObjectEventLog objectEventLog)
    {
        // GetType returns the runtime type, not the declared one, so an instance of a derived
        // class logs under its own class name.
        var objectType = objectEventLog.AssociatedObject.GetType();

        // Each tag is wrapped in braces, and the results are joined by single spaces. For example,
        // tags ["Billing", "Retry"] give "{Billing} {Retry}". The braces are part of this value,
        // not of the template string. A null Tags gives "". An empty list also gives "", and the
        // Tags hole stays in the template.
        string tags = objectEventLog.Tags != null ?  string.Join(" ", objectEventLog.Tags.Select(tag => "{" + tag + "}")) : "";


        // This is read once and used for both the template and the value array, so the two choices
        // agree and the number of holes matches the number of values.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // The two templates differ only in the leading "|:{@RunEnvironment}:|" segment. The holes
        // after it appear in the same order in both.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}" : 
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject}";

        // Order of array members is important             
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                            seqConfiguration.AppNamespacePrefix,
                                                                            tags,
                                                                            LogRedactor.Redact(objectEventLog.LogMessage),
                                                                            objectEventLog.CorrelationID,
                                                                            objectEventLog.TenantCode,
                                                                            objectType.Name,
                                                                            objectEventLog.AssociatedObject } 
                                                           : new object[] {
                                                                            seqConfiguration.AppNamespacePrefix,
                                                                            tags,
                                                                            LogRedactor.Redact(objectEventLog.LogMessage),
                                                                            objectEventLog.CorrelationID,
                                                                            objectEventLog.TenantCode,
                                                                            objectType.Name,
                                                                            objectEventLog.AssociatedObject };
        
      
        // A new result is built on every call and nothing is cached here, so the next call reads
        // the configuration again.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Builds the entry for a TraceEventLog. Unlike the object overload, the whole entry is
    /// serialized with ToJson, redacted, and logged as one string under TraceEventLogJson, next to
    /// its redacted LogMessage, CorrelationID and TenantCode. There are seven holes with a run
    /// environment and six without.
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, TraceEventLog traceEventLog)
    {
        // Tags are formatted as in the object overload. A null Tags gives "", otherwise each tag
        // becomes "{tag}" and the items are joined by spaces. The Tags hole is kept even when the
        // string is empty.
        string tags = traceEventLog.Tags != null ? string.Join(" ", traceEventLog.Tags.Select(tag => "{" + tag + "}")) : "";

        // The template and the array below both branch on this one value, so the run-environment
        // hole and its value appear together or not at all.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // TraceEventLogJson is the only hole here without the @ prefix, and it receives a string
        // rather than an object.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode} {TraceEventLogJson}" :
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode} {TraceEventLogJson}";

        // The JSON is built and redacted before the array, so the same string goes into the last
        // position in either branch.
        string traceEvent = LogRedactor.Redact(traceEventLog?.ToJson());

        // Order of array members is important             
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                            seqConfiguration.AppNamespacePrefix,
                                                                            tags,
                                                                            LogRedactor.Redact(traceEventLog.LogMessage),
                                                                            traceEventLog.CorrelationID,
                                                                            traceEventLog.TenantCode,
                                                                            traceEvent } 
                                                          : new object[] {
                                                                            seqConfiguration.AppNamespacePrefix,
                                                                            tags,
                                                                            LogRedactor.Redact(traceEventLog.LogMessage),
                                                                            traceEventLog.CorrelationID,
                                                                            traceEventLog.TenantCode,
                                                                            traceEvent };
       

        // The six or seven values line up with the holes from left to right, with the JSON string
        // in the last position.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Builds a plain text entry that holds only the prefix, the tags and the message. It has three
    /// holes, or four when a run environment is set. tags is optional, and leaving it out gives the
    /// same result as passing null.
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, string traceMessage, IEnumerable<string> tags = null)
    {
        // For example, tags ["Startup"] give "{Startup}". Null or an empty sequence gives "", and
        // the Tags hole stays in the template with that empty value.
        string tagList = tags != null ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This is read once here, as in every overload, so the template and the array are chosen
        // from the same answer.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // This is the shortest template in the class. The next three overloads add holes after
        // Message and do not reorder these ones.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message}" : 
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message}";

        // Values bind to holes by position. The run-environment value comes first when it is
        // present, followed by the prefix, the tag string and the redacted message, matching the
        // template from left to right.
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage) } :
                                                             new object[] {  
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage) };

        // The result holds three or four values, so a caller sees the same count as there are
        // holes in the template it got back.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Adds a correlation ID to the plain text entry. correlationID goes in as given, without
    /// redaction. A null value still takes its slot, so the positions do not shift.
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, string traceMessage, string correlationID, IEnumerable<string> tags = null)
    {
        // Tags are formatted as in the overload above: null gives "", and otherwise each tag
        // becomes "{tag}" and the items are joined by single spaces.
        string tagList = tags != null ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // The result of this call selects both of the branches below.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // This is the previous template with {@CorrelationID} added after {@Message}, giving four
        // or five holes.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID}" : 
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID}";

        // There are five values with a run environment and four without, and correlationID is last
        // in both arrays.
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             correlationID } :
                                                             new object[] {  
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             correlationID };
       

        // The correlation ID is the last value, matching the last hole in the template above.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Adds a tenant code after the correlation ID. Both strings go in as given. Passing null for
    /// either still keeps its slot in the array, so the values after it do not shift.
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, string traceMessage, string correlationID, string tenantCode, IEnumerable<string> tags = null)
    {
        // Tags are formatted in the same way. An empty sequence is not treated specially and gives
        // "".
        string tagList = tags != null ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // The chosen branch decides whether the array has six values or five.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // This produces the same templates as the LogMetaData overload below, so for the same
        // configuration the two overloads give identical template strings.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode}" : 
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode}";

        // There are six values with a run environment and five without. tenantCode ends the array
        // in both cases, after correlationID.
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             correlationID,
                                                                             tenantCode } :
                                                             new object[] {  
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             correlationID,
                                                                             tenantCode };
       

        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Gives the same output shape as the previous overload, but the correlation ID, tenant code
    /// and tags come from a LogMetaData. logMetaData must be non-null, because its Tags is read
    /// directly. A null Tags is handled and gives "".
    /// </summary>
    public static MessageTemplateAndValues GetPropertiesValues(ISeqConfiguration seqConfiguration, string traceMessage, LogMetaData logMetaData)
    {
        // Unlike the error overloads, an empty tag list is not handled separately. It gives "",
        // and the Tags hole stays in the template.
        string tagList = logMetaData.Tags != null ?  string.Join(" ", logMetaData.Tags.Select(tag => "{" + tag + "}")) : "";

        // One call decides both the template and the array, so their lengths match.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // These are the same two templates as the overload that takes correlationID and tenantCode
        // as strings.
        string messageTemplate = hasRunEnvironment ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode}" : 
                                                     "[ {@AppNamespacePrefix} ] {@Tags} {@Message} {@CorrelationID} {@TenantCode}";


        // The values follow the template: the run environment if present, then the prefix, the tag
        // string and the redacted message, and then CorrelationID and TenantCode read straight
        // from the metadata.
        object[] messageTemplateValues = hasRunEnvironment ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             logMetaData.CorrelationID,
                                                                             logMetaData.TenantCode } 
                                                          :  new object[] {
                                                                             seqConfiguration.AppNamespacePrefix,
                                                                             tagList,
                                                                             LogRedactor.Redact(traceMessage),
                                                                             logMetaData.CorrelationID,
                                                                             logMetaData.TenantCode };
        
      
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Builds an error entry from an exception and a LogMetaData. The order differs from the
    /// non-error overloads: CorrelationID and TenantCode come before the text, and the redacted
    /// ex.Message ends the template after the literal "ERROR:". The two flags, run environment and
    /// tags, give four template and array pairs with six, five, five or four holes.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, Exception ex, LogMetaData logMetaData)
    {
        // Tags is copied into an array once. It can then be tested with Any and joined without
        // enumerating the source sequence twice.
        string[] tags = logMetaData.Tags?.ToArray();
        // hasTags is false both for a null Tags and for an empty list. For example, Tags = []
        // gives false, so the Tags hole is removed from the template rather than filled with "".
        bool hasTags = tags != null && tags.Any();

        // When hasTags is false, "" is assigned here, but it is never placed in an array, because
        // the no-tag arrays leave that slot out.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This is the outer flag. The tag flag above is the inner one, and together they pick one
        // of four variants.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // The outer test picks the form with or without a run environment, and the inner test
        // decides whether {@Tags} appears. Every variant ends with "ERROR: {@Message}." followed
        // by a literal period.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}." 
                                                      : "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}."
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}."
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}."
                                                    );

        // Each of the four arrays mirrors the template chosen by the same two flags. For example,
        // leaving tagList in a no-tag array would move CorrelationID into the TenantCode hole and
        // TenantCode into the Message hole.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                             );

        // The template and the array returned here always come from the same pair of flag values.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

    /// <summary>
    /// Works like the previous error overload, and adds the associated object's type name and its
    /// redacted JSON before the ERROR text. associatedObject must be non-null, because GetType is
    /// called on it. There are eight, seven, seven or six holes.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, Exception ex, object associatedObject, LogMetaData logMetaData)
    {
        // The tags are copied into an array once, so testing for emptiness and joining do not
        // enumerate the source sequence twice.
        string[] tags = logMetaData.Tags?.ToArray();
        // A null list and an empty list both count as having no tags, and in that case the Tags
        // hole is left out of the template.
        bool hasTags = tags != null && tags.Any();

        // For example, ["Import"] gives "{Import}". This string is used only in the two arrays
        // that have a tag slot.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This answer is shared by the template choice and the array choice below.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // The type is read before serialization. Only Name is logged, not the full name, so types
        // with the same name in different namespaces look alike in the entry.
        var objectType = associatedObject.GetType();

        // In all four variants, AssociatedObjectType and AssociatedObject sit between TenantCode
        // and "ERROR:".
        string messageTemplate = hasRunEnvironment ? (hasTags ? "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject} ERROR: {@Message}." 
                                                      : "|:{@RunEnvironment}:| [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject} ERROR: {@Message}."
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject} ERROR: {@Message}."
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} {@AssociatedObjectType} {@AssociatedObject} ERROR: {@Message}."
                                                    );

        // The object is serialized with ToJson and redacted, so the AssociatedObject hole receives
        // a string here. The ObjectEventLog overload passes the object itself instead.
        string associatedObjectJSON = LogRedactor.Redact(associatedObject?.ToJson());
   
        // The order in each branch is: run environment (only when set), prefix, tags (only when
        // there are any), correlation, tenant, type name, JSON, and then the redacted message.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON,
                                                                                       LogRedactor.Redact(ex.Message) }
                                                             );

        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

    /// <summary>
    /// Builds an error entry for a SimpleFriendlyException. It logs the redacted FriendlyMessage,
    /// and SuggestedAction as given. Environment.NewLine puts "Suggested Action:" on its own line,
    /// so the line break depends on the host, "\r\n" on Windows and "\n" elsewhere. There are
    /// seven, six, six or five holes.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, SimpleFriendlyException ex, LogMetaData logMetaData)
    {
        // The tags are copied into an array once, so Any and Select both work on that copy.
        string[] tags = logMetaData.Tags?.ToArray();
        // hasTags is false for a null list and for an empty list, and in both cases the no-tag
        // templates below are used.
        bool hasTags = tags != null && tags.Any();

        // For example, ["Auth", "Login"] gives "{Auth} {Login}". When hasTags is false this string
        // is not used.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This answer selects between the templates that have the run-environment hole and those
        // that do not.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // Here the run-environment hole is not wrapped in "|:" and ":|" as in the earlier
        // overloads, and the rest of the class uses this bare form too. The friendly text fills a
        // hole named FriendlyErrorDescription, and since binding is by position, that hole name is
        // what the logged property is called.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@FriendlyErrorDescription}. " + Environment.NewLine + "Suggested Action: {@SuggestedAction}"
                                                      : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@FriendlyErrorDescription}. " + Environment.NewLine + "Suggested Action: {@SuggestedAction}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@FriendlyErrorDescription}. " + Environment.NewLine + "Suggested Action: {@SuggestedAction}"
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@FriendlyErrorDescription}. " + Environment.NewLine + "Suggested Action: {@SuggestedAction}"
                                                    );

        // ex.SuggestedAction is last in every branch and does not pass through LogRedactor.Redact.
        // FriendlyMessage, just before it, does.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage),
                                                                                       ex.SuggestedAction }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage),
                                                                                       ex.SuggestedAction }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage), ex.SuggestedAction }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage),
                                                                                       ex.SuggestedAction }
                                                             );

        // The template and the array come from the same two flags, so their counts match in all
        // four cases.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// Builds an error entry from an exception and a free-text extraDebuggingInfo, both redacted,
    /// placed after the literal "ERROR:" and "Debug Info:" labels. There are seven, six, six or
    /// five holes.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, Exception ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // The tags are copied once into an array for the emptiness test and the join.
        string[] tags = logMetaData.Tags?.ToArray();
        // An empty or null tag list removes the Tags hole, so no empty "{@Tags}" gap appears in
        // the output.
        bool hasTags = tags != null && tags.Any();

        // When there are no tags this is "", and no array uses it.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // The same answer drives both the template choice and the array choice.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // Unlike the first error overload, this template has no period after its last hole. Here
        // the period separates Message from "Debug Info:".
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    );

        // Every array ends with the redacted message followed by the redacted debugging info. A
        // null extraDebuggingInfo still takes the last slot.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             );

        // The array returned here always has the same length as the number of holes in the
        // template returned with it.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

    /// <summary>
    /// Combines the previous overload with an associated object. Here the object comes last, after
    /// "Associated Object:", rather than before "ERROR:" as in the overload without debugging info.
    /// There are nine, eight, eight or seven holes. associatedObject must be non-null, because
    /// GetType is called on it.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, Exception ex, object associatedObject, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // The tags are copied into an array once, as in the other error overloads.
        string[] tags = logMetaData.Tags?.ToArray();
        // A null or empty tag list means the template variants without {@Tags} are used.
        bool hasTags = tags != null && tags.Any();

        // For example, a single tag "Sync" gives "{Sync}".
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This is asked once so the template and the array agree.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();

        // Only Type.Name is logged, so generic types log their short name. For example, List<int>
        // logs as "List`1".
        var objectType = associatedObject.GetType();

        // The JSON is serialized and redacted once, before the template is chosen, and the same
        // string goes into whichever of the four arrays is picked.
        var associatedObjectJSON = LogRedactor.Redact(associatedObject?.ToJson());


        // All four variants share the closing "Debug Info:" and "Associated Object:" segments, so
        // only the leading part changes with the flags.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}. Associated Object: {@AssociatedObjectType} {@AssociatedObject}" 
                                                      : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}. Associated Object: {@AssociatedObjectType} {@AssociatedObject}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}. Associated Object: {@AssociatedObjectType} {@AssociatedObject}" 
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}. Associated Object: {@AssociatedObjectType} {@AssociatedObject}"
                                                    );

        // The type name and the JSON end every array, matching the two holes at the end of the
        // template. The message and the debugging info come just before them.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo),
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON}
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo),
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON}
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo),
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON}
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo),
                                                                                       objectType.Name,
                                                                                       associatedObjectJSON}
                                                             );

        // The template and the array are returned together, with nine, eight, eight or seven holes
        // and values.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

    /// <summary>
    /// For a GeneralServiceException, this gives the same templates and values as the general
    /// Exception overload with extraDebuggingInfo. Only Message is read from the exception.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, GeneralServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // The tags are copied into an array once for testing and joining.
        string[] tags = logMetaData.Tags?.ToArray();
        // A null or empty tag list selects the templates without {@Tags}.
        bool hasTags = tags != null && tags.Any();

        // The tag string is used only when hasTags is true.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // The same answer picks both the template and the array.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // These are the same four templates as in the Exception overload that takes
        // extraDebuggingInfo.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    );

        // The order is: run environment (only when set), prefix, tags (only when there are any),
        // correlation, tenant, redacted message, and redacted debugging info.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             );

        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

    /// <summary>
    /// Builds an entry for a SimpleFriendlyException with debugging info. The friendly text fills a
    /// hole named FriendlyMessage, whereas the overload without debugging info names it
    /// FriendlyErrorDescription, so the same text is logged under different property names
    /// depending on the overload. There is no Environment.NewLine here, so the whole entry stays on
    /// one line. There are eight, seven, seven or six holes.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, SimpleFriendlyException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // The tags are copied into an array once, so they are enumerated a single time.
        string[] tags = logMetaData.Tags?.ToArray();
        // A null or empty tag list drops the Tags hole and its slot in the array.
        bool hasTags = tags != null && tags.Any();

        // For example, ["Payment"] gives "{Payment}".
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // The run-environment flag and hasTags together select one of four variants.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // Each variant has three labelled sections in a fixed order: ERROR, Suggested Action and
        // Debug Info.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@FriendlyMessage}. Suggested Action: {@SuggestedAction}. Debug Info: {@ExtraDebuggingInfo}" 
                                                     : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@FriendlyMessage}. Suggested Action: {@SuggestedAction}. Debug Info: {@ExtraDebuggingInfo}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@FriendlyMessage}. Suggested Action: {@SuggestedAction}. Debug Info: {@ExtraDebuggingInfo}" 
                                                     : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@FriendlyMessage}. Suggested Action: {@SuggestedAction}. Debug Info: {@ExtraDebuggingInfo}"
                                                    );

        // FriendlyMessage and extraDebuggingInfo pass through LogRedactor.Redact, while
        // SuggestedAction between them goes in as given.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage),
                                                                                       ex.SuggestedAction,
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage),
                                                                                       ex.SuggestedAction,
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage), ex.SuggestedAction, 
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.FriendlyMessage), ex.SuggestedAction, 
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             );

        // The template and the values come from the same two flags, so the positions line up.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);
    }

    /// <summary>
    /// For a SimpleMessageServiceException, this gives the same templates and values as the
    /// GeneralServiceException overload. Only Message is read from the exception.
    /// </summary>
    public static MessageTemplateAndValues GetErrorPropertiesValues(ISeqConfiguration seqConfiguration, SimpleMessageServiceException ex, string extraDebuggingInfo, LogMetaData logMetaData)
    {
        // The tags are copied into an array once for the emptiness test and the join.
        string[] tags = logMetaData.Tags?.ToArray();
        // A null or empty list selects the templates without {@Tags}.
        bool hasTags = tags != null && tags.Any();

        // The tag string is used only in the two arrays that have a tag slot.
        string tagList  = hasTags ? string.Join(" ", tags.Select(tag => "{" + tag + "}")) : "";

        // This is read once, and both branches below use it.
        bool hasRunEnvironment = seqConfiguration.HasRunEnvironment();


        // These templates are identical to those of the other two overloads that take
        // extraDebuggingInfo without an associated object.
        string messageTemplate = hasRunEnvironment ? (hasTags ? "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "{@RunEnvironment} [ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    ) 
                                                    :  (hasTags ? "[ {@AppNamespacePrefix} ] {@Tags} {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}" 
                                                      : "[ {@AppNamespacePrefix} ] {@CorrelationID} {@TenantCode} ERROR: {@Message}. Debug Info: {@ExtraDebuggingInfo}"
                                                    );

        // The order is: run environment (only when set), prefix, tags (only when there are any),
        // correlation, tenant, redacted message, and redacted debugging info, which matches the
        // template above.
        object[] messageTemplateValues = hasRunEnvironment ? (hasTags ? new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.GetRunEnvironmentLogValue(false),
                                                                                       seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             ) 
                                                          :  (hasTags ? new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       tagList,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                                      : new object[] { seqConfiguration.AppNamespacePrefix,
                                                                                       logMetaData.CorrelationID,
                                                                                       logMetaData.TenantCode,
                                                                                       LogRedactor.Redact(ex.Message),
                                                                                       LogRedactor.Redact(extraDebuggingInfo) }
                                                             );

        // There are seven, six, six or five values, the same as the number of holes in the
        // returned template.
        return new MessageTemplateAndValues(messageTemplate, messageTemplateValues);   
    }

}
