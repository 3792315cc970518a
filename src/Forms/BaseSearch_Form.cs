/*
 * A modal pick-list dialog that subclasses specialise by supplying search fields, display columns
 * and an optional item filter. Callers open it through ShowDialog, which stores the search
 * delegate, refresh flag and initial results, then passes SetupForm to DialogHelper.ShowDialog as
 * a callback. Searches, started by the button or by Enter in the value box, call the stored
 * delegate with the chosen field name, the typed text and the max-results value, and bind the
 * returned sequence to the grid. OK is enabled only while exactly one row is selected and
 * CanSelectItem accepts it. ShowDialog then casts that row's bound item to the requested type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FinancialEdgeNxt.Forms
{
  internal abstract partial class BaseSearch_Form : Form
  {
    #region Constructor

    public BaseSearch_Form()
    {
      InitializeComponent();
    }

    #endregion
    #region Delegate

    /// <summary>
    /// When SearchFields is null, ExecuteSearch passes null for both search_field and filter_value,
    /// so implementations must accept that. max_results comes from the numeric box, whose range is
    /// 1 to 800 with a default of 200.
    /// </summary>
    public delegate IEnumerable<object> SearchDelegate( string search_field, string filter_value, int max_results );

    #endregion
    #region Nested Class

    /// <summary>
    /// Its Caption is what the combo box shows, because SetupForm sets DisplayMember to "Caption".
    /// Its Name is what ExecuteSearch passes to the search delegate.
    /// </summary>
    [System.Reflection.Obfuscation( Exclude = true )]
    protected class SearchField
    {
      #region Constructor

      public SearchField( string name, string caption, FieldDataTypes type )
      {
        Name = name;
        Caption = caption;
        DataType = type;
      }

      #endregion
      #region Public Properties

      public string Caption { get; }

      public string Name { get; }

      public FieldDataTypes DataType { get; }

      #endregion
    }

    /// <summary>
    /// This class is used to provide a field on the data type being returned.
    /// </summary>
    public class DisplayMember
    {
      #region Constructor

      public DisplayMember( string name, string caption )
      {
        Name = name;
        Caption = caption;
      }

      #endregion
      #region Public Properties

      public string Caption { get; }

      public string Name { get; }

      #endregion
    }

    #endregion
    #region Enumeration

    protected enum FieldDataTypes
    {
      String,
      Integer
    }

    #endregion
    #region Private Fields

    /// <summary>
    /// A delegate method for searching. The delegate takes in a search field value, 
    /// and a search filter value as input parameters and returns an enumerable list of objects 
    /// serving as the data source for the search list. 
    /// </summary>
    private SearchDelegate _searchHandler;

    /// <summary>
    /// Bound to the grid when the form is shown, but only if it contains at least one item.
    /// </summary>
    private IEnumerable<object> _initialSearchResults;
    private bool _allowRefresh;
    /// <summary>
    /// Set by the Refresh button and cleared after each search whose handler returns without
    /// throwing.
    /// </summary>
    private bool _refreshOnNextSearch;

    #endregion
    #region Protected Properties

    /// <summary>
    /// A property serving all valid search fields as the data source for SearchField_ComboBox
    /// </summary>
    protected abstract IList<SearchField> SearchFields { get; }

    /// <summary>
    /// A property serving all display members for the data columns in the List_DataGridView
    /// </summary>
    protected abstract IList<DisplayMember> DisplayMembers { get; }

    /// <summary>
    /// The designer hides the Add button. Setting this to true exposes it, and its clicks then go
    /// to OnAddButtonClick.
    /// </summary>
    protected bool ShowAddButton
    {
      get { return Add_Button.Visible; }

      set { Add_Button.Visible = value; }
    }

    /// <summary>
    /// Assigned in ShowDialog and used by every catch block for logging, so the logging paths
    /// depend on ShowDialog having run first.
    /// </summary>
    protected IContext Context { get; private set; }

    #endregion
    #region ShowDialog Method

    /// <summary>
    /// Display the search dialog
    /// </summary>
    /// <typeparam name="DataType"></typeparam>
    /// <param name="owner"></param>
    /// <param name="title"></param>
    /// <param name="search_handler">A function to be called when the search button is clicked</param>
    /// <param name="allow_refresh">True to allow the refresh button to show, False to disable it</param>
    /// <param name="initial_search_results">items to be displayed at <see cref="Form.Shown"/></param>
    /// <param name="selection">The selected item returned to the caller</param>
    /// <returns>The result of the dialog box selection (OK/Cancel)</returns>
    public DialogResult ShowDialog<DataType>( IContext context, ISetting form_position, IWin32Window owner, string title, SearchDelegate search_handler, 
                                              bool allow_refresh, IEnumerable<object> initial_search_results, out DataType selection )
        where DataType : class, new()
    {
      Text = title;

      Context = context;

      _searchHandler = search_handler;
      _allowRefresh = allow_refresh;
      _initialSearchResults = initial_search_results;
      // Cleared on each call so that a pending refresh from an earlier showing of the same
      // instance does not carry over.
      _refreshOnNextSearch = false;

      selection = null;

      DialogResult result = DialogHelper.ShowDialog( context, this, form_position, owner, WindowStartupLocation.CentreOwner, default, SetupForm );

      if ( result == DialogResult.OK )
      {
        // The OK button and the grid's Enter handler both require exactly one selected row, so
        // index 0 is the chosen item. The explicit cast throws if the bound item is not a
        // DataType.
        selection = ( DataType )List_DataGridView.SelectedRows[ 0 ].DataBoundItem;
      }

      return result;
    }

    #endregion ShowDialogMethod
    #region Private Methods

    /// <summary>
    /// Returns false after logging if any step throws. For example, an empty DisplayMembers list
    /// makes Columns[0] in the Sort call throw, which lands in the catch.
    /// </summary>
    private bool SetupForm()
    {
      try
      {
        if ( SearchFields != null )
        {
          SearchField_ComboBox.Items.Clear();

          SearchField_ComboBox.DisplayMember = "Caption";
          SearchField_ComboBox.DataSource = SearchFields;
        }
        else
        {
          // With no search fields, the field and value controls are hidden and searches run with
          // null arguments.
          SearchField_Label.Visible = false;
          SearchField_ComboBox.Visible = false;
          SearchValue_Label.Visible = false;
          SearchValue_TextBox.Visible = false;
        }

        Refresh_Button.Enabled = _allowRefresh;

        List_DataGridView.DataSource = null;
        // Turning off auto-generation means only the columns built below appear. Clearing the
        // columns also removes the designer's placeholder Column1 and Column2.
        List_DataGridView.AutoGenerateColumns = false;
        List_DataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        List_DataGridView.Columns.Clear();

        foreach ( DisplayMember mbr in DisplayMembers )
        {
          DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();

          column.Name = mbr.Caption;
          column.HeaderText = mbr.Caption;
          // Binds the column to the property of each row item whose name matches
          // DisplayMember.Name.
          column.DataPropertyName = mbr.Name;
          column.ReadOnly = true;

          List_DataGridView.Columns.Add( column );
        }

        List_DataGridView.Sort( List_DataGridView.Columns[ 0 ], ListSortDirection.Ascending );

        UpdateOKButton();

        return true;
      }
      catch ( Exception ex )
      {
        Context.LogException( LogLevel.High, ex );
        return false;
      }
    }

    private void Search_Button_Click( object sender, EventArgs e )
    {
      this.SetWaitCursor();
      ExecuteSearch();
      this.SetDefaultCursor();
    }

    /// <summary>
    /// The grid is unbound first, so a handler that throws leaves the grid empty. The finally block
    /// still refreshes the OK button's state.
    /// </summary>
    private void ExecuteSearch()
    {
      List_DataGridView.DataSource = null;

      try
      {
        // The designer limits Value to 1 to 800, so the conversion to int cannot overflow.
        int maxResults = ( int )MaxResults_NumericUpDown.Value;

        if ( SearchFields != null )
        {
          SearchField field = SearchField_ComboBox.SelectedItem as SearchField;

          List_DataGridView.DataSource = _searchHandler.Invoke(field.Name, SearchValue_TextBox.Text, maxResults);
        }
        else
        {
          List_DataGridView.DataSource = _searchHandler.Invoke(null, null, maxResults);
        }

        _refreshOnNextSearch = false;

        // Selecting the first row raises SelectionChanged, which updates the OK button. Moving
        // focus to the grid lets Enter confirm that row straight away.
        if (List_DataGridView.Rows.Count > 0)
        {
          Context.LogDebugMessage(LogLevel.Information, "Selecting first row");
          
          List_DataGridView.Rows[0].Selected = true;
          
          List_DataGridView.Focus();
        }
      }
      catch ( Exception ex )
      {
        Context.LogException( LogLevel.High, ex );
      }
      finally
      {
        UpdateOKButton();
      }
    }

    /// <summary>
    /// An override hook, checked both when enabling OK and when Enter is pressed in the grid.
    /// </summary>
    protected virtual bool CanSelectItem( object item )
    {
      return true;
    }

    private void UpdateOKButton()
    {
      // The && short-circuits, so SelectedRows[0] is read only when exactly one row is selected.
      OK_Button.Enabled = List_DataGridView.SelectedRows.Count == 1 && CanSelectItem( List_DataGridView.SelectedRows[ 0 ].DataBoundItem );
    }

    private void OK_Button_Click( object sender, EventArgs e )
    {
      DialogResult = DialogResult.OK;
      Close();
    }

    private void Cancel_Button_Click( object sender, EventArgs e )
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    private void List_DataGridView_SelectionChanged( object sender, EventArgs e )
    {
      UpdateOKButton();
    }

    private void SearchValue_TextBox_KeyPress( object sender, KeyPressEventArgs e )
    {
      // A KeyPress carrying the carriage-return character means the user pressed Enter.
      if ( e.KeyChar == '\r' )
      {
        this.SetWaitCursor();
        ExecuteSearch();
        this.SetDefaultCursor();
      }
    }

    private void BaseSearch_Form_Shown( object sender, EventArgs e )
    {
      // Count() enumerates the whole sequence. Non-empty initial results are shown without running
      // a search; otherwise focus goes to the search box.
      if ( _initialSearchResults != null && _initialSearchResults.Count() > 0 )
      {
        this.SetWaitCursor();
        List_DataGridView.DataSource = _initialSearchResults;
        this.SetDefaultCursor();
      }
      else
      {
        SearchValue_TextBox.Focus();
      }
    }

    private void List_DataGridView_KeyDown( object sender, KeyEventArgs e )
    {
      if ( e.KeyValue == ( int )Keys.Enter )
      {
        // Suppressing the key stops the grid's default Enter behaviour of moving to the next row,
        // so the row being confirmed is the one that was selected.
        e.SuppressKeyPress = true;

        if ( List_DataGridView.SelectedRows.Count == 1 && CanSelectItem( List_DataGridView.SelectedRows[ 0 ].DataBoundItem ) )
        {
          DialogResult = DialogResult.OK;
          Close();
        }
      }
    }

    private void Refresh_Button_Click( object sender, EventArgs e )
    {
      _refreshOnNextSearch = true;
    }

    private void Add_Button_Click( object sender, EventArgs e )
    {
      OnAddButtonClick();
    }

    protected virtual void OnAddButtonClick()
    {
    }

    /// <summary>
    /// Rebinds the grid to a new list holding the current items plus the given one, then selects
    /// the last row. For example, three rows become a list of four and row index 3 is selected. A
    /// null data source counts as empty, and a source that is not IEnumerable&lt;object&gt; fails
    /// the cast and is logged.
    /// </summary>
    protected void AppendSearchResultAndSelect( object search_result )
    {
      try
      {
        IEnumerable<object> items = ( IEnumerable<object> )List_DataGridView.DataSource ?? new List<object>();

        items = items.Concat( Enumerable.Repeat( search_result, 1 ) );

        List_DataGridView.DataSource = items.ToList();

        List_DataGridView.Rows[ items.Count() - 1 ].Selected = true;

        List_DataGridView.Focus();
      }
      catch ( Exception ex )
      {
        Context.LogException( LogLevel.High, ex );
      }
    }

    #endregion
  }
}
