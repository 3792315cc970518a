using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
/// <summary>
/// JSON over the session's HTTP calls, for one part of the API; a failed status throws
/// <see cref="Blackbaud.SkyApi.HttpClientException"/> carrying it.
/// </summary>
public abstract class ApiClientBase : IApiClient, IDisposable {
	protected static readonly JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings {
		ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
		Converters = { new StringEnumConverter() },
		NullValueHandling = NullValueHandling.Ignore
	};

	private readonly string _apiPath;

	protected ApiClientBase(ISession session, string api_path) {
		Session = session;
		_apiPath = api_path;
	}

	public ISession Session { get; }

	/// <summary>The API's address, or the one the SKYAPI_BASE_URL environment variable names.</summary>
	public static Uri BaseAddress => new Uri(Environment.GetEnvironmentVariable("SKYAPI_BASE_URL") ?? "https://api.sky.blackbaud.com");

	protected Task<T> GetAsync<T>(string path, CancellationToken cancellation_token, params (string Name, object Value)[] query) {
		var query_text = string.Join("&", query.Where(q => q.Value != null).Select(q => q.Name + "=" + Uri.EscapeDataString(q.Value.ToString())));
		return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, Address(path + (query_text == "" ? "" : "?" + query_text))), cancellation_token);
	}

	protected Task<T> PostAsync<T>(string path, object body, CancellationToken cancellation_token) {
		var content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body, JSON_SETTINGS), Encoding.UTF8, "application/json");
		return SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, Address(path)) { Content = content }, cancellation_token);
	}

	private Uri Address(string path) => new Uri(BaseAddress, _apiPath + path);

	private async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellation_token) {
		using (request)
		using (var response = await Session.SendAsync(request, cancellation_token).ConfigureAwait(false)) {
			var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				throw new Blackbaud.SkyApi.HttpClientException((int)response.StatusCode, $"{request.Method} {request.RequestUri.AbsolutePath} failed with {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
			return JsonConvert.DeserializeObject<T>(text, JSON_SETTINGS);
		}
	}

	public void Dispose() {
	}
}
}
