/*
 * Project search dialog built on BaseSearch_Form that supplies only the search criteria and result
 * columns; the base form runs the search and shows the results.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.OAuth;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PriraTor.Connectors.FinancialEdgeNxt.Forms
{
    #region Project

    internal class ProjectSearch_Form : BaseSearch_Form
    {
        private System.ComponentModel.IContainer components;

        public ProjectSearch_Form()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new list is built on every get, holding a single string criterion on ProjectId.
        /// </summary>
        protected override IList<SearchField> SearchFields
        {
            get
            {
                return new List<SearchField>()
                    {
                        new SearchField("ProjectId", "Project ID", FieldDataTypes.String)
                    };
            }
        }

        /// <summary>
        /// Each entry pairs a result field name with a column caption. UiDefinedId is shown
        /// separately from the ProjectId key, alongside department, location and status.
        /// </summary>
        protected override IList<DisplayMember> DisplayMembers
        {
            get
            {
                return new List<DisplayMember>()
                    {
                        new DisplayMember("ProjectId", "Project ID"),
                        new DisplayMember("Description", "Description"),
                        new DisplayMember("UiDefinedId", "UI Project ID"),
                        new DisplayMember("Department", "Department"),
                        new DisplayMember("Location", "Location"),
                        new DisplayMember("Status", "Status")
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

    #endregion Project
}
