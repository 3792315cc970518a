// Stand-in for the host's connector SDK: the parts that the client and service sides share
// (logging, settings, upload field sets, action registration).
using System;
using System.Collections.Generic;



// Named in the connector's using lines only; a namespace exists in an assembly through its types.
namespace PriraTor.Connectors.Sdk.Connection { internal static class NamespaceMarker { } }

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Critical, High, Error, Warning, Information, NormalLevel_1,
        Debug, Debug_1, Debug_2, Debug_3, DebugLevel_3, DebugLevel_7, Verbose9, DataDump
    }

    public interface ILogger
    {
        void LogDebugMessage(LogLevel level, string message);

        void LogException(LogLevel level, Exception exception, bool show_user = false);
    }

    public interface IDocumentTools
    {
        string ExtensionToMimeType(string extension);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    /// <summary>Marks a class as one of a connector's actions.</summary>
    public interface IActionProvider { }

    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : class, TInterface;
    }

    public interface ISettings : IEnumerable<Client.ISetting>
    {
        Client.ISetting this[string id] { get; }

        event EventHandler<Client.SettingBrowsingEventArgs> SettingBrowsing;

        void AddTextSetting(string id, string name, string description, Client.ConnectorTextBoxValidations validation = default, string value = "", string category = "", string tooltip = "");

        void AddPasswordSetting(string id, string name, string description, string value = "", string category = "", string tooltip = "");

        void AddListSetting(string id, string name, string description, Client.ConnectorEditModes edit_mode, string value, string[] items, string category = "", string tooltip = "");

        void AddBrowseSetting(string id, string name, string description, Client.ConnectorBrowseButtons buttons = default, Client.ConnectorEditModes edit_mode = default, string value = "", string category = "", string tooltip = "");

        void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool is_checked);
    }

    public enum ValueRequiredTypes { Normal, NotRequired, MustHaveValue, Edit }

    public enum DocumentReferenceTypes { Record, Output }

    public interface IDocumentReferenceCollection
    {
        void Add(string id, string name, string value, string display_value, string tooltip, DocumentReferenceTypes type);
    }

    public interface INamed
    {
        string Name { get; }
    }

    /// <summary>A list that is also looked up by item name.</summary>
    public class NamedCollection<T> : List<T> where T : INamed
    {
        public T this[string name]
        {
            get
            {
                foreach (var item in this)
                    if (item.Name == name) return item;
                throw new KeyNotFoundException($"'{name}' was not found");
            }
        }
    }

    public interface IField : INamed
    {
        string Value { get; }
    }

    public interface IFieldSet : INamed
    {
        IFieldSet Root { get; }

        IFieldSet Parent { get; }

        IFieldSetDefinition Definition { get; }

        NamedCollection<IField> Fields { get; }

        NamedCollection<IField> BuiltinFields { get; }

        NamedCollection<IFieldSet> FieldSets { get; }

        bool IsIgnored { get; }

        /// <summary>The number of child field sets.</summary>
        int Count { get; }
    }

    public interface IFieldDefinition : INamed
    {
        string DefaultValue { get; }
    }

    public interface IFieldTemplates
    {
        NamedCollection<IFieldSetDefinition> FieldSets { get; }

        IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool multiple = false, ValueRequiredTypes required = ValueRequiredTypes.Normal);
    }

    public interface IFieldSetDefinition : INamed
    {
        /// <summary>The template's name for a template and the sets made from it, else null.</summary>
        string TemplateName { get; }

        string[] AvailableFieldTypes { get; set; }

        bool AllowArbitraryFieldNameEntry { get; set; }

        NamedCollection<IFieldDefinition> Fields { get; }

        NamedCollection<IFieldSetDefinition> FieldSets { get; }

        IFieldTemplates Templates { get; }

        IFieldDefinition AddField(string name, string default_value, bool read_only, string[] field_types, string field_type, int fixed_length = 0, int max_length = 0, ValueRequiredTypes required = ValueRequiredTypes.Normal, bool browsable = false);

        IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool multiple = false, ValueRequiredTypes required = ValueRequiredTypes.Normal);
    }

    /// <summary>Lets an action add numbered field sets from a template to the current set.</summary>
    public interface ICustomFields
    {
        IFieldTemplates Templates { get; }

        void AddFieldSet(string name, IFieldSetDefinition template, ValueRequiredTypes required = ValueRequiredTypes.Normal);
    }
}
