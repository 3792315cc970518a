/*
 * Vendor search dialog that, unlike the plain search forms, can also create a vendor. ShowDialog
 * stores the accounts payable client and turns on the add button before handing off to the base
 * dialog. The add handler then uses that client to create the vendor through AddVendor_Form and
 * insert it into the results. Adding therefore works only when the dialog is opened through this
 * overload, because OnAddButtonClick reads the stored client.
 */
using Blackbaud.SkyApi.AccountsPayable;
using PriraTor.Connectors.FinancialEdgeNxt.SkyApi;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.OAuth;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PriraTor.Connectors.FinancialEdgeNxt.Forms
{
    #region Vendor

    internal class VendorSearch_Form : BaseSearch_Form
    {
        private AccountsPayableClient _accountsPayableApi;

        private System.ComponentModel.IContainer components;

        public VendorSearch_Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen row comes back through selection as a VendorSummary, and the base generic
        /// ShowDialog runs the search loop.
        /// </summary>
        public DialogResult ShowDialog(IContext context, AccountsPayableClient accounts_payable_api, ISetting form_position,
            IWin32Window owner, string title, SearchDelegate search_handler, bool allow_refresh,
            IEnumerable<object> initial_search_results, out VendorSummary selection)
        {
            _accountsPayableApi = accounts_payable_api;
            ShowAddButton = true;
            return ShowDialog<VendorSummary>(context, form_position, owner, title, search_handler, allow_refresh, initial_search_results, out selection);
        }

        protected override IList<SearchField> SearchFields
        {
            get
            {
                return new List<SearchField>()
                    {
                        new SearchField("VendorName", "Vendor Name", FieldDataTypes.String)
                    };
            }
        }

        protected override IList<DisplayMember> DisplayMembers
        {
            get
            {
                return new List<DisplayMember>()
                    {
                        new DisplayMember("VendorName", "Name"),
                        new DisplayMember("CustomerNumber", "Customer Number"),
                        new DisplayMember("UiDefinedId", "Vendor ID"),
                        new DisplayMember("BalanceDue", "Balance Due")
                    };
            }
        }

        /// <summary>
        /// Shows a wait cursor and disables the form while the add dialog and the follow-up lookups
        /// run. The finally block restores both even when a lookup throws, and errors are only
        /// logged.
        /// </summary>
        protected override void OnAddButtonClick()
        {
            UseWaitCursor = true;
            Enabled = false;

            try
            {
                using (AddVendor_Form dlg = new AddVendor_Form())
                {
                    if (dlg.ShowDialog(Context, _accountsPayableApi, this, out int vendor_id) == DialogResult.OK)
                    {
                        Context.LogDebugMessage(Sdk.Core.LogLevel.DebugLevel_3, $"Getting vendor summary by id: {vendor_id}");
                        {
                            // The add dialog returns only an ID, but the result grid holds
                            // VendorSummary rows. So the vendor detail is fetched first, then a
                            // one-row list search by name and UI-defined ID finds the matching
                            // summary.
                            var vendor_detail = _accountsPayableApi.GetVendorAsync(vendor_id).GetAwaiter().GetResult();
                            var result = _accountsPayableApi.ListVendorsAsync(top: 1, searchtext: vendor_detail.VendorName, uiDefinedId: vendor_detail.UiDefinedId).GetAwaiter().GetResult();
                            // If that search finds nothing, the new vendor is simply not added to
                            // the results.
                            if (result.Count > 0)
                            {
                                AppendSearchResultAndSelect(result.Value[0]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.LogException(Sdk.Core.LogLevel.NormalLevel_1, ex);
            }
            finally
            {
                UseWaitCursor = false;
                Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "SupplierSearch_Form";
        }
    }

    #endregion Vendor
}
