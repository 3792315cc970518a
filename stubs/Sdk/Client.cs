// Stand-in for the host's connector SDK, client side: the connector, its context, settings,
// browse (KFI) and upload actions, and the forms helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    /// <summary>OK and Success are the same result; default is Failure.</summary>
    public enum ActionResult { Failure = 0, OK = 1, Success = 1, Cancel = 2, Ex = 3, Error = 4 }

    public enum ConnectorTextBoxValidations { AlwaysValid, NotEmpty }

    public enum ConnectorEditModes { Editable, ReadOnly }

    public enum ConnectorBrowseButtons { Normal, None }

    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        string DocumentationPath { get; }

        void RegisterActions(IContext context, IConnectorActions actions);

        bool SettingDefinitions(IContext context, ISettings connection_settings);

        ActionResult Heartbeat(IContext context);

        ActionResult Load(IContext context);

        ActionResult Unload(IContext context);
    }

    public interface IFormTools
    {
        ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, string selected, bool multiple, out IEnumerable<string> chosen, string description, IWin32Window owner);

        ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, string selected, out string chosen, string description, IWin32Window owner);
    }

    public interface IContext : ILogger
    {
        IWin32Window OwnerWindow { get; }

        IFormTools FormTools { get; }

        IDocumentTools DocumentTools { get; }

        bool RoutingMode { get; }

        bool RunningAsService { get; }

        string ReplacePlaceholders(string text);

        void LogUserErrorMessage(string message);
    }

    public interface ISetting
    {
        string Id { get; }

        string Value { get; set; }

        bool Visible { get; set; }

        bool Checked { get; }
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }

        public ISetting CurrentSetting { get; set; }

        /// <summary>The settings on screen now, saved or not.</summary>
        public ISettings ActionSettings { get; set; }

        /// <summary>Starts as the current value; becomes the setting's value unless cancelled.</summary>
        public string NewValue { get; set; }

        public bool Cancel { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions.Common { internal static class NamespaceMarker { } }

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    using PriraTor.Connectors.Sdk.Client.Actions.Upload;

    public interface IUploadDocument
    {
        bool SettingDefinitions(IContext context, ISettings upload_settings);

        ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value);

        ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set);

        ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields);

        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }

    /// <summary>Button and SearchListBox fields are filled by GetFieldValues, Dialog fields by ShowBrowseDialog.</summary>
    public enum KfiFieldTypes { Button, SearchListBox, Dialog }

    public interface IKfiBrowse
    {
        bool SettingDefinitions(IContext context, ISettings kfi_field_settings);

        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);

        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);

        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    /// <summary>What the host knows of the document being uploaded.</summary>
    public interface IDocumentInfo { }
}

namespace PriraTor.Connectors.Sdk.Client.Tools
{
    public enum WindowStartupLocation { CentreOwner, CentreScreen, Manual }

    public static class DialogHelper
    {
        /// <summary>
        /// Runs setup (Abort when it fails), places the form from the stored position or by the
        /// startup location, shows it modally and stores its position afterwards.
        /// </summary>
        public static DialogResult ShowDialog(IContext context, Form form, ISetting form_position, IWin32Window owner, WindowStartupLocation location, Size minimum_size, Func<bool> setup)
        {
            if (setup != null && !setup()) return DialogResult.Abort;
            if (!minimum_size.IsEmpty) form.MinimumSize = minimum_size;
            var stored = form_position?.Value?.Split(',');
            if (stored?.Length == 4)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(int.Parse(stored[0]), int.Parse(stored[1]), int.Parse(stored[2]), int.Parse(stored[3]));
            }
            else
            {
                form.StartPosition = location == WindowStartupLocation.CentreOwner && owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            }
            var result = form.ShowDialog(owner);
            if (form_position != null)
                form_position.Value = $"{form.Left},{form.Top},{form.Width},{form.Height}";
            return result;
        }
    }

    public static class CursorExtensions
    {
        public static void SetWaitCursor(this Control control)
        {
            control.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void SetDefaultCursor(this Control control)
        {
            control.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
        }
    }
}
