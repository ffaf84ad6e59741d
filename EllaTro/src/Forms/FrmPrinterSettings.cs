/*
 * Shows the print designs read from the database, each with the printer mapping held in the shared
 * ConfigManager.Config, and lets the user assign a physical printer per design and set a print
 * interval. On Load the design table gets two extra columns, filled from PrinterMappings entries
 * that match on both BelgeTipi and DesignName. The grid's button column opens a dialog built in
 * code, and confirming it updates or removes that mapping and saves the config at once. Kaydet
 * writes the interval and every row's target and printer into the same list, saves and closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EllaTro.Classes;
using Newtonsoft.Json;

namespace EllaTro.Forms
{
    public class FrmPrinterSettings : Form
    {
        private Panel panelTop;
        /// <summary>
        /// Designer limits are 3 to 60 with a starting value of 5, so LoadPrintInterval must clamp
        /// before assigning.
        /// </summary>
        private NumericUpDown numPrintInterval;
        private Label lblPrintInterval;
        private Label lblBaslik;
        private Panel panelBottom;
        private Label lblStatus;
        private Button btnKapat;
        private Button btnKaydet;
        /// <summary>
        /// Bound to the DataTable from LoadPrintDesigns; users cannot add or delete rows, so the
        /// grid rows match the database designs one to one.
        /// </summary>
        private DataGridView dgvDesigns;
        private System.ComponentModel.IContainer components = null;

        public FrmPrinterSettings()
        {
            InitializeComponent();
            // Loading is deferred to Load because InitializeComponent must have created the grid
            // and numeric control first.
            this.Load += FrmPrinterSettings_Load;
        }

        private void FrmPrinterSettings_Load(object sender, EventArgs e)
        {
            // Each loader has its own try/catch, so a failing design query still lets the interval
            // load.
            LoadPrintDesigns();
            LoadPrintInterval();
        }

        private void LoadPrintInterval()
        {
            try
            {
                var config = ConfigManager.Config;
                // NumericUpDown.Value throws outside Minimum/Maximum, so the stored value is
                // clamped first: 0 becomes 3, 120 becomes 60, 10 stays 10.
                numPrintInterval.Value = Math.Max(3, Math.Min(60, config.PrintIntervalSeconds));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yazdırma aralığı yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void LoadPrintDesigns()
        {
            try
            {
                DataTable dt = SqlHelper.GetPrintDesigns();
                
                // These columns exist only in memory and stay DBNull for designs without a
                // mapping; the grid shows them as empty cells.
                dt.Columns.Add("PrinterTarget", typeof(string));
                dt.Columns.Add("PrinterName", typeof(string));
                
                var config = ConfigManager.Config;
                
                foreach (DataRow row in dt.Rows)
                {
                    // A DBNull cell yields an empty string from ToString, not null, so the match
                    // below compares against "".
                    string belgeTipi = row["BelgeTipi"]?.ToString();
                    string designName = row["DesignName"]?.ToString();
                    
                    // Only the first mapping with the same BelgeTipi and DesignName pair is used;
                    // string == is an ordinal, case-sensitive comparison.
                    var mapping = config.PrinterMappings.FirstOrDefault(m => 
                        m.BelgeTipi == belgeTipi && m.DesignName == designName);
                    
                    if (mapping != null)
                    {
                        row["PrinterTarget"] = mapping.Target;
                        row["PrinterName"] = mapping.PrinterName;
                    }
                }
                
                // Binding auto-generates columns named after the table's columns, so headers and
                // widths can only be set after this line, and each is null-checked in case the
                // query lacks that column.
                dgvDesigns.DataSource = dt;
                
                if (dgvDesigns.Columns["BelgeTipi"] != null)
                {
                    dgvDesigns.Columns["BelgeTipi"].HeaderText = "Belge Tipi";
                    dgvDesigns.Columns["BelgeTipi"].Width = 120;
                    dgvDesigns.Columns["BelgeTipi"].ReadOnly = true;
                }
                
                if (dgvDesigns.Columns["DesignName"] != null)
                {
                    dgvDesigns.Columns["DesignName"].HeaderText = "Tasarım Adı";
                    dgvDesigns.Columns["DesignName"].Width = 250;
                    dgvDesigns.Columns["DesignName"].ReadOnly = true;
                }
                
                if (dgvDesigns.Columns["IsDefault"] != null)
                {
                    dgvDesigns.Columns["IsDefault"].HeaderText = "Varsayılan";
                    dgvDesigns.Columns["IsDefault"].Width = 80;
                    dgvDesigns.Columns["IsDefault"].ReadOnly = true;
                }
                
                if (dgvDesigns.Columns["PrinterName"] != null)
                {
                    dgvDesigns.Columns["PrinterName"].HeaderText = "Yazıcı";
                    dgvDesigns.Columns["PrinterName"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                
                if (dgvDesigns.Columns["PrinterTarget"] != null)
                {
                    dgvDesigns.Columns["PrinterTarget"].HeaderText = "Mantıksal Hedef";
                    // Unlike the other descriptive columns, PrinterTarget is left editable;
                    // btnKaydet_Click reads whatever the user types here.
                    dgvDesigns.Columns["PrinterTarget"].Width = 120;
                }
                
                // The Contains check stops a second button column from being appended if the
                // designs are loaded again; it sits after the bound columns.
                if (!dgvDesigns.Columns.Contains("btnSelectPrinter"))
                {
                    DataGridViewButtonColumn btnCol = new DataGridViewButtonColumn();
                    btnCol.Name = "btnSelectPrinter";
                    btnCol.HeaderText = "Seç";
                    btnCol.Text = "Yazıcı Seç";
                    btnCol.UseColumnTextForButtonValue = true;
                    btnCol.Width = 100;
                    dgvDesigns.Columns.Add(btnCol);
                }
                
                lblStatus.Text = string.Format("{0} tasarım yüklendi.", dt.Rows.Count);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tasarımlar yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void dgvDesigns_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row arrive with RowIndex -1.
            if (e.RowIndex < 0) return;

            // Only clicks on the button column open the printer dialog; content clicks in other
            // cells are ignored.
            if (e.ColumnIndex == dgvDesigns.Columns["btnSelectPrinter"].Index)
            {
                SelectPrinterForDesign(e.RowIndex);
            }
        }

        private void SelectPrinterForDesign(int rowIndex)
        {
            try
            {
                string belgeTipi = dgvDesigns.Rows[rowIndex].Cells["BelgeTipi"].Value?.ToString();
                string designName = dgvDesigns.Rows[rowIndex].Cells["DesignName"].Value?.ToString();
                // An unmapped row gives an empty string here, so no preselection is attempted.
                string currentPrinter = dgvDesigns.Rows[rowIndex].Cells["PrinterName"].Value?.ToString();

                using (Form printerForm = new Form())
                {
                    printerForm.Text = "Yazıcı Seçin";
                    printerForm.Size = new System.Drawing.Size(400, 200);
                    printerForm.StartPosition = FormStartPosition.CenterParent;
                    printerForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                    printerForm.MaximizeBox = false;
                    printerForm.MinimizeBox = false;

                    ComboBox cmbPrinters = new ComboBox();
                    cmbPrinters.Location = new System.Drawing.Point(20, 30);
                    cmbPrinters.Size = new System.Drawing.Size(350, 25);
                    cmbPrinters.DropDownStyle = ComboBoxStyle.DropDownList;

                    // The list holds every printer name installed on this machine, as reported by
                    // the printing API.
                    foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        cmbPrinters.Items.Add(printerName);
                    }

                    if (!string.IsNullOrEmpty(currentPrinter))
                    {
                        // Preselects the saved printer when its name is among the listed items.
                        cmbPrinters.SelectedItem = currentPrinter;
                    }

                    Label lblPrinter = new Label();
                    lblPrinter.Text = "Yazıcı:";
                    lblPrinter.Location = new System.Drawing.Point(20, 10);
                    lblPrinter.AutoSize = true;

                    Button btnOK = new Button();
                    btnOK.Text = "Tamam";
                    btnOK.Location = new System.Drawing.Point(200, 120);
                    btnOK.DialogResult = DialogResult.OK;

                    Button btnCancel = new Button();
                    btnCancel.Text = "İptal";
                    btnCancel.Location = new System.Drawing.Point(290, 120);
                    btnCancel.DialogResult = DialogResult.Cancel;

                    Button btnClear = new Button();
                    btnClear.Text = "Temizle";
                    btnClear.Location = new System.Drawing.Point(20, 70);
                    // Clearing the selection makes SelectedItem null on OK, which removes the
                    // mapping below.
                    btnClear.Click += delegate(object s, EventArgs e) { cmbPrinters.SelectedIndex = -1; };

                    printerForm.Controls.Add(lblPrinter);
                    printerForm.Controls.Add(cmbPrinters);
                    printerForm.Controls.Add(btnClear);
                    printerForm.Controls.Add(btnOK);
                    printerForm.Controls.Add(btnCancel);

                    printerForm.AcceptButton = btnOK;
                    printerForm.CancelButton = btnCancel;

                    // The OK and Cancel buttons carry DialogResult values, so clicking either
                    // closes the modal dialog; Enter and Esc act through AcceptButton and
                    // CancelButton.
                    if (printerForm.ShowDialog(this) == DialogResult.OK)
                    {
                        string selectedPrinter = cmbPrinters.SelectedItem?.ToString();

                        var config = ConfigManager.Config;
                        var mapping = config.PrinterMappings.FirstOrDefault(m => 
                            m.BelgeTipi == belgeTipi && m.DesignName == designName);

                        // An empty choice deletes the pair's mapping; otherwise the mapping is
                        // created if missing and its PrinterName set, while Target is left
                        // unchanged here.
                        if (string.IsNullOrEmpty(selectedPrinter))
                        {
                            if (mapping != null)
                            {
                                config.PrinterMappings.Remove(mapping);
                            }
                        }
                        else
                        {
                            if (mapping == null)
                            {
                                mapping = new PrinterMapping
                                {
                                    BelgeTipi = belgeTipi,
                                    DesignName = designName
                                };
                                config.PrinterMappings.Add(mapping);
                            }
                            mapping.PrinterName = selectedPrinter;
                        }

                        // Saved immediately, so closing the form afterwards with Kapat keeps this
                        // printer choice.
                        ConfigManager.SaveConfig();

                        // The grid cell is updated too, so a later Kaydet writes the same printer
                        // instead of the old one.
                        dgvDesigns.Rows[rowIndex].Cells["PrinterName"].Value = selectedPrinter;
                        lblStatus.Text = "Yazıcı ayarı kaydedildi.";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Yazıcı seçiminde hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnKaydet_Click(object sender, EventArgs e)
        {
            try
            {
                var config = ConfigManager.Config;
                
                // The control's limits keep this between 3 and 60, and with no decimal places the
                // cast drops nothing.
                config.PrintIntervalSeconds = (int)numPrintInterval.Value;
                
                foreach (DataGridViewRow row in dgvDesigns.Rows)
                {
                    // With AllowUserToAddRows false there is no placeholder row, so this check
                    // finds nothing to skip.
                    if (row.IsNewRow) continue;
                    
                    string belgeTipi = row.Cells["BelgeTipi"].Value?.ToString();
                    string designName = row.Cells["DesignName"].Value?.ToString();
                    string target = row.Cells["PrinterTarget"].Value?.ToString();
                    string printerName = row.Cells["PrinterName"].Value?.ToString();

                    var mapping = config.PrinterMappings.FirstOrDefault(m => 
                        m.BelgeTipi == belgeTipi && m.DesignName == designName);

                    // A row without a printer removes its mapping even when a target was typed, so
                    // a target alone is never stored.
                    if (string.IsNullOrEmpty(printerName))
                    {
                        if (mapping != null)
                        {
                            config.PrinterMappings.Remove(mapping);
                        }
                        continue;
                    }

                    if (mapping == null)
                    {
                        mapping = new PrinterMapping
                        {
                            BelgeTipi = belgeTipi,
                            DesignName = designName
                        };
                        config.PrinterMappings.Add(mapping);
                    }

                    // Target and PrinterName are overwritten from the grid for every row that has
                    // a printer.
                    mapping.Target = target;
                    mapping.PrinterName = printerName;
                }

                // The form closes only after the save returns; if it throws, the message is shown
                // and the form stays open with edits intact.
                ConfigManager.SaveConfig();

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kaydetme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnKapat_Click(object sender, EventArgs e)
        {
            // Interval and target edits are dropped here, but printer choices made in the dialog
            // were already saved.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The designer code creates no components container, so this stays null and only the
            // base disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is added before the two panels; WinForms docks the last-added controls first,
        /// so the top and bottom panels take their 50-pixel strips and the Fill grid gets the 450
        /// pixels between them.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new System.Windows.Forms.Panel();
            this.numPrintInterval = new System.Windows.Forms.NumericUpDown();
            this.lblPrintInterval = new System.Windows.Forms.Label();
            this.lblBaslik = new System.Windows.Forms.Label();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnKapat = new System.Windows.Forms.Button();
            this.btnKaydet = new System.Windows.Forms.Button();
            this.dgvDesigns = new System.Windows.Forms.DataGridView();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPrintInterval)).BeginInit();
            this.panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDesigns)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.numPrintInterval);
            this.panelTop.Controls.Add(this.lblPrintInterval);
            this.panelTop.Controls.Add(this.lblBaslik);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(800, 50);
            this.panelTop.TabIndex = 0;
            // 
            // numPrintInterval
            // 
            this.numPrintInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numPrintInterval.Location = new System.Drawing.Point(680, 15);
            this.numPrintInterval.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numPrintInterval.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numPrintInterval.Name = "numPrintInterval";
            this.numPrintInterval.Size = new System.Drawing.Size(60, 20);
            this.numPrintInterval.TabIndex = 2;
            this.numPrintInterval.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // lblPrintInterval
            // 
            this.lblPrintInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPrintInterval.AutoSize = true;
            this.lblPrintInterval.Location = new System.Drawing.Point(520, 17);
            this.lblPrintInterval.Name = "lblPrintInterval";
            this.lblPrintInterval.Size = new System.Drawing.Size(154, 13);
            this.lblPrintInterval.TabIndex = 1;
            this.lblPrintInterval.Text = "Yazdırma Aralığı (saniye):";
            // 
            // lblBaslik
            // 
            this.lblBaslik.AutoSize = true;
            this.lblBaslik.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblBaslik.Location = new System.Drawing.Point(12, 15);
            this.lblBaslik.Name = "lblBaslik";
            this.lblBaslik.Size = new System.Drawing.Size(131, 20);
            this.lblBaslik.TabIndex = 0;
            this.lblBaslik.Text = "Yazıcı Ayarları";
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.lblStatus);
            this.panelBottom.Controls.Add(this.btnKapat);
            this.panelBottom.Controls.Add(this.btnKaydet);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 500);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(800, 50);
            this.panelBottom.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 18);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(38, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Hazır.";
            // 
            // btnKapat
            // 
            this.btnKapat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnKapat.Location = new System.Drawing.Point(713, 13);
            this.btnKapat.Name = "btnKapat";
            this.btnKapat.Size = new System.Drawing.Size(75, 23);
            this.btnKapat.TabIndex = 1;
            this.btnKapat.Text = "Kapat";
            this.btnKapat.UseVisualStyleBackColor = true;
            this.btnKapat.Click += new System.EventHandler(this.btnKapat_Click);
            // 
            // btnKaydet
            // 
            this.btnKaydet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnKaydet.Location = new System.Drawing.Point(632, 13);
            this.btnKaydet.Name = "btnKaydet";
            this.btnKaydet.Size = new System.Drawing.Size(75, 23);
            this.btnKaydet.TabIndex = 0;
            this.btnKaydet.Text = "Kaydet";
            this.btnKaydet.UseVisualStyleBackColor = true;
            this.btnKaydet.Click += new System.EventHandler(this.btnKaydet_Click);
            // 
            // dgvDesigns
            // 
            this.dgvDesigns.AllowUserToAddRows = false;
            this.dgvDesigns.AllowUserToDeleteRows = false;
            this.dgvDesigns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDesigns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDesigns.Location = new System.Drawing.Point(0, 50);
            this.dgvDesigns.Name = "dgvDesigns";
            this.dgvDesigns.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDesigns.Size = new System.Drawing.Size(800, 450);
            this.dgvDesigns.TabIndex = 2;
            this.dgvDesigns.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDesigns_CellContentClick);
            // 
            // FrmPrinterSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 550);
            this.Controls.Add(this.dgvDesigns);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.Name = "FrmPrinterSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Yazıcı Ayarları";
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPrintInterval)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDesigns)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
