/*
 * Tests two lookup actions against the API and the paging helper that list calls rely on. The
 * lookups run through ClientHost.GetFieldValues and check the display text, hidden values built
 * from HiddenValueFormat, and the user errors left on bad input. The paging test feeds GetAll a
 * local page source and records every offset and limit it asks for.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Client;
using Xunit;

namespace FinancialEdgeNxt.Tests
{
    /// <summary>Jobs 3 and 4, and the paging rule the lists rest on.</summary>
    [Collection("api")]
    public class LookupTests
    {
        [Fact]
        public void VendorInvoiceLookup_gives_the_vendors_invoices_with_that_number()
        {
            var host = new ClientHost();
            // Invoice number "inv-1001" matches INV-1001 regardless of case. The display is the
            // invoice id, and "{VendorId}/{Amount}" fills hidden with "1/250".
            var (result, display, hidden) = host.GetFieldValues("VendorInvoiceLookup", ("VendorId", "1"), ("InvoiceNumber", "inv-1001"), ("HiddenValueFormat", "{VendorId}/{Amount}"));
            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(new[] { "1" }, display);
            Assert.Equal(new[] { "1/250" }, hidden);

            Assert.Equal(ActionResult.Failure, host.GetFieldValues("VendorInvoiceLookup", ("VendorId", "Acme"), ("InvoiceNumber", "INV-1001")).Result);
            // The same host is reused, yet exactly one error is expected, so the successful lookup
            // above added none.
            Assert.Equal(new[] { "A valid Vendor ID is required to lookup invoices" }, host.Context.UserErrors);
        }

        [Fact]
        public void VendorDefaultBoxNumbersLookup_gives_the_vendors_box_numbers()
        {
            var host = new ClientHost();
            // Each entry reads "box - state - percent". SelectItem "2" keeps only the second item,
            // counting from 1.
            Assert.Equal(new[] { "7 - SC - 60", "1 - NY - 40" }, host.GetFieldValues("VendorDefaultBoxNumbersLookup", ("VendorId", "1")).Display);
            Assert.Equal(new[] { "1 - NY - 40" }, host.GetFieldValues("VendorDefaultBoxNumbersLookup", ("VendorId", "1"), ("SelectItem", "2")).Display);

            // A non-numeric vendor id gives ActionResult.Error here, not the Failure that the
            // browse actions return.
            Assert.Equal(ActionResult.Error, host.GetFieldValues("VendorDefaultBoxNumbersLookup", ("VendorId", "V1")).Result);
            Assert.Single(host.Context.UserErrors);
        }

        [Fact]
        public void GetAll_fetches_pages_until_the_count_is_reached_or_a_page_is_short()
        {
            var requests = new List<(int Offset, int Limit)>();
            // Serves items from offset up to limit of them, never past available, while reporting
            // total as the count. For example, offset 150, limit 50 and available 150 give an
            // empty page.
            PageResult<int> Page(int offset, int limit, int total, int available)
            {
                requests.Add((offset, limit));
                return new PageResult<int>(total, Enumerable.Range(offset, System.Math.Max(0, System.Math.Min(limit, available - offset))));
            }

            // With a total of 200 and the default page size of 100, two full pages reach the
            // count, so no third request is made.
            Assert.Equal(Enumerable.Range(0, 200), CollectionUtil.GetAll((o, l) => Page(o, l, 200, 200)));
            Assert.Equal(new[] { (0, 100), (100, 100) }, requests);

            requests.Clear();
            // The total is 1000 but only 150 items exist, with page size 50. Pages at 0, 50 and
            // 100 are full, the page at 150 is empty and stops the loop, leaving 150 items.
            Assert.Equal(150, CollectionUtil.GetAll((o, l) => Page(o, l, 1000, 150), 50).Count);
            Assert.Equal(new[] { 0, 50, 100, 150 }, requests.Select(r => r.Offset));
        }
    }
}
