/*
 * Windows Forms screen for keeping print designs per document type, each pairing an SQL text with
 * a DevExpress report layout held as a Base64 string. Designs are stored and read through
 * PrintDesignRepository on the design connection, while every query runs through ReportRunner on
 * the data connection. Listing fills the grid for the typed document type and copies a row into
 * the detail fields. The isLoading, isDirty and isSaving flags make sure that filling those fields
 * is not counted as an edit, and that unsaved SQL or name edits prompt before the grid moves to
 * another row. Saving writes the detail fields under the typed type and name, removes the row
 * under the old key if the key changed, and reloads the grid with the saved design selected again.
 * The designer and SQL test run the SQL box text, while preview and print run the selected row's
 * stored SQL and layout, all with the parameter boxes collected into one PrintParameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using EllaTro.Core.Classes;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraReports;

namespace EllaTro.Core.Forms
{
    public partial class FrmPrintDesignManager : Form
    {
        /// <summary>
        /// Control fields that InitializeComponent creates, places and wires to the handlers below.
        /// </summary>
        private Panel pnlTop;
        private Label lblBelgeTipi;
        private TextBox txtBelgeTipi;
        private Button btnListele;
        private Button btnYeni;
        private Button btnKaydet;
        private Button btnSil;
        private Button btnImport;
        private Button btnExport;
        private Button btnTasarimAc;
        private Button btnPreview;
        private Button btnTestSql;
        private Button btnPrint;
        private SplitContainer splitContainer1;
        private DataGridView dgvDesigns;
        private DataGridViewTextBoxColumn colDesignName;
        private DataGridViewCheckBoxColumn colDefault;
        private DataGridViewTextBoxColumn colUpdatedOn;
        private GroupBox grpDetail;
        private Label lblSql;
        private TextBox txtSql;
        private Label lblDesignName;
        private TextBox txtDesignName;
        private CheckBox chkDefault;
        private DateTimePicker dtUpdatedOn;
        private Label lblUpdated;
        private DateTimePicker dtDate2;
        private DateTimePicker dtDate1;
        private Label lblDate2;
        private Label lblDate1;
        private Label lblParam5;
        private Label lblParam4;
        private Label lblParam3;
        private Label lblParam2;
        private Label lblParam1;
        private TextBox txtParam5;
        private TextBox txtParam4;
        private TextBox txtParam3;
        private TextBox txtParam2;
        private TextBox txtParam1;
        private Label lblParamInfo;
        private TextBox txtDepoNo;
        private Label lblDepoNo;
        private TextBox txtCode;
        private TextBox txtId;
        private Label lblCode;
        private Label lblId;

        /// <summary>
        /// Connection the designs themselves are read from and written to, through the repository
        /// and the import/export service.
        /// </summary>
        private readonly SqlConnection designConnection;
        /// <summary>
        /// Connection the report queries run on; it is ErpConn when set, otherwise the same
        /// connection as designConnection.
        /// </summary>
        private readonly SqlConnection dataConnection;
        private readonly PrintDesignRepository repository;
        private readonly ImportExportService importExportService;
        private readonly ReportRunner reportRunner;
        /// <summary>
        /// Design whose values are in the detail fields; null after ClearDetail, which makes the
        /// next save a new design with no old key to delete.
        /// </summary>
        private PrintDesign currentDesign;
        /// <summary>
        /// Layout of the shown design; an empty string means there is no layout yet, and the
        /// designer then opens a blank report.
        /// </summary>
        private string currentLayoutBase64 = string.Empty;
        /// <summary>
        /// True while FillDetail or ClearDetail writes the fields, so the TextChanged handlers
        /// don't mark those writes as user edits.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Set by edits to the SQL or design name text, cleared by loading, clearing, saving, or
        /// answering No at the switch prompt.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// True while SaveCurrentDesign runs, so the SelectionChanged events raised by its grid
        /// reload pass CheckDirtyBeforeSwitch without a prompt.
        /// </summary>
        private bool isSaving = false;
        /// <summary>
        /// Type and name the shown design was stored under, compared on save to find out whether
        /// the key changed.
        /// </summary>
        private string originalBelgeTipi = string.Empty;
        private string originalDesignName = string.Empty;
        /// <summary>
        /// Starts as an empty instance so Load works even when SetInitialParameters is never
        /// called.
        /// </summary>
        private PrintParameters initialParameters = new PrintParameters();

        /// <summary>
        /// If the design connection is missing, the form shows an error and closes before any
        /// repository or service is built.
        /// </summary>
        public FrmPrintDesignManager()
        {
            InitializeComponent();
            designConnection = EllaTroMain.Conn;
            dataConnection = EllaTroMain.ErpConn ?? EllaTroMain.Conn;

            if (designConnection == null)
            {
                MessageBox.Show("EllaTroMain.Conn set edilmedi. Lütfen SqlConnection atayın.", "Bağlantı Hatası",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            if (dataConnection == null)
            {
                MessageBox.Show("EllaTroMain.ErpConn set edilmedi. Lütfen ERP SqlConnection atayın.", "Bağlantı Hatası",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            // Runs before the repository and services are created over the design connection.
            EllaTroMain.EnsureDesignTableExists();
            repository = new PrintDesignRepository(designConnection);
            importExportService = new ImportExportService(designConnection);
            reportRunner = new ReportRunner(dataConnection);
        }

        /// <summary>
        /// Meant to be called before the form is shown; a preset type makes Load list the designs
        /// at once. Null becomes an empty box.
        /// </summary>
        public void SetBelgeTipi(string belgeTipi)
        {
            txtBelgeTipi.Text = belgeTipi ?? string.Empty;
        }

        /// <summary>
        /// Read by Load, so values given after the form has loaded don't reach the parameter boxes.
        /// Null is replaced by an empty instance.
        /// </summary>
        public void SetInitialParameters(PrintParameters parameters)
        {
            initialParameters = parameters ?? new PrintParameters();
        }

        /// <summary>
        /// Parameter boxes are filled first, so they already hold the caller's values when the
        /// first design is listed.
        /// </summary>
        private void FrmPrintDesignManager_Load(object sender, EventArgs e)
        {
            ApplyInitialParameters();
            if (!string.IsNullOrWhiteSpace(txtBelgeTipi.Text))
            {
                LoadDesigns();
            }
            else
            {
                txtBelgeTipi.Focus();
            }
        }

        private void btnListele_Click(object sender, EventArgs e)
        {
            LoadDesigns();
        }

        /// <summary>
        /// Lists the designs for the trimmed type box text and shows the first one in the detail
        /// fields, or clears the fields when the list is empty.
        /// </summary>
        private void LoadDesigns()
        {
            string belgeTipi = txtBelgeTipi.Text.Trim();
            if (string.IsNullOrWhiteSpace(belgeTipi))
            {
                MessageBox.Show("Belge tipi giriniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var designs = repository.GetDesigns(belgeTipi);
            // Only the three designer columns show, bound through their DataPropertyName values
            // DesignName, IsDefault and UpdatedOn.
            dgvDesigns.AutoGenerateColumns = false;
            dgvDesigns.DataSource = designs;

            if (designs.Count > 0)
            {
                dgvDesigns.ClearSelection();
                dgvDesigns.Rows[0].Selected = true;
                // The first design is filled in directly, whatever SelectionChanged did while the
                // data source was being set.
                FillDetail(designs[0]);
            }
            else
            {
                ClearDetail();
            }
        }

        /// <summary>
        /// If the user cancels the unsaved-changes prompt, the grid is moved back to the design
        /// still shown in the detail fields once the click is done, without asking again.
        /// </summary>
        private void dgvDesigns_SelectionChanged(object sender, EventArgs e)
        {
            // An empty grid has no current row, so no prompt and no fill happen.
            var item = dgvDesigns.CurrentRow?.DataBoundItem as PrintDesign;
            if (item != null)
            {
                if (!CheckDirtyBeforeSwitch())
                {
                    // One click can raise SelectionChanged more than once, and so does moving
                    // back, so the handler stays detached until the grid is back.
                    dgvDesigns.SelectionChanged -= dgvDesigns_SelectionChanged;
                    BeginInvoke((Action)(() =>
                    {
                        ReselectCurrentDesign();
                        dgvDesigns.SelectionChanged += dgvDesigns_SelectionChanged;
                    }));
                    return;
                }
                // Reached when nothing was unsaved, the user answered No, or the save succeeded;
                // in each case the clicked design replaces the fields.
                FillDetail(item);
            }
        }

        /// <summary>
        /// Copies a design into the detail fields and takes it as the current design, leaving it
        /// marked as unedited.
        /// </summary>
        private void FillDetail(PrintDesign design)
        {
            isLoading = true;
            txtDesignName.Text = design.DesignName;
            chkDefault.Checked = design.IsDefault;
            txtSql.Text = design.SqlText;
            currentLayoutBase64 = design.LayoutBase64;
            // DateTimePicker can't hold DateTime.MinValue, so a design without an update time
            // shows the current time instead.
            dtUpdatedOn.Value = design.UpdatedOn == DateTime.MinValue ? DateTime.Now : design.UpdatedOn;
            currentDesign = design;
            // Remembers the stored key, so SaveCurrentDesign can delete this row if the user saves
            // it under another type or name.
            originalBelgeTipi = design.BelgeTipi;
            originalDesignName = design.DesignName;
            isDirty = false;
            isLoading = false;
        }

        /// <summary>
        /// Empties the detail fields for a new design; with currentDesign null, the next save
        /// deletes nothing.
        /// </summary>
        private void ClearDetail()
        {
            isLoading = true;
            txtDesignName.Text = string.Empty;
            chkDefault.Checked = false;
            txtSql.Text = string.Empty;
            currentLayoutBase64 = string.Empty;
            dtUpdatedOn.Value = DateTime.Now;
            currentDesign = null;
            originalBelgeTipi = string.Empty;
            originalDesignName = string.Empty;
            isDirty = false;
            isLoading = false;
        }

        /// <summary>
        /// The grid selection stays as it was; only the detail fields are emptied, and Save then
        /// creates a new design from what is typed.
        /// </summary>
        private void btnYeni_Click(object sender, EventArgs e)
        {
            ClearDetail();
            txtDesignName.Focus();
        }

        /// <summary>
        /// Opens the stored layout, or a blank report, bound to the current SQL box text and
        /// parameters. When the designer closes, the serialized layout is compared with the one it
        /// opened with, so added parameters alone are no edit, and the user is asked before it is
        /// saved.
        /// </summary>
        private void btnTasarimAc_Click(object sender, EventArgs e)
        {
            XtraReport report;
            if (!string.IsNullOrWhiteSpace(currentLayoutBase64))
            {
                try
                {
                    // If the stored layout can't be read, the method stops before the designer
                    // opens, and no report exists yet that needs disposing.
                    report = LayoutSerializer.FromBase64(currentLayoutBase64);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Tasarım yüklenemedi: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                report = new XtraReport();
            }

            // The report is disposed when the designer closes, and also on the early return after
            // a failed query.
            using (report)
            {
                var originalUseWait = UseWaitCursor;
                var originalCursor = Cursor.Current;
                try
                {
                    UseWaitCursor = true;
                    Cursor.Current = Cursors.WaitCursor;
                    // Lets the wait cursor show before the query blocks the UI thread.
                    Application.DoEvents();
                    // Parameters must exist before BindReportData, because SetReportParameter
                    // skips any name the report doesn't have.
                    EnsureReportParameters(report);
                    // Runs the SQL box text, not the stored SQL, so unsaved edits show in the
                    // designer's preview.
                    BindReportData(report);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("SQL çalıştırılamadı: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                finally
                {
                    UseWaitCursor = originalUseWait;
                    Cursor.Current = originalCursor;
                }
                try
                {
                    string before;
                    string after;
                    string opened;
                    using (var designForm = new XRDesignFormEx())
                    {
                        designForm.OpenReport(report);
                        // Snapshot taken after parameters and data were applied, so only changes
                        // made inside the designer make the two strings differ.
                        opened = LayoutSerializer.ToBase64(report);
                        designForm.ShowDialog(this);
                        after = LayoutSerializer.ToBase64(report);
                    }
                    // The designer never changes currentLayoutBase64, so this is the layout as it
                    // was before the designer opened.
                    before = currentLayoutBase64;
                    if (!string.Equals(opened, after, StringComparison.Ordinal))
                    {
                        var result = MessageBox.Show("Tasarımı değiştirdiniz, kaydetmek ister misiniz?", "Tasarım Kaydet",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            // SaveLayoutToDatabase reads currentLayoutBase64, so the new layout
                            // has to be stored here first.
                            currentLayoutBase64 = after;
                            SaveLayoutToDatabase();
                        }
                        else
                        {
                            currentLayoutBase64 = before;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Serialization failures and save errors that reach this point both end here.
                    MessageBox.Show("Tasarım kaydedilirken hata oluştu: " + ex.Message, "Hata",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Saves the detail fields as a design under the typed document type and name, then reloads
        /// the grid and confirms with a message.
        /// </summary>
        private void btnKaydet_Click(object sender, EventArgs e)
        {
            string belgeTipi = txtBelgeTipi.Text.Trim();
            string designName = txtDesignName.Text.Trim();

            if (string.IsNullOrWhiteSpace(belgeTipi) || string.IsNullOrWhiteSpace(designName))
            {
                MessageBox.Show("Belge tipi ve tasarım adı zorunludur.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var design = new PrintDesign
            {
                BelgeTipi = belgeTipi,
                DesignName = designName,
                IsDefault = chkDefault.Checked,
                SqlText = txtSql.Text,
                LayoutBase64 = currentLayoutBase64,
                UpdatedOn = DateTime.Now,
                CreatedOn = DateTime.Now
            };

            try
            {
                // Passing the built design means SaveCurrentDesign uses it instead of building its
                // own; reload keeps the saved design selected.
                SaveCurrentDesign(design, true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kaydetme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes the design of the current grid row by its stored key, not by what is typed in
        /// the detail fields.
        /// </summary>
        private void btnSil_Click(object sender, EventArgs e)
        {
            var design = dgvDesigns.CurrentRow?.DataBoundItem as PrintDesign;
            if (design == null) return;
            var result = MessageBox.Show("Seçili tasarım silinsin mi?", "Onay", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes) return;

            try
            {
                repository.Delete(design.BelgeTipi, design.DesignName);
                // The reload lists the type box text again and selects its first row, or clears
                // the fields when none are left.
                LoadDesigns();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Silme sırasında hata: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exports the selected row as stored, so unsaved edits in the detail fields are not
        /// included.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            var belgeTipi = txtBelgeTipi.Text.Trim();
            if (string.IsNullOrWhiteSpace(belgeTipi))
            {
                MessageBox.Show("Belge tipi giriniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var selected = GetSelectedDesign();
            if (selected == null)
            {
                MessageBox.Show("Export için bir tasarım seçiniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The file name joins the type and design name, for example type SIP and name Standart
            // give SIP_Standart.json; a blank name gives SIP_tasarim.json.
            var tasarimAdi = string.IsNullOrWhiteSpace(selected.DesignName) ? "tasarim" : selected.DesignName.Trim();
            using (var dialog = new SaveFileDialog
            {
                Filter = "JSON Dosyası (*.json)|*.json",
                FileName = $"{belgeTipi}_{tasarimAdi}.json"
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                try
                {
                    // The service takes a list; one design is sent, wrapped in a one-item list.
                    var singleList = new List<PrintDesign> { selected };
                    importExportService.ExportToFile(singleList, dialog.FileName);
                    MessageBox.Show("Export tamamlandı.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Export hatası: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// When a type is entered, each imported design with another type asks whether to take the
        /// entered type. With no type entered, designs keep their own. ImportFromFile asks both
        /// questions and saves each design once.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog
            {
                Filter = "JSON Dosyası (*.json)|*.json"                
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;

                try
                {
                    // The type box text, possibly empty, is the type offered to imported designs
                    // whose own type differs.
                    var items = importExportService.ImportFromFile(dialog.FileName, txtBelgeTipi.Text.Trim());
                    // The grid is reloaded only if something was imported; the message shows
                    // either way.
                    if (items.Count > 0)
                    {
                        LoadDesigns();
                    }
                    MessageBox.Show("Import tamamlandı.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Import hatası: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Previews the selected row with its stored SQL and layout; unsaved edits in the SQL box
        /// are not used.
        /// </summary>
        private void btnPreview_Click(object sender, EventArgs e)
        {
            var design = GetSelectedDesign();
            if (design == null)
            {
                MessageBox.Show("Önizleme için tasarım seçiniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Without a stored layout there is nothing to bind the data to, so preview is refused.
            if (string.IsNullOrWhiteSpace(design.LayoutBase64))
            {
                MessageBox.Show("Yazdırma tasarımı tanımlanmamış!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var parameters = CollectParameters();
            try
            {
                var ds = reportRunner.ExecuteQuery(design.SqlText, parameters);
                // Both the report and the print tool are disposed once the preview dialog closes.
                using (var report = reportRunner.BuildReport(design, ds, parameters))
                {
                    using (var tool = new DevExpress.XtraReports.UI.ReportPrintTool(report, false))
                    {
                        tool.ShowRibbonPreviewDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Önizleme hatası: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prints the selected row with its stored SQL and layout, using the current parameter
        /// boxes.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            var design = GetSelectedDesign();
            if (design == null)
            {
                MessageBox.Show("Yazdırmak için tasarım seçiniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(design.LayoutBase64))
            {
                MessageBox.Show("Yazdırma tasarımı tanımlanmamış!", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var parameters = CollectParameters();
            try
            {
                var ds = reportRunner.ExecuteQuery(design.SqlText, parameters);
                using (var report = reportRunner.BuildReport(design, ds, parameters))
                {
                    // Sends the report straight to printing, with no preview dialog.
                    report.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yazdırma hatası: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the SQL box text with the current parameters and shows the result sets in a
        /// separate dialog.
        /// </summary>
        private void btnTestSql_Click(object sender, EventArgs e)
        {
            var sql = txtSql.Text.Trim();
            if (string.IsNullOrWhiteSpace(sql))
            {
                MessageBox.Show("SQL sorgusu giriniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var parameters = CollectParameters();
                var ds = reportRunner.ExecuteQuery(sql, parameters);
                // A null result or one without tables counts as no result; a table with no rows
                // still opens the dialog.
                if (ds == null || ds.Tables.Count == 0)
                {
                    MessageBox.Show("Sonuç bulunamadı.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                using (var frm = new FrmSqlTestResult(ds))
                {
                    frm.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("SQL test sırasında hata: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private PrintDesign GetSelectedDesign()
        {
            return dgvDesigns.CurrentRow?.DataBoundItem as PrintDesign;
        }

        /// <summary>
        /// Turns the parameter boxes into one PrintParameters. Dates keep only their date part and
        /// are null when unchecked; Id and Code become null when blank, while Param1 to Param5 and
        /// DepoNo pass their text as it is, so an empty box gives an empty string and not null.
        /// </summary>
        private PrintParameters CollectParameters()
        {
            return new PrintParameters
            {
                Date1 = dtDate1.Checked ? dtDate1.Value.Date : (DateTime?)null,
                Date2 = dtDate2.Checked ? dtDate2.Value.Date : (DateTime?)null,
                Id = string.IsNullOrWhiteSpace(txtId.Text) ? null : txtId.Text,
                Code = string.IsNullOrWhiteSpace(txtCode.Text) ? null : txtCode.Text,
                Param1 = txtParam1.Text,
                Param2 = txtParam2.Text,
                Param3 = txtParam3.Text,
                Param4 = txtParam4.Text,
                Param5 = txtParam5.Text,
                DepoNo = txtDepoNo.Text
            };
        }

        /// <summary>
        /// Queries the SQL box text, binds the result to the report and copies the parameter values
        /// into the report parameters of the same names.
        /// </summary>
        private void BindReportData(XtraReport report)
        {
            var parameters = CollectParameters();
            var ds = reportRunner.ExecuteQuery(txtSql.Text, parameters);

            // The report's data member is the first table; any further tables stay reachable only
            // through the data source.
            report.DataSource = ds;
            if (ds.Tables.Count > 0)
            {
                report.DataMember = ds.Tables[0].TableName;
            }

            // The names match those EnsureReportParameters adds, so every call here finds its
            // parameter.
            SetReportParameter(report, "date1", parameters.Date1);
            SetReportParameter(report, "date2", parameters.Date2);
            SetReportParameter(report, "ID", parameters.Id);
            SetReportParameter(report, "Code", parameters.Code);
            SetReportParameter(report, "param1", parameters.Param1);
            SetReportParameter(report, "param2", parameters.Param2);
            SetReportParameter(report, "param3", parameters.Param3);
            SetReportParameter(report, "param4", parameters.Param4);
            SetReportParameter(report, "param5", parameters.Param5);
            SetReportParameter(report, "DepoNo", parameters.DepoNo);
        }

        /// <summary>
        /// Makes sure the report has the ten parameters the SQL can use: two DateTime dates and
        /// eight strings.
        /// </summary>
        private void EnsureReportParameters(XtraReport report)
        {
            if (report == null) return;
            AddParameterIfMissing(report, "date1", typeof(DateTime));
            AddParameterIfMissing(report, "date2", typeof(DateTime));
            AddParameterIfMissing(report, "ID", typeof(string));
            AddParameterIfMissing(report, "Code", typeof(string));
            AddParameterIfMissing(report, "param1", typeof(string));
            AddParameterIfMissing(report, "param2", typeof(string));
            AddParameterIfMissing(report, "param3", typeof(string));
            AddParameterIfMissing(report, "param4", typeof(string));
            AddParameterIfMissing(report, "param5", typeof(string));
            AddParameterIfMissing(report, "DepoNo", typeof(string));
        }

        /// <summary>
        /// Adds a visible report parameter with the given name and type, starting with DBNull.Value
        /// as its value.
        /// </summary>
        private void AddParameterIfMissing(XtraReport report, string name, Type type)
        {
            // An existing parameter of that name is left as the layout defines it, type and value
            // included.
            if (report.Parameters[name] != null) return;
            var param = new DevExpress.XtraReports.Parameters.Parameter
            {
                Name = name,
                Description = name,
                Type = type,
                Value = DBNull.Value,
                Visible = true
            };
            report.Parameters.Add(param);
        }

        /// <summary>
        /// Sets an existing report parameter and ignores names the report doesn't have.
        /// </summary>
        private void SetReportParameter(XtraReport report, string name, object value)
        {
            var param = report.Parameters[name];
            if (param == null) return;
            // Null becomes DBNull.Value, the same empty value AddParameterIfMissing gives new
            // parameters.
            param.Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Saves the detail fields with the layout just stored in currentLayoutBase64 and reloads
        /// the grid, without a confirmation message.
        /// </summary>
        private void SaveLayoutToDatabase()
        {
            string belgeTipi = txtBelgeTipi.Text.Trim();
            string designName = txtDesignName.Text.Trim();
            if (string.IsNullOrWhiteSpace(belgeTipi) || string.IsNullOrWhiteSpace(designName))
            {
                MessageBox.Show("Belge tipi ve tasarım adı olmadan tasarım kaydedilemez.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                isSaving = false;
                return;
            }

            var design = new PrintDesign
            {
                BelgeTipi = belgeTipi,
                DesignName = designName,
                IsDefault = chkDefault.Checked,
                SqlText = txtSql.Text,
                LayoutBase64 = currentLayoutBase64,
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now
            };

            try
            {
                // Errors are shown here rather than passed back to the designer handler.
                SaveCurrentDesign(design, true, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tasarım kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies the caller's parameter values into the boxes; a date box is checked only when a
        /// date is given.
        /// </summary>
        private void ApplyInitialParameters()
        {
            if (initialParameters == null) return;
            if (initialParameters.Date1.HasValue)
            {
                dtDate1.Checked = true;
                dtDate1.Value = initialParameters.Date1.Value;
            }
            if (initialParameters.Date2.HasValue)
            {
                dtDate2.Checked = true;
                dtDate2.Value = initialParameters.Date2.Value;
            }
            txtId.Text = initialParameters.Id?.ToString();
            txtCode.Text = initialParameters.Code?.ToString();
            txtParam1.Text = initialParameters.Param1?.ToString();
            txtParam2.Text = initialParameters.Param2?.ToString();
            txtParam3.Text = initialParameters.Param3?.ToString();
            txtParam4.Text = initialParameters.Param4?.ToString();
            txtParam5.Text = initialParameters.Param5?.ToString();
            // A blank or missing DepoNo falls back to 1, the same value the designer gives the
            // box.
            txtDepoNo.Text = string.IsNullOrWhiteSpace(initialParameters.DepoNo?.ToString()) ? "1" : initialParameters.DepoNo.ToString();
        }

        /// <summary>
        /// Together with txtDesignName_TextChanged, this is how isDirty gets set.
        /// </summary>
        private void txtSql_TextChanged(object sender, EventArgs e)
        {
            if (isLoading) return;
            isDirty = true;
        }

        private void txtDesignName_TextChanged(object sender, EventArgs e)
        {
            if (isLoading) return;
            isDirty = true;
        }

        /// <summary>
        /// Returns false when the user cancels or the save fails, which keeps the grid on the current
        /// design.
        /// Only SQL and design-name edits set isDirty; toggling Default or changing the layout does
        /// not. Answering No discards the edits by clearing the flag.
        /// </summary>
        private bool CheckDirtyBeforeSwitch()
        {
            // While a save reloads the grid, selection changes must pass without asking about
            // changes.
            if (isSaving) return true;
            if (!isDirty) return true;
            var result = MessageBox.Show("SQL değiştirildi. Kaydedilsin mi?", "Tasarım", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Cancel) return false;
            if (result == DialogResult.Yes)
            {
                // SQL'i kaydet. The grid is still inside the click, so it is reloaded only once the
                // click is done, with the design shown by then selected again. A failed save keeps
                // the edits and stays on the current design, as Cancel does.
                try
                {
                    // A null override makes SaveCurrentDesign build the design from the fields;
                    // reload is false because the grid is still inside the click.
                    SaveCurrentDesign(null, false, false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Kaydetme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                BeginInvoke((Action)ReloadDesignsKeepingCurrent);
            }
            else
            {
                // No discards the edits; the clicked design then overwrites the fields.
                isDirty = false;
            }
            return true;
        }

        /// <summary>
        /// Writes a design (the given one, or one built from the detail fields) under the typed
        /// type and name. It then removes the old row if the key changed, takes the saved design as
        /// current and can reload the grid and confirm. Exceptions from the repository save go back
        /// to the caller.
        /// </summary>
        private void SaveCurrentDesign(PrintDesign designOverride, bool reload, bool showInfo)
        {
            // Raised first, so any SelectionChanged fired while saving or reloading passes without
            // a prompt.
            isSaving = true;
            string belgeTipi = txtBelgeTipi.Text.Trim();
            string designName = txtDesignName.Text.Trim();
            if (string.IsNullOrWhiteSpace(belgeTipi) || string.IsNullOrWhiteSpace(designName))
            {
                MessageBox.Show("Belge tipi ve tasarım adı olmadan tasarım kaydedilemez.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                isSaving = false;
                return;
            }

            // The override comes from callers that build it from the same fields, so both paths
            // save the same values.
            var design = designOverride ?? new PrintDesign
            {
                BelgeTipi = belgeTipi,
                DesignName = designName,
                IsDefault = chkDefault.Checked,
                SqlText = txtSql.Text,
                LayoutBase64 = currentLayoutBase64,
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now
            };

            // The new row is written before the old key is deleted, so a failing Save leaves the
            // original record in place, and the flag is lowered again before the error goes on.
            try
            {
                repository.Save(design, chkDefault.Checked);
            }
            catch
            {
                isSaving = false;
                throw;
            }

            // Eski kaydı sil (isim/tip değiştiyse)
            if (currentDesign != null)
            {
                // Keys compare case-insensitively: renaming A to B under type SIP saves SIP/B and
                // deletes SIP/A, while renaming A to lowercase a deletes nothing.
                if (!string.Equals(originalBelgeTipi, design.BelgeTipi, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(originalDesignName, design.DesignName, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // A failing delete is ignored; the new row is already saved, and the old
                        // one may stay.
                        repository.Delete(originalBelgeTipi, originalDesignName);
                    }
                    catch { }
                }
            }

            // The saved design becomes the current one, so the reload below selects it again and
            // the next save compares against its key.
            currentDesign = design;
            originalBelgeTipi = design.BelgeTipi;
            originalDesignName = design.DesignName;

            if (reload)
            {
                ReloadDesignsKeepingCurrent();
            }

            // Reset here as well for the reload=false path, where no FillDetail has cleared the
            // flag.
            isDirty = false;
            isSaving = false;

            if (showInfo)
                MessageBox.Show("Kaydedildi.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// LoadDesigns always selects and fills the first row, so the design shown before has to be
        /// made current and selected again afterwards.
        /// </summary>
        private void ReloadDesignsKeepingCurrent()
        {
            var shown = currentDesign;
            LoadDesigns();
            // LoadDesigns set currentDesign to the first row, so the design shown before is put
            // back before reselecting.
            currentDesign = shown;
            ReselectCurrentDesign();
        }

        /// <summary>
        /// Selects the grid row whose type and name match the current design, ignoring case; if
        /// none matches, the selection is left as it is.
        /// </summary>
        private void ReselectCurrentDesign()
        {
            if (currentDesign == null) return;
            foreach (DataGridViewRow row in dgvDesigns.Rows)
            {
                var item = row.DataBoundItem as PrintDesign;
                if (item != null &&
                    string.Equals(item.BelgeTipi, currentDesign.BelgeTipi, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item.DesignName, currentDesign.DesignName, StringComparison.OrdinalIgnoreCase))
                {
                    row.Selected = true;
                    // Moving the current cell also moves CurrentRow, which GetSelectedDesign and
                    // the delete, preview and print handlers read.
                    dgvDesigns.CurrentCell = row.Cells[0];
                    break;
                }
            }
        }
    }
}
