using System.Threading;
using System.Threading.Tasks;
using Blackbaud.SkyApi;
using Blackbaud.SkyApi.GeneralLedger;

namespace PriraTor.Connectors.FinancialEdgeNxt.SkyApi
{
/// <summary>
/// The general ledger part of the API: accounts and projects.
/// </summary>
public class GeneralLedgerClient : ApiClientBase {
	private GeneralLedgerClient(ISession session) : base(session, "generalledger/v1/") {
	}

	public static GeneralLedgerClient CreateFromSession(ISession session) => new GeneralLedgerClient(session);

	public Task<ListResult<Account>> ListAccountsAsync(string searchText = null, int? limit = null, CancellationToken cancellation_token = default)
		=> GetAsync<ListResult<Account>>("accounts", cancellation_token, ("search_text", searchText), ("limit", limit));

	public Task<ListResult<Project>> ListProjectsAsync(string searchText = null, int? limit = null, CancellationToken cancellation_token = default)
		=> GetAsync<ListResult<Project>>("projects", cancellation_token, ("search_text", searchText), ("limit", limit));
}
}
