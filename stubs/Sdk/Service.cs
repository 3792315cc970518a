// Stand-in for the host's connector SDK, service side: the background service's connector,
// context, upload action and the authorisation it hands in.
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Service
{
    public enum StatusCodes { Success = 0, Fail, DisplayLogin, NoUploadPermission }

    public class ActionResult
    {
        public ActionResult(StatusCodes status = StatusCodes.Success, string message = "")
        {
            Status = status;
            Message = message;
        }

        public StatusCodes Status { get; }

        public string Message { get; }

        public override string ToString() => string.IsNullOrEmpty(Message) ? Status.ToString() : $"{Status}: {Message}";
    }

    public interface IContext : ILogger
    {
        IDocumentTools DocumentTools { get; }
    }

    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        void RegisterActions(IContext context, IConnectorActions actions);
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions { internal static class NamespaceMarker { } }

namespace PriraTor.Connectors.Sdk.Service.Authorisation
{
    /// <summary>The signed-in user's access token, handed in by the service.</summary>
    public class ClientAuthorisation
    {
        public string AccessToken { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Upload
{
    using PriraTor.Connectors.Sdk.Service.Authorisation;

    public interface IUpload
    {
        bool SettingDefinitions(IContext context, ISettings upload_settings);

        Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token);

        Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token);

        Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token);
    }
}
