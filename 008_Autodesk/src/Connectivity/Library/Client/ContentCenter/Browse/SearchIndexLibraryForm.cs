/*
 * Dialog that reads a library's search-index settings from the content service, lets the user pick
 * a mode (off, all columns, or listed column ids), and writes the settings back as library
 * attributes. The constructor builds the controls, then Initialize loads the attributes.
 * Initialize records the loaded mode in m_oldGenerate and the loaded ids in m_oldColumns so that
 * btnOK_Click can tell whether anything changed. m_bInitialized stays false until Load, so
 * CheckedChanged events raised while loading mostly leave m_bChanged alone. EnableControls
 * recomputes which controls are enabled after each user action, and OK stays disabled until
 * something is marked changed.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.Resources;
using Connectivity.Library.Common.Windows;
using CCServerProxies.Content;
using CCServerProxies.Security;
using Connectivity.Library.Client.ContentCenter.Browse;
using CategoryAttribute = CCServerProxies.Content.CategoryAttribute;

#endregion

namespace Connectivity.Library.Client.ContentCenter.Browse;

/// <summary>
///     Dialog for the search index settings of a library.
/// </summary>
public class SearchIndexLibraryForm : Form
{
    #region Private variables

    /// <summary>
    /// Supplies AttachName, which identifies the library for both the read and the update calls.
    /// </summary>
    private LibInfo m_lib;
    private SecurityContext m_sc;
    /// <summary>
    /// Set by user edits; enables OK through EnableControls.
    /// </summary>
    private bool m_bChanged;
    /// <summary>
    /// False until the Load event, so events raised by Initialize or by the designer setup are not
    /// treated as user changes.
    /// </summary>
    private bool m_bInitialized;
    /// <summary>
    /// True when the library is read-only or does not support index generation; this disables every
    /// editing control and OK.
    /// </summary>
    private bool m_bIsReadOnly;
    private IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private Button m_btnHelp;
    private RadioButton radSearchindexOff;
    private RadioButton radBtnAllColumns;
    private RadioButton radBtnSpecifyCols;
    private DataGridView dataGridViewCols;
    private Button btnAddCol;
    private Button btnRemoveCol;
    private DataGridViewTextBoxColumn ColumnId;
    private ToolTip toolTip;
    private ResourceManagerUtil m_res = new ResourceManagerUtil();
    /// <summary>
    /// Ids loaded at open, joined with ';' across all chunks; compared against the grid on OK.
    /// </summary>
    private string m_oldColumns = string.Empty;
    /// <summary>
    /// Mode string as loaded: "0" off, "1" all columns, "2" listed columns.
    /// </summary>
    private string m_oldGenerate = string.Empty;

    #endregion


    /// <summary>
    /// InitializeComponent must run before Initialize, because Initialize fills controls it
    /// creates.
    /// </summary>
    public SearchIndexLibraryForm(SecurityContext sc, LibInfo lib)
    {
        InitializeComponent();
        m_lib = lib;
        m_sc = sc;
        Initialize();
    }

    #region private internal operations

    /// <summary>
    ///     Initialize the dialog form
    /// </summary>
    private void Initialize()
    {
        // Applies the host application's font to this form and all its controls.
        FontUtil.SetControlFont(this, InvAppWrapper.CurrentFont);
        radSearchindexOff.Focus();
        var oImageList = new ImageList();
        oImageList.Images.Add((Icon)m_res.GetObject("command.help"));
        m_btnHelp.Image = oImageList.Images[0];
        try
        {
            //获得原有属性
            var ccLib = ContentServiceMethods.GetLibraryInfo(m_sc, m_lib.AttachName);
            // Used when the generate attribute is absent, so a supported library with no setting
            // opens in "off" mode.
            var oriCreateLibSerachValue = "0";
            if (LibraryUtils.SupportsLibrarySearchIndexGeneration(ccLib.LibraryId.ToString()))
            {
                m_bIsReadOnly = ccLib.ReadOnly;
                var attrArray = ccLib.Attributes;
                // Attribute names are matched case-insensitively.
                var index = Array.FindIndex(attrArray, atr =>
                    string.Equals(atr.Name, "ExtSearchIdxGenerate", StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    oriCreateLibSerachValue = attrArray[index].Value;

                    //搜索索引列数，存储在ExtSearchIdxColsIndex属性中。
                    var nMaxColIndex = 0;
                    index = Array.FindIndex(attrArray, atr =>
                        string.Equals(atr.Name, "ExtSearchIdxColsIndex", StringComparison.OrdinalIgnoreCase));
                    if (index != -1)
                    {
                        // A non-numeric value throws FormatException, which falls to the final
                        // catch and shows the general failure text.
                        nMaxColIndex = int.Parse(attrArray[index].Value);
                    }

                    //搜索索引列内容，存储在ExtSearchIdxCols_XX中。
                    for (var i = 0; i <= nMaxColIndex; i++)
                    {
                        // Chunks are numbered from 0 up to and including the stored index; a
                        // missing chunk is skipped. Example: ExtSearchIdxColsIndex "1" reads
                        // ExtSearchIdxCols_0 and ExtSearchIdxCols_1.
                        index = Array.FindIndex(attrArray, atr => string.Equals(atr.Name,
                            string.Format("ExtSearchIdxCols_{0}", i), StringComparison.OrdinalIgnoreCase));
                        if (index != -1)
                        {
                            // Empty pieces are dropped, so "a;;b" yields rows a and b and
                            // m_oldColumns "a;b".
                            foreach (var id in attrArray[index].Value.Split(";", StringSplitOptions.None))
                            {
                                if (!string.IsNullOrEmpty(id))
                                {
                                    if (m_oldColumns.Length > 0)
                                    {
                                        m_oldColumns += ";";
                                    }

                                    m_oldColumns += id;
                                    dataGridViewCols.Rows.Add(new object[] { id });
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                oriCreateLibSerachValue = "1"; //库不支持创建索引，则默认是全部创建
                m_bIsReadOnly = true;
            }

            // A loaded value other than "0", "1" or "2" leaves no mode checked. Setting Checked
            // raises CheckedChanged; the all-columns handler clears the grid even before Load, so
            // the loaded rows only survive in "off" or "specify" mode.
            radSearchindexOff.Checked = oriCreateLibSerachValue == "0" ? true : false;
            radBtnAllColumns.Checked = oriCreateLibSerachValue == "1" ? true : false;
            radBtnSpecifyCols.Checked = oriCreateLibSerachValue == "2" ? true : false;
            m_oldGenerate = oriCreateLibSerachValue;

            // Tooltips come from this form's own resources, unlike the messages, which come from
            // m_res.
            var res = new ComponentResourceManager(typeof(SearchIndexLibraryForm));
            toolTip.SetToolTip(radSearchindexOff, res.GetString("Tooltip.radSearchindexOff"));
            toolTip.SetToolTip(radBtnSpecifyCols, res.GetString("Tooltip.radBtnSpecifyCols"));
            toolTip.SetToolTip(radBtnAllColumns, res.GetString("Tooltip.radBtnAllColumns"));
        }
        catch (ApplicationException ex)
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            string strMsg;
            // The inner exception's message is preferred when present, as it is likely closer to
            // the cause.
            if (ex.InnerException != null)
            {
                strMsg = m_res.GetString("Err.ReadLibSearchIndexFailed") + "\n\n" + ex.InnerException.Message;
            }
            else
            {
                strMsg = m_res.GetString("Err.ReadLibSearchIndexFailed") + "\n\n" + ex.Message;
            }

            MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (UnauthorizedAccessException ex)
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(m_res.GetString("Err.ReadLibSearchIndexFailed") + "\n\n" + ex.Message, strTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (System.IO.IOException ex)
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(m_res.GetString("Err.ReadLibSearchIndexFailed") + "\n\n" + ex.Message, strTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch
        {
            // Any other exception, including a parse failure, shows a generic reason; the dialog
            // still opens with whatever was loaded before the failure.
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(
                m_res.GetString("Err.ReadLibSearchIndexFailed") + "\n\n" + m_res.GetString("Text.GeneralFailReason"),
                strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Re-reads the library and builds a fresh attribute array that replaces the existing one. Only
    /// LibraryUpdateStatus is carried over, followed by the search-index attributes.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            var ccLib = ContentServiceMethods.GetLibraryInfo(m_sc, m_lib.AttachName);
            var attrArray = ccLib.Attributes;
            var list = new System.Collections.Generic.List<CategoryAttribute>();
            var index = Array.FindIndex(attrArray, atr =>
                string.Equals(atr.Name, "LibraryUpdateStatus", StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                list.Add(attrArray[index]);
            }

            System.Collections.Generic.List<string> colArray = new System.Collections.Generic.List<string>();
            var strCols = "";
            // A mode other than the loaded one is a change; the columns are checked below only for
            // "specify columns", so the loaded mode counts as changed unless it was "2".
            var bChanged = m_oldGenerate != "2";
            // Index of the chunk currently being filled; it is saved as ExtSearchIdxColsIndex.
            int chunkIndex = 0;
            // The grid is enabled only in "specify" mode on a writable library, so in the other
            // modes no columns are checked or written.
            if (dataGridViewCols.Enabled)
            {
                foreach (DataGridViewRow row in dataGridViewCols.Rows)
                {
                    string id = (string)row.Cells[0].Value;
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Any id not found in the loaded list marks a change.
                        if (!bChanged && Array.IndexOf(m_oldColumns.Split(';'), id) < 0)
                        {
                            bChanged = true;
                        }

                        int newLen = id.Length;
                        // Ids are packed into chunks of at most about 2000 characters; the
                        // separator is not counted. Example: a 1995-character chunk plus a
                        // 10-character id gives 2005, which exceeds 2000, so the chunk is flushed
                        // and chunkIndex becomes 1.
                        if (strCols.Length + newLen > 2000)
                        {
                            colArray.Add(strCols);
                            strCols = "";
                            chunkIndex++;
                        }

                        if (strCols.Length > 0)
                        {
                            strCols += ";";
                        }

                        strCols += id;
                    }
                }

                if (!bChanged)
                {
                    var oldArray = m_oldColumns.Split(";", StringSplitOptions.None);
                    // Compares the count of all rows, blank ones included, with the count of
                    // pieces from the loaded string. Example: loaded "a;b" and a grid holding only
                    // a gives 1 versus 2, so a change is recorded.
                    bChanged = !(dataGridViewCols.Rows.Count == oldArray.Length); // 列数改变了
                }

                // The last partial chunk is always appended, even when it is empty.
                colArray.Add(strCols);
                var newColArray = colArray.ToArray();
                // When neither the mode nor the list changed, an error is shown and the dialog stays
                // open without saving.
                if (bChanged == false || newColArray.Length == 0)
                {
                    var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
                    MessageBox.Show(m_res.GetString("Err.CreateLibSearchIndexExists"), strTitle, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }
            }

            var atrSearch = new CategoryAttribute();
            atrSearch.Name = "ExtSearchIdxGenerate";
            // Maps the checked mode back to "0", "1" or "2", matching Initialize.
            atrSearch.Value = radSearchindexOff.Checked ? "0" : (radBtnAllColumns.Checked ? "1" : "2");
            list.Add(atrSearch);

            var atrStatus = new CategoryAttribute();
            atrStatus.Name = "ExtSearchIdxUpdateStatus";
            // Written as "0" on every save.
            atrStatus.Value = "0";
            list.Add(atrStatus);

            var atrColCount = new CategoryAttribute();
            atrColCount.Name = "ExtSearchIdxColsIndex";
            // Stores the last chunk index, which matches the inclusive loop in Initialize. Outside
            // "specify" mode this is "0" and no ExtSearchIdxCols_ attributes are written.
            atrColCount.Value = chunkIndex.ToString();
            list.Add(atrColCount);

            // Starts at -1 so the first chunk is named ExtSearchIdxCols_0.
            int j = -1;
            foreach (var subString in colArray)
            {
                j++;
                var atrCols = new CategoryAttribute();
                atrCols.Name = string.Format("ExtSearchIdxCols_{0}", j);
                atrCols.Value = subString;
                list.Add(atrCols);
            }

            ccLib.Attributes = list.ToArray();
            ccLib.RevisionId = Guid.NewGuid(); // to allow refresh
            // The dialog closes with OK only after this call returns; a failure leaves it open
            // with an error.
            ContentServiceMethods.UpdateLibraryInfo(m_sc, m_lib.AttachName, ccLib);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (ApplicationException ex)
        {
            // Same error handling as Initialize, but with the save-failure message.
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            string strMsg;
            if (ex.InnerException != null)
            {
                strMsg = m_res.GetString("Err.CreateLibSearchIndexFailed") + "\n\n" + ex.InnerException.Message;
            }
            else
            {
                strMsg = m_res.GetString("Err.CreateLibSearchIndexFailed") + "\n\n" + ex.Message;
            }

            MessageBox.Show(strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (UnauthorizedAccessException ex)
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(m_res.GetString("Err.CreateLibSearchIndexFailed") + "\n\n" + ex.Message, strTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (System.IO.IOException ex)
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(m_res.GetString("Err.CreateLibSearchIndexFailed") + "\n\n" + ex.Message, strTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch
        {
            var strTitle = m_res.GetString("Title.CreateLibSearchIndex");
            MessageBox.Show(
                m_res.GetString("Err.CreateLibSearchIndexFailed") + "\n\n" + m_res.GetString("Text.GeneralFailReason"),
                strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Nothing is written; the service is only updated from btnOK_Click.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void m_btnHelp_Click(object sender, EventArgs e)
    {
        // Opens the help topic for this dialog.
        RegistryUtils.ShowHelpOfTheTopic("CC_SearchIndexSettings_Dialog.htm");
    }

    /// <summary>
    /// Controls are enabled first, then change tracking starts; OK therefore starts disabled.
    /// </summary>
    private void SearchIndexLibraryForm_Load(object sender, EventArgs e)
    {
        EnableControls();
        m_bInitialized = true;
    }

    /// <summary>
    /// Routes F1 to the help button and marks the event handled so it is not handled twice.
    /// </summary>
    private void SearchIndexLibraryForm_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
        if (hlpevent != null && !hlpevent.Handled)
        {
            m_btnHelp_Click(null, null);
            hlpevent.Handled = true;
        }
    }

    /// <summary>
    /// Leaving "off" mode is not relevant here; when this button changes after Load, the grid is
    /// emptied and a change is recorded.
    /// </summary>
    private void radSearchindexOff_CheckedChanged(object sender, EventArgs e)
    {
        if (!m_bInitialized)
        {
            return;
        }

        ClearColumns();
        m_bChanged = true;

        EnableControls();
    }

    /// <summary>
    /// Clears the grid even before Load, unlike the other handlers; only the change flag waits for
    /// initialization.
    /// </summary>
    private void radBtnAllColumns_CheckedChanged(object sender, EventArgs e)
    {
        ClearColumns();
        if (m_bInitialized)
        {
            m_bChanged = true;
        }

        EnableControls();
    }

    /// <summary>
    /// Keeps the rows; switching to this mode only enables the grid.
    /// </summary>
    private void radBtnSpecifyCols_CheckedChanged(object sender, EventArgs e)
    {
        if (m_bInitialized)
        {
            m_bChanged = true;
        }

        EnableControls();
    }

    private void btnAddCol_Click(object sender, EventArgs e)
    {
        // Adds a blank row for the user to fill. Blank ids are skipped when saving, but they still
        // count in the row-count comparison.
        dataGridViewCols.Rows.Add(new object[] { "" });
        if (m_bInitialized)
        {
            m_bChanged = true;
        }

        EnableControls();
    }

    private void btnRemoveCol_Click(object sender, EventArgs e)
    {
        // A new-row placeholder is skipped; the designer sets AllowUserToAddRows to false, so none
        // appears normally.
        foreach (DataGridViewRow row in dataGridViewCols.SelectedRows)
        {
            if (!row.IsNewRow)
            {
                dataGridViewCols.Rows.RemoveAt(row.Index);
            }
        }

        if (m_bInitialized)
        {
            m_bChanged = true;
        }

        EnableControls();
    }

    private void dataGridViewCols_SelectionChanged(object sender, EventArgs e)
    {
        EnableControls();
    }

    private void dataGridViewCols_CellEndEdit(object sender, EventArgs e)
    {
        // Marks a change without checking m_bInitialized, because edits can only happen after the
        // form is shown.
        m_bChanged = true;
        EnableControls();
    }

    /// <summary>
    /// After Load, leaves only the newly added row selected, so Remove acts on it.
    /// </summary>
    private void dataGridViewCols_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
    {
        if (!m_bInitialized)
        {
            return;
        }

        foreach (DataGridViewRow row in dataGridViewCols.Rows)
        {
            row.Selected = false;
        }

        dataGridViewCols.Rows[e.RowIndex].Selected = true;
    }

    private void dataGridViewCols_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
    {
        // Keeps Remove in step with the selection after rows disappear.
        btnRemoveCol.Enabled = dataGridViewCols.SelectedRows.Count > 0;
    }

    private void dataGridViewCols_RowEnter(object sender, DataGridViewCellEventArgs e)
    {
        // Highlights the current row's id cell; RowLeave resets it to the default colour.
        dataGridViewCols[0, e.RowIndex].Style.BackColor = System.Drawing.Color.Yellow;
    }

    private void dataGridViewCols_RowLeave(object sender, DataGridViewCellEventArgs e)
    {
        dataGridViewCols[0, e.RowIndex].Style.BackColor = System.Drawing.Color.Empty;
    }

    /// <summary>
    /// Mode buttons follow read-only; the grid and its Add and Remove buttons also need "specify"
    /// mode; OK needs a recorded change.
    /// </summary>
    private void EnableControls()
    {
        radSearchindexOff.Enabled = !m_bIsReadOnly;
        radBtnAllColumns.Enabled = !m_bIsReadOnly;
        radBtnSpecifyCols.Enabled = !m_bIsReadOnly;
        dataGridViewCols.Enabled = !m_bIsReadOnly && radBtnSpecifyCols.Checked;
        btnRemoveCol.Enabled = dataGridViewCols.SelectedRows.Count > 0 && dataGridViewCols.Enabled;
        btnAddCol.Enabled = dataGridViewCols.Enabled;
        btnOK.Enabled = !m_bIsReadOnly && m_bChanged;
    }

    private void ClearColumns()
    {
        // Removes the first row until none remain; each removal raises RowsRemoved.
        while (dataGridViewCols.Rows.Count > 0)
        {
            dataGridViewCols.Rows.Remove(dataGridViewCols.Rows[0]);
        }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        // Releases the tooltip and other components registered in the container.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Designer-built layout. Rows can only be added through the Add button, whole-row selection
    /// feeds SelectedRows for Remove, Enter maps to OK, and Escape maps to Cancel.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var resources = new ComponentResourceManager(typeof(SearchIndexLibraryForm));
        btnOK = new Button();
        btnCancel = new Button();
        m_btnHelp = new Button();
        radSearchindexOff = new RadioButton();
        radBtnAllColumns = new RadioButton();
        radBtnSpecifyCols = new RadioButton();
        dataGridViewCols = new DataGridView();
        ColumnId = new DataGridViewTextBoxColumn();
        btnAddCol = new Button();
        btnRemoveCol = new Button();
        toolTip = new ToolTip(components);
        ((ISupportInitialize)dataGridViewCols).BeginInit();
        SuspendLayout();
        //
        // btnOK
        //
        resources.ApplyResources(btnOK, "btnOK");
        btnOK.Name = "btnOK";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += btnOK_Click;
        //
        // btnCancel
        //
        resources.ApplyResources(btnCancel, "btnCancel");
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Name = "btnCancel";
        btnCancel.UseVisualStyleBackColor = true;
        btnCancel.Click += btnCancel_Click;
        //
        // m_btnHelp
        //
        resources.ApplyResources(m_btnHelp, "m_btnHelp");
        m_btnHelp.Name = "m_btnHelp";
        m_btnHelp.Click += m_btnHelp_Click;
        //
        // radSearchindexOff
        //
        resources.ApplyResources(radSearchindexOff, "radSearchindexOff");
        radSearchindexOff.Name = "radSearchindexOff";
        radSearchindexOff.UseVisualStyleBackColor = true;
        radSearchindexOff.CheckedChanged += radSearchindexOff_CheckedChanged;
        //
        // radBtnAllColumns
        //
        resources.ApplyResources(radBtnAllColumns, "radBtnAllColumns");
        radBtnAllColumns.Name = "radBtnAllColumns";
        radBtnAllColumns.TabStop = true;
        radBtnAllColumns.UseVisualStyleBackColor = true;
        radBtnAllColumns.CheckedChanged += radBtnAllColumns_CheckedChanged;
        //
        // radBtnSpecifyCols
        //
        resources.ApplyResources(radBtnSpecifyCols, "radBtnSpecifyCols");
        radBtnSpecifyCols.Name = "radBtnSpecifyCols";
        radBtnSpecifyCols.TabStop = true;
        radBtnSpecifyCols.UseVisualStyleBackColor = true;
        radBtnSpecifyCols.CheckedChanged += radBtnSpecifyCols_CheckedChanged;
        //
        // dataGridViewCols
        //
        dataGridViewCols.AllowUserToAddRows = false;
        dataGridViewCols.AllowUserToOrderColumns = true;
        dataGridViewCols.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dataGridViewCols.Columns.AddRange(new DataGridViewColumn[] { ColumnId });
        resources.ApplyResources(dataGridViewCols, "dataGridViewCols");
        dataGridViewCols.Name = "dataGridViewCols";
        dataGridViewCols.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dataGridViewCols.RowEnter += dataGridViewCols_RowEnter;
        dataGridViewCols.RowLeave += dataGridViewCols_RowLeave;
        dataGridViewCols.RowsAdded += dataGridViewCols_RowsAdded;
        dataGridViewCols.RowsRemoved += dataGridViewCols_RowsRemoved;
        dataGridViewCols.SelectionChanged += dataGridViewCols_SelectionChanged;
        dataGridViewCols.CellEndEdit += dataGridViewCols_CellEndEdit;
        //
        // ColumnId
        //
        resources.ApplyResources(ColumnId, "ColumnId");
        ColumnId.Name = "ColumnId";
        //
        // btnAddCol
        //
        resources.ApplyResources(btnAddCol, "btnAddCol");
        btnAddCol.Name = "btnAddCol";
        btnAddCol.UseVisualStyleBackColor = true;
        btnAddCol.Click += btnAddCol_Click;
        //
        // btnRemoveCol
        //
        resources.ApplyResources(btnRemoveCol, "btnRemoveCol");
        btnRemoveCol.Name = "btnRemoveCol";
        btnRemoveCol.UseVisualStyleBackColor = true;
        btnRemoveCol.Click += btnRemoveCol_Click;
        //
        // SearchIndexLibraryForm
        //
        AcceptButton = btnOK;
        resources.ApplyResources(this, "$this");
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = btnCancel;
        Controls.Add(btnRemoveCol);
        Controls.Add(btnAddCol);
        Controls.Add(dataGridViewCols);
        Controls.Add(radBtnSpecifyCols);
        Controls.Add(radBtnAllColumns);
        Controls.Add(radSearchindexOff);
        Controls.Add(m_btnHelp);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SearchIndexLibraryForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        Load += SearchIndexLibraryForm_Load;
        HelpRequested += SearchIndexLibraryForm_HelpRequested;
        ((ISupportInitialize)dataGridViewCols).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
