/*
 * Account search dialog built on BaseSearch_Form that supplies only the search criteria and result
 * columns; the base form handles the searching and display.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.OAuth;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PriraTor.Connectors.FinancialEdgeNxt.Forms
{
    #region Account

    internal class AccountSearch_Form : BaseSearch_Form
    {
        private System.ComponentModel.IContainer components;

        public AccountSearch_Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new list is built on every get, holding one string criterion on AccountNumber.
        /// </summary>
        protected override IList<SearchField> SearchFields
        {
            get
            {
                return new List<SearchField>()
                    {
                        new SearchField("AccountNumber", "Account Number", FieldDataTypes.String)
                    };
            }
        }

        /// <summary>
        /// Each entry pairs a result field name with its column caption; columns appear in list
        /// order.
        /// </summary>
        protected override IList<DisplayMember> DisplayMembers
        {
            get
            {
                return new List<DisplayMember>()
                    {
                        new DisplayMember("AccountId", "Account ID"),
                        new DisplayMember("AccountNumber", "Account Number"),
                        new DisplayMember("Description", "Description")
                    };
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

    #endregion Account
}
