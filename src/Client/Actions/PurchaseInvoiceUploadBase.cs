/*
 * Builds and uploads purchase invoice attachments through the accounts payable API.
 * GetAttachmentBuiltinUploadFields declares four attachment fields, and
 * BrowseAttachmentStaticFields lets the user pick values for two of them from lists.
 * PostAttachmentAsync reads the filled fields back by the same names to build and send one
 * attachment for an invoice record. Media types come through GetAttachmentMediaTypesCachedAsync,
 * which stores the first server result in the client session cache under "MediaTypes" so later
 * lookups skip the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Client.Actions
{
	internal abstract class PurchaseInvoiceUploadBase : Shared.Actions.PurchaseInvoiceUploadSharedBase
	{
		/// <summary>
		/// Used to create accounts payable API clients; set once by the constructor.
		/// </summary>
		protected readonly Connector _connector;

		public PurchaseInvoiceUploadBase(Connector connector)
		{
			_connector = connector;
		}

		/// <summary>
		/// Adds no upload settings and reports success; derived classes may override it.
		/// </summary>
		public virtual bool SettingDefinitions(IContext context, ISettings upload_settings)
		{
			return true;
		}

		/// <summary>
		/// Handles the browse button for the Type and Media Type fields. field_value is replaced
		/// only when the user confirms a choice, and then Success is returned; a cancelled choice,
		/// or any other field name, leaves field_value unchanged and returns the enum's default
		/// value.
		/// </summary>
		public ActionResult BrowseAttachmentStaticFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
		{
			switch (field_name)
			{
				case "Type":
					if (context.FormTools.ShowChooseFromListForm("Attachment Types", "", new[] { LINK_ATTACHMENT_TYPE, PHYSICAL_ATTACHMENT_TYPE }, field_value, out string chosen_type, null, context.OwnerWindow) != ActionResult.Success)
						break;
					field_value = chosen_type;
					return ActionResult.Success;
				case "Media Type":
					// Blocks on the async lookup; the chooser lists media type names sorted by
					// Value.
					var media_types = GetAttachmentMediaTypesCachedAsync(context, connection_settings).GetAwaiter().GetResult().OrderBy(i => i.Value).Select(i => i.Value).ToList();
					if (context.FormTools.ShowChooseFromListForm("Media Types", "", media_types, field_value, out string chosen_media_type, null, context.OwnerWindow) == ActionResult.Success)
					{
						field_value = chosen_media_type;
						return ActionResult.Success;
					}
					break;
			}

			return default(ActionResult);
		}

		public void GetAttachmentBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
		{
			// These field names must stay in step with the string cases in
			// BrowseAttachmentStaticFields and PostAttachmentAsync, which find the fields by name.
			upload_field_set.AddField("Name", "", false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.NotRequired,false);
			upload_field_set.AddField("Type", "", false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField("Link URL", "", false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.NotRequired, false);
			// Media Type holds the media type's name, as the chooser lists it; PostAttachmentAsync
			// assigns it straight to attachment.MediaType.
			upload_field_set.AddField("Media Type", "", false, STRING_FIELD_TYPES, STRING, 0, 0, ValueRequiredTypes.NotRequired, true);
		}

		/// <summary>
		/// Fetches attachment media types from the server, or the cache.
		/// This method is cached as we use it in the static/dynamic lookup as well as upload loop
		/// </summary>
		private async Task<IEnumerable<Blackbaud.SkyApi.AccountsPayable.MediaType>> GetAttachmentMediaTypesCachedAsync(IContext context, ISettings connection_settings)
		{
			context.LogDebugMessage(LogLevel.Debug_2, "Getting attachment media types");

			// Create AccountsPayableClient api wrapper class
			using (var client = _connector.CreateAccountsPayableClient(context, connection_settings))
			{
				// If Media Types are in cache then return that
				if (client.Session.Cache.Contains("MediaTypes"))
				{
					context.LogDebugMessage(LogLevel.Debug_3, "Fetching from cache");
					return client.Session.Cache.GetItems<Blackbaud.SkyApi.AccountsPayable.MediaType>("MediaTypes");
				}

				// Otherwise fetch from server
				context.LogDebugMessage(LogLevel.Debug_3,"Fetching results from server");
				// Reached only when the cache has no "MediaTypes" entry; the fetched Results are
				// both cached and returned.
				var media_types = (await client.ListAccountsPayableMediaTypesAsync().ConfigureAwait(false)).Results;
				client.Session.Cache.Add("MediaTypes", new MemoryCache<Blackbaud.SkyApi.AccountsPayable.MediaType>
				{
					CacheLifetime = TimeSpan.Zero,
					Items = media_types
				});

				return media_types;
			}
		}

		/// <summary>
		/// Builds one attachment for invoice record_id from the mapped fields and uploads it. Type
		/// is resolved before the field loop so the Link URL case can test it whatever order the
		/// fields arrive in; the URL is kept only for link attachments, and file details and
		/// content only for file attachments.
		/// </summary>
		protected async Task PostAttachmentAsync(ILogger context, SkyApi.AccountsPayableClient client, IFieldSet attachment_fields, FileInfo document, string mime_type, int record_id)
		{
			context.LogDebugMessage(LogLevel.Debug_2, $"Processing '{attachment_fields.Name}'");
			var attachment = new Blackbaud.SkyApi.AccountsPayable.Attachment
			{
				ParentId = record_id,
				Type = AttachmentTypeFromName(attachment_fields.Fields["Type"].Value)
			};
			context.LogDebugMessage(LogLevel.Debug_2, $"Attachment Type = {attachment.Type}");

			// Set up the attachment payload body
			foreach (var target_field in attachment_fields.Fields)
			{
				context.LogDebugMessage(LogLevel.Debug_2, $"{target_field.Name} = '{target_field.Value}'");
				switch (target_field.Name)
				{
					case "Name":
						attachment.Name = target_field.Value;
						break;
					case "Media Type":
						attachment.MediaType = target_field.Value;
						break;
					case "Link URL":
						if (attachment.Type == Blackbaud.SkyApi.AccountsPayable.AttachmentType.Link) attachment.Url = target_field.Value;
						break;
				}
			}

			// Stays null for link attachments, so no content stream is sent; a using block on a
			// null reference disposes nothing.
			Stream attachmentStream = null;

			if (attachment.Type == Blackbaud.SkyApi.AccountsPayable.AttachmentType.File)
			{
				// ContentLength is converted to int, so a file larger than int.MaxValue bytes
				// makes Convert.ToInt32 throw OverflowException before any upload.
				attachment.File = new Blackbaud.SkyApi.AccountsPayable.AttachmentFileInfo
				{
					FileName = document.Name,
					ContentType = mime_type,
					ContentLength = Convert.ToInt32(document.Length)
				};
				attachmentStream = document.OpenRead();
			}

			using (attachmentStream)
			{
				context.LogDebugMessage(LogLevel.Debug_2, $"Uploading attachment to invoice record number {record_id}");
				// The stream is disposed after the awaited upload completes, whether it succeeds
				// or throws.
				var response = await client.CreateInvoiceAttachmentAsync(attachment, attachmentStream).ConfigureAwait(false);
				context.LogDebugMessage(LogLevel.Debug_2, $"Attachment upload successful: Id={response.RecordId}");
			}
		}
	}
}
