// Stand-in for the document-capture host's side: plain classes that play the host for the
// example program and the tests (context, settings, field sets, action registry, references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Host
{
    public class HostContext : IContext, Service.IContext
    {
        public List<string> Log { get; } = new List<string>();

        public List<string> UserErrors { get; } = new List<string>();

        public Dictionary<string, string> Placeholders { get; } = new Dictionary<string, string>();

        public IWin32Window OwnerWindow { get; set; }

        public IFormTools FormTools { get; set; } = new ConsoleFormTools(Console.In, Console.Out);

        public IDocumentTools DocumentTools { get; } = new DocumentTools();

        public bool RoutingMode { get; set; }

        public bool RunningAsService { get; set; }

        /// <summary>Replaces each %Name% with the placeholder's value.</summary>
        public string ReplacePlaceholders(string text)
        {
            foreach (var placeholder in Placeholders)
                text = text?.Replace("%" + placeholder.Key + "%", placeholder.Value);
            return text;
        }

        public void LogDebugMessage(LogLevel level, string message) => Log.Add($"[{level}] {message}");

        public void LogException(LogLevel level, Exception exception, bool show_user = false) => Log.Add($"[{level}] {exception.GetType().Name}: {exception.Message}");

        public void LogUserErrorMessage(string message)
        {
            UserErrors.Add(message);
            Log.Add("[User error] " + message);
        }
    }

    /// <summary>The host's choose-from-list prompt: lists the items and reads the choice (numbers, comma separated) from a reader.</summary>
    public class ConsoleFormTools : IFormTools
    {
        private readonly TextReader _in;
        private readonly TextWriter _out;

        public ConsoleFormTools(TextReader input, TextWriter output)
        {
            _in = input;
            _out = output;
        }

        public ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, string selected, bool multiple, out IEnumerable<string> chosen, string description, IWin32Window owner)
        {
            var list = items.ToList();
            _out.WriteLine($"{title}: {prompt}");
            for (int i = 0; i < list.Count; i++) _out.WriteLine($"  {i + 1}. {list[i]}");
            _out.Write(multiple ? "Choose (numbers, comma separated; empty cancels): " : "Choose (number; empty cancels): ");
            var answer = _in.ReadLine() ?? "";
            var picks = answer.Split(',').Select(text => int.TryParse(text.Trim(), out var n) ? n : 0).Where(n => n >= 1 && n <= list.Count).ToList();
            chosen = picks.Select(n => list[n - 1]).Take(multiple ? int.MaxValue : 1).ToList();
            return picks.Count > 0 ? ActionResult.Success : ActionResult.Cancel;
        }

        public ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, string selected, out string chosen, string description, IWin32Window owner)
        {
            var result = ShowChooseFromListForm(title, prompt, items, selected, false, out IEnumerable<string> picks, description, owner);
            chosen = result == ActionResult.Success ? picks.First() : selected;
            return result;
        }
    }

    public class DocumentTools : IDocumentTools
    {
        public string ExtensionToMimeType(string extension) => System.Web.MimeMapping.GetMimeMapping("file" + extension);
    }

    public class Setting : ISetting
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public bool Visible { get; set; } = true;

        public string CheckedValue { get; set; }

        public bool Checked => CheckedValue != null && Value == CheckedValue;
    }

    public class Settings : ISettings
    {
        private readonly List<Setting> _settings = new List<Setting>();

        public ISetting this[string id] => _settings.FirstOrDefault(s => s.Id == id) ?? throw new KeyNotFoundException($"Setting '{id}' was not found");

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        /// <summary>Plays the setting's browse button: the handler's new value is kept unless it cancels.</summary>
        public bool Browse(string id, IContext context)
        {
            var setting = this[id];
            var args = new SettingBrowsingEventArgs { Context = context, CurrentSetting = setting, ActionSettings = this, NewValue = setting.Value };
            SettingBrowsing?.Invoke(this, args);
            if (!args.Cancel) setting.Value = args.NewValue;
            return !args.Cancel;
        }

        private void Add(string id, string name, string value, string checked_value = null)
        {
            _settings.Add(new Setting { Id = id, Name = name, Value = value ?? "", CheckedValue = checked_value });
        }

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = default, string value = "", string category = "", string tooltip = "") => Add(id, name, value);

        public void AddPasswordSetting(string id, string name, string description, string value = "", string category = "", string tooltip = "") => Add(id, name, value);

        public void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string value, string[] items, string category = "", string tooltip = "") => Add(id, name, value);

        public void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons = default, ConnectorEditModes edit_mode = default, string value = "", string category = "", string tooltip = "") => Add(id, name, value);

        public void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool is_checked) => Add(id, name, is_checked ? checked_value : unchecked_value, checked_value);

        public IEnumerator<ISetting> GetEnumerator() => _settings.Cast<ISetting>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FieldDefinition : IFieldDefinition
    {
        public string Name { get; set; }

        public string DefaultValue { get; set; }
    }

    public class FieldTemplates : IFieldTemplates
    {
        public NamedCollection<IFieldSetDefinition> FieldSets { get; } = new NamedCollection<IFieldSetDefinition>();

        public IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool multiple = false, ValueRequiredTypes required = ValueRequiredTypes.Normal)
        {
            var template = new FieldSetDefinition(name, name) { AvailableFieldTypes = field_types };
            FieldSets.Add(template);
            return template;
        }
    }

    public class FieldSetDefinition : IFieldSetDefinition
    {
        public FieldSetDefinition(string name, string template_name = null)
        {
            Name = name;
            TemplateName = template_name;
        }

        public string Name { get; }

        public string TemplateName { get; }

        public string[] AvailableFieldTypes { get; set; }

        public bool AllowArbitraryFieldNameEntry { get; set; }

        public NamedCollection<IFieldDefinition> Fields { get; } = new NamedCollection<IFieldDefinition>();

        public NamedCollection<IFieldSetDefinition> FieldSets { get; } = new NamedCollection<IFieldSetDefinition>();

        public IFieldTemplates Templates { get; } = new FieldTemplates();

        public IFieldDefinition AddField(string name, string default_value, bool read_only, string[] field_types, string field_type, int fixed_length = 0, int max_length = 0, ValueRequiredTypes required = ValueRequiredTypes.Normal, bool browsable = false)
        {
            var field = new FieldDefinition { Name = name, DefaultValue = default_value };
            Fields.Add(field);
            return field;
        }

        public IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool multiple = false, ValueRequiredTypes required = ValueRequiredTypes.Normal)
        {
            var set = new FieldSetDefinition(name) { AvailableFieldTypes = field_types };
            FieldSets.Add(set);
            return set;
        }
    }

    public class Field : IField
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A field set filled from nested values: a string is a field's value, a dictionary a child
    /// set. Builtin sets without values are ignored; other child sets come from the template named
    /// before their "[n]".
    /// </summary>
    public class FieldSet : IFieldSet, ICustomFields
    {
        public FieldSet(IFieldSetDefinition definition, string name, IFieldSet parent, IDictionary<string, object> values)
        {
            Definition = definition;
            Name = name;
            Parent = parent;
            IsIgnored = values == null;
            values = values ?? new Dictionary<string, object>();
            foreach (var field in definition.Fields)
            {
                var value = values.TryGetValue(field.Name, out var given) ? given as string : field.DefaultValue;
                var built = new Field { Name = field.Name, Value = value ?? "" };
                BuiltinFields.Add(built);
                Fields.Add(built);
            }
            foreach (var set in definition.FieldSets)
                FieldSets.Add(new FieldSet(set, set.Name, this, values.TryGetValue(set.Name, out var child) ? child as IDictionary<string, object> : null));
            foreach (var pair in values.Where(pair => !definition.Fields.Any(f => f.Name == pair.Key) && !definition.FieldSets.Any(s => s.Name == pair.Key)))
            {
                if (pair.Value is IDictionary<string, object> child_values)
                    FieldSets.Add(new FieldSet(definition.Templates.FieldSets[pair.Key.Split('[')[0]], pair.Key, this, child_values));
                else
                    Fields.Add(new Field { Name = pair.Key, Value = pair.Value as string ?? "" });
            }
        }

        public string Name { get; }

        public IFieldSet Root => Parent?.Root ?? this;

        public IFieldSet Parent { get; }

        public IFieldSetDefinition Definition { get; }

        public NamedCollection<IField> Fields { get; } = new NamedCollection<IField>();

        public NamedCollection<IField> BuiltinFields { get; } = new NamedCollection<IField>();

        public NamedCollection<IFieldSet> FieldSets { get; } = new NamedCollection<IFieldSet>();

        public bool IsIgnored { get; }

        public int Count => FieldSets.Count;

        public IFieldTemplates Templates => Definition.Templates;

        public void AddFieldSet(string name, IFieldSetDefinition template, ValueRequiredTypes required = ValueRequiredTypes.Normal)
        {
            FieldSets.Add(new FieldSet(template, name, this, new Dictionary<string, object>()));
        }
    }

    public class ActionRegistry : IConnectorActions
    {
        public List<(Type Interface, string Id, string Name, Func<object> Factory)> Actions { get; } = new List<(Type, string, string, Func<object>)>();

        public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : class, TInterface
        {
            var descriptor = (ActionDescriptorAttribute)Attribute.GetCustomAttribute(typeof(TImplementation), typeof(ActionDescriptorAttribute));
            Actions.Add((typeof(TInterface), descriptor?.Id ?? typeof(TImplementation).Name, descriptor?.Name, factory));
        }

        public TInterface Create<TInterface>(string id)
        {
            var action = Actions.FirstOrDefault(a => a.Interface == typeof(TInterface) && a.Id == id);
            if (action.Factory == null) throw new KeyNotFoundException($"No {typeof(TInterface).Name} action '{id}' is registered");
            return (TInterface)action.Factory();
        }
    }

    public class DocumentReferences : List<(string Id, string Name, string Value, DocumentReferenceTypes Type)>, IDocumentReferenceCollection
    {
        public void Add(string id, string name, string value, string display_value, string tooltip, DocumentReferenceTypes type) => Add((id, name, value, type));
    }
}
