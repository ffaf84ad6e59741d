namespace EllaTro.Core.Forms
{
    partial class FrmPrintDesignManager
    {
        /// <summary>
        /// Designer için gerekli değişken.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Kullanılan tüm kaynakları temizleyin.
        /// </summary>
        /// <param name="disposing">Yönetilen kaynaklar serbest bırakılacaksa <c>true</c>; aksi halde, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblBelgeTipi = new System.Windows.Forms.Label();
            this.txtBelgeTipi = new System.Windows.Forms.TextBox();
            this.btnListele = new System.Windows.Forms.Button();
            this.btnYeni = new System.Windows.Forms.Button();
            this.btnKaydet = new System.Windows.Forms.Button();
            this.btnSil = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnTasarimAc = new System.Windows.Forms.Button();
            this.btnPreview = new System.Windows.Forms.Button();
            this.btnTestSql = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dgvDesigns = new System.Windows.Forms.DataGridView();
            this.colDesignName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDefault = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colUpdatedOn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grpDetail = new System.Windows.Forms.GroupBox();
            this.lblParamInfo = new System.Windows.Forms.Label();
            this.lblParam5 = new System.Windows.Forms.Label();
            this.lblParam4 = new System.Windows.Forms.Label();
            this.lblParam3 = new System.Windows.Forms.Label();
            this.lblParam2 = new System.Windows.Forms.Label();
            this.lblParam1 = new System.Windows.Forms.Label();
            this.txtParam5 = new System.Windows.Forms.TextBox();
            this.txtParam4 = new System.Windows.Forms.TextBox();
            this.txtParam3 = new System.Windows.Forms.TextBox();
            this.txtParam2 = new System.Windows.Forms.TextBox();
            this.txtParam1 = new System.Windows.Forms.TextBox();
            this.txtDepoNo = new System.Windows.Forms.TextBox();
            this.lblDepoNo = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.txtId = new System.Windows.Forms.TextBox();
            this.lblCode = new System.Windows.Forms.Label();
            this.lblId = new System.Windows.Forms.Label();
            this.dtDate2 = new System.Windows.Forms.DateTimePicker();
            this.dtDate1 = new System.Windows.Forms.DateTimePicker();
            this.lblDate2 = new System.Windows.Forms.Label();
            this.lblDate1 = new System.Windows.Forms.Label();
            this.dtUpdatedOn = new System.Windows.Forms.DateTimePicker();
            this.lblUpdated = new System.Windows.Forms.Label();
            this.chkDefault = new System.Windows.Forms.CheckBox();
            this.lblDesignName = new System.Windows.Forms.Label();
            this.txtDesignName = new System.Windows.Forms.TextBox();
            this.lblSql = new System.Windows.Forms.Label();
            this.txtSql = new System.Windows.Forms.TextBox();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDesigns)).BeginInit();
            this.grpDetail.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.btnPrint);
            this.pnlTop.Controls.Add(this.btnPreview);
            this.pnlTop.Controls.Add(this.btnTestSql);
            this.pnlTop.Controls.Add(this.btnTasarimAc);
            this.pnlTop.Controls.Add(this.btnExport);
            this.pnlTop.Controls.Add(this.btnImport);
            this.pnlTop.Controls.Add(this.btnSil);
            this.pnlTop.Controls.Add(this.btnKaydet);
            this.pnlTop.Controls.Add(this.btnYeni);
            this.pnlTop.Controls.Add(this.btnListele);
            this.pnlTop.Controls.Add(this.txtBelgeTipi);
            this.pnlTop.Controls.Add(this.lblBelgeTipi);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(1200, 48);
            this.pnlTop.TabIndex = 0;
            // 
            // lblBelgeTipi
            // 
            this.lblBelgeTipi.AutoSize = true;
            this.lblBelgeTipi.Location = new System.Drawing.Point(12, 16);
            this.lblBelgeTipi.Name = "lblBelgeTipi";
            this.lblBelgeTipi.Size = new System.Drawing.Size(58, 13);
            this.lblBelgeTipi.TabIndex = 0;
            this.lblBelgeTipi.Text = "Belge Tipi";
            // 
            // txtBelgeTipi
            // 
            this.txtBelgeTipi.Location = new System.Drawing.Point(76, 13);
            this.txtBelgeTipi.Name = "txtBelgeTipi";
            this.txtBelgeTipi.Size = new System.Drawing.Size(160, 20);
            this.txtBelgeTipi.TabIndex = 1;
            // 
            // btnListele
            // 
            this.btnListele.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnListele.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnListele.ForeColor = System.Drawing.Color.White;
            this.btnListele.Location = new System.Drawing.Point(242, 10);
            this.btnListele.Name = "btnListele";
            this.btnListele.Size = new System.Drawing.Size(90, 26);
            this.btnListele.TabIndex = 2;
            this.btnListele.Text = "Listele";
            this.btnListele.UseVisualStyleBackColor = false;
            this.btnListele.Click += new System.EventHandler(this.btnListele_Click);
            // 
            // btnYeni
            // 
            this.btnYeni.BackColor = System.Drawing.Color.DarkOrange;
            this.btnYeni.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnYeni.ForeColor = System.Drawing.Color.White;
            this.btnYeni.Location = new System.Drawing.Point(338, 10);
            this.btnYeni.Name = "btnYeni";
            this.btnYeni.Size = new System.Drawing.Size(80, 26);
            this.btnYeni.TabIndex = 3;
            this.btnYeni.Text = "Yeni";
            this.btnYeni.UseVisualStyleBackColor = false;
            this.btnYeni.Click += new System.EventHandler(this.btnYeni_Click);
            // 
            // btnKaydet
            // 
            this.btnKaydet.BackColor = System.Drawing.Color.ForestGreen;
            this.btnKaydet.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnKaydet.ForeColor = System.Drawing.Color.White;
            this.btnKaydet.Location = new System.Drawing.Point(424, 10);
            this.btnKaydet.Name = "btnKaydet";
            this.btnKaydet.Size = new System.Drawing.Size(80, 26);
            this.btnKaydet.TabIndex = 4;
            this.btnKaydet.Text = "Kaydet";
            this.btnKaydet.UseVisualStyleBackColor = false;
            this.btnKaydet.Click += new System.EventHandler(this.btnKaydet_Click);
            // 
            // btnSil
            // 
            this.btnSil.BackColor = System.Drawing.Color.Crimson;
            this.btnSil.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSil.ForeColor = System.Drawing.Color.White;
            this.btnSil.Location = new System.Drawing.Point(510, 10);
            this.btnSil.Name = "btnSil";
            this.btnSil.Size = new System.Drawing.Size(80, 26);
            this.btnSil.TabIndex = 5;
            this.btnSil.Text = "Sil";
            this.btnSil.UseVisualStyleBackColor = false;
            this.btnSil.Click += new System.EventHandler(this.btnSil_Click);
            // 
            // btnImport
            // 
            this.btnImport.BackColor = System.Drawing.Color.Gray;
            this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnImport.ForeColor = System.Drawing.Color.White;
            this.btnImport.Location = new System.Drawing.Point(596, 10);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(80, 26);
            this.btnImport.TabIndex = 6;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = false;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.BackColor = System.Drawing.Color.Gray;
            this.btnExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExport.ForeColor = System.Drawing.Color.White;
            this.btnExport.Location = new System.Drawing.Point(682, 10);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(80, 26);
            this.btnExport.TabIndex = 7;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnTasarimAc
            // 
            this.btnTasarimAc.BackColor = System.Drawing.Color.DarkOrange;
            this.btnTasarimAc.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTasarimAc.ForeColor = System.Drawing.Color.White;
            this.btnTasarimAc.Location = new System.Drawing.Point(768, 10);
            this.btnTasarimAc.Name = "btnTasarimAc";
            this.btnTasarimAc.Size = new System.Drawing.Size(90, 26);
            this.btnTasarimAc.TabIndex = 8;
            this.btnTasarimAc.Text = "Tasarımı Aç";
            this.btnTasarimAc.UseVisualStyleBackColor = false;
            this.btnTasarimAc.Click += new System.EventHandler(this.btnTasarimAc_Click);
            // 
            // btnPreview
            // 
            this.btnPreview.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnPreview.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPreview.ForeColor = System.Drawing.Color.White;
            this.btnPreview.Location = new System.Drawing.Point(864, 10);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(90, 26);
            this.btnPreview.TabIndex = 9;
            this.btnPreview.Text = "Önizle";
            this.btnPreview.UseVisualStyleBackColor = false;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // btnTestSql
            // 
            this.btnTestSql.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnTestSql.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTestSql.ForeColor = System.Drawing.Color.White;
            this.btnTestSql.Location = new System.Drawing.Point(1040, 354);
            this.btnTestSql.Name = "btnTestSql";
            this.btnTestSql.Size = new System.Drawing.Size(90, 26);
            this.btnTestSql.TabIndex = 26;
            this.btnTestSql.Text = "SQL Test";
            this.btnTestSql.UseVisualStyleBackColor = false;
            this.btnTestSql.Click += new System.EventHandler(this.btnTestSql_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = System.Drawing.Color.ForestGreen;
            this.btnPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPrint.ForeColor = System.Drawing.Color.White;
            this.btnPrint.Location = new System.Drawing.Point(1056, 10);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(90, 26);
            this.btnPrint.TabIndex = 11;
            this.btnPrint.Text = "Yazdır";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 48);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dgvDesigns);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.grpDetail);
            this.splitContainer1.Size = new System.Drawing.Size(1200, 652);
            this.splitContainer1.SplitterDistance = 220;
            this.splitContainer1.TabIndex = 1;
            // 
            // dgvDesigns
            // 
            this.dgvDesigns.AllowUserToAddRows = false;
            this.dgvDesigns.AllowUserToDeleteRows = false;
            this.dgvDesigns.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDesigns.BackgroundColor = System.Drawing.Color.White;
            this.dgvDesigns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDesigns.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDesignName,
            this.colDefault,
            this.colUpdatedOn});
            this.dgvDesigns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDesigns.Location = new System.Drawing.Point(0, 0);
            this.dgvDesigns.MultiSelect = false;
            this.dgvDesigns.Name = "dgvDesigns";
            this.dgvDesigns.ReadOnly = true;
            this.dgvDesigns.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDesigns.Size = new System.Drawing.Size(1200, 220);
            this.dgvDesigns.TabIndex = 0;
            this.dgvDesigns.SelectionChanged += new System.EventHandler(this.dgvDesigns_SelectionChanged);
            // 
            // colDesignName
            // 
            this.colDesignName.DataPropertyName = "DesignName";
            this.colDesignName.HeaderText = "Tasarım Adı";
            this.colDesignName.Name = "colDesignName";
            this.colDesignName.ReadOnly = true;
            // 
            // colDefault
            // 
            this.colDefault.DataPropertyName = "IsDefault";
            this.colDefault.HeaderText = "Default";
            this.colDefault.Name = "colDefault";
            this.colDefault.ReadOnly = true;
            // 
            // colUpdatedOn
            // 
            this.colUpdatedOn.DataPropertyName = "UpdatedOn";
            this.colUpdatedOn.HeaderText = "Güncelleme";
            this.colUpdatedOn.Name = "colUpdatedOn";
            this.colUpdatedOn.ReadOnly = true;
            // 
            // grpDetail
            // 
            this.grpDetail.Controls.Add(this.lblParamInfo);
            this.grpDetail.Controls.Add(this.lblParam5);
            this.grpDetail.Controls.Add(this.lblParam4);
            this.grpDetail.Controls.Add(this.lblParam3);
            this.grpDetail.Controls.Add(this.lblParam2);
            this.grpDetail.Controls.Add(this.lblParam1);
            this.grpDetail.Controls.Add(this.txtParam5);
            this.grpDetail.Controls.Add(this.txtParam4);
            this.grpDetail.Controls.Add(this.txtParam3);
            this.grpDetail.Controls.Add(this.txtParam2);
            this.grpDetail.Controls.Add(this.txtParam1);
            this.grpDetail.Controls.Add(this.txtDepoNo);
            this.grpDetail.Controls.Add(this.lblDepoNo);
            this.grpDetail.Controls.Add(this.btnTestSql);
            this.grpDetail.Controls.Add(this.txtCode);
            this.grpDetail.Controls.Add(this.txtId);
            this.grpDetail.Controls.Add(this.lblCode);
            this.grpDetail.Controls.Add(this.lblId);
            this.grpDetail.Controls.Add(this.dtDate2);
            this.grpDetail.Controls.Add(this.dtDate1);
            this.grpDetail.Controls.Add(this.lblDate2);
            this.grpDetail.Controls.Add(this.lblDate1);
            this.grpDetail.Controls.Add(this.dtUpdatedOn);
            this.grpDetail.Controls.Add(this.lblUpdated);
            this.grpDetail.Controls.Add(this.chkDefault);
            this.grpDetail.Controls.Add(this.lblDesignName);
            this.grpDetail.Controls.Add(this.txtDesignName);
            this.grpDetail.Controls.Add(this.lblSql);
            this.grpDetail.Controls.Add(this.txtSql);
            this.grpDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpDetail.Location = new System.Drawing.Point(0, 0);
            this.grpDetail.Name = "grpDetail";
            this.grpDetail.Size = new System.Drawing.Size(1200, 428);
            this.grpDetail.TabIndex = 0;
            this.grpDetail.TabStop = false;
            this.grpDetail.Text = "Tasarım Detayı";
            // 
            // lblParamInfo
            // 
            this.lblParamInfo.AutoSize = true;
            this.lblParamInfo.ForeColor = System.Drawing.Color.DimGray;
            this.lblParamInfo.Location = new System.Drawing.Point(16, 398);
            this.lblParamInfo.Name = "lblParamInfo";
            this.lblParamInfo.Size = new System.Drawing.Size(383, 13);
            this.lblParamInfo.TabIndex = 21;
            this.lblParamInfo.Text = "Parametreler: @date1, @date2, @ID, @Code, @param1..@param5, @DepoNo (boş bırakılab" +
    "ilir)";
            // 
            // lblParam5
            // 
            this.lblParam5.AutoSize = true;
            this.lblParam5.Location = new System.Drawing.Point(826, 362);
            this.lblParam5.Name = "lblParam5";
            this.lblParam5.Size = new System.Drawing.Size(45, 13);
            this.lblParam5.TabIndex = 20;
            this.lblParam5.Text = "Param5";
            // 
            // lblParam4
            // 
            this.lblParam4.AutoSize = true;
            this.lblParam4.Location = new System.Drawing.Point(626, 362);
            this.lblParam4.Name = "lblParam4";
            this.lblParam4.Size = new System.Drawing.Size(45, 13);
            this.lblParam4.TabIndex = 19;
            this.lblParam4.Text = "Param4";
            // 
            // lblParam3
            // 
            this.lblParam3.AutoSize = true;
            this.lblParam3.Location = new System.Drawing.Point(426, 362);
            this.lblParam3.Name = "lblParam3";
            this.lblParam3.Size = new System.Drawing.Size(45, 13);
            this.lblParam3.TabIndex = 18;
            this.lblParam3.Text = "Param3";
            // 
            // lblParam2
            // 
            this.lblParam2.AutoSize = true;
            this.lblParam2.Location = new System.Drawing.Point(226, 362);
            this.lblParam2.Name = "lblParam2";
            this.lblParam2.Size = new System.Drawing.Size(45, 13);
            this.lblParam2.TabIndex = 17;
            this.lblParam2.Text = "Param2";
            // 
            // lblParam1
            // 
            this.lblParam1.AutoSize = true;
            this.lblParam1.Location = new System.Drawing.Point(26, 362);
            this.lblParam1.Name = "lblParam1";
            this.lblParam1.Size = new System.Drawing.Size(45, 13);
            this.lblParam1.TabIndex = 16;
            this.lblParam1.Text = "Param1";
            // 
            // txtParam5
            // 
            this.txtParam5.Location = new System.Drawing.Point(877, 359);
            this.txtParam5.Name = "txtParam5";
            this.txtParam5.Size = new System.Drawing.Size(140, 20);
            this.txtParam5.TabIndex = 15;
            // 
            // txtParam4
            // 
            this.txtParam4.Location = new System.Drawing.Point(677, 359);
            this.txtParam4.Name = "txtParam4";
            this.txtParam4.Size = new System.Drawing.Size(140, 20);
            this.txtParam4.TabIndex = 14;
            // 
            // txtParam3
            // 
            this.txtParam3.Location = new System.Drawing.Point(477, 359);
            this.txtParam3.Name = "txtParam3";
            this.txtParam3.Size = new System.Drawing.Size(140, 20);
            this.txtParam3.TabIndex = 13;
            // 
            // txtParam2
            // 
            this.txtParam2.Location = new System.Drawing.Point(277, 359);
            this.txtParam2.Name = "txtParam2";
            this.txtParam2.Size = new System.Drawing.Size(140, 20);
            this.txtParam2.TabIndex = 12;
            // 
            // txtParam1
            // 
            this.txtParam1.Location = new System.Drawing.Point(77, 359);
            this.txtParam1.Name = "txtParam1";
            this.txtParam1.Size = new System.Drawing.Size(140, 20);
            this.txtParam1.TabIndex = 11;
            // 
            // txtDepoNo
            // 
            this.txtDepoNo.Location = new System.Drawing.Point(895, 323);
            this.txtDepoNo.Name = "txtDepoNo";
            this.txtDepoNo.Size = new System.Drawing.Size(100, 20);
            this.txtDepoNo.TabIndex = 16;
            this.txtDepoNo.Text = "1";
            // 
            // lblDepoNo
            // 
            this.lblDepoNo.AutoSize = true;
            this.lblDepoNo.Location = new System.Drawing.Point(826, 327);
            this.lblDepoNo.Name = "lblDepoNo";
            this.lblDepoNo.Size = new System.Drawing.Size(54, 13);
            this.lblDepoNo.TabIndex = 22;
            this.lblDepoNo.Text = "@DepoNo";
            // 
            // dtDate2
            // 
            this.dtDate2.Checked = false;
            this.dtDate2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtDate2.Location = new System.Drawing.Point(268, 323);
            this.dtDate2.Name = "dtDate2";
            this.dtDate2.ShowCheckBox = true;
            this.dtDate2.Size = new System.Drawing.Size(140, 20);
            this.dtDate2.TabIndex = 10;
            // 
            // dtDate1
            // 
            this.dtDate1.Checked = false;
            this.dtDate1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtDate1.Location = new System.Drawing.Point(77, 323);
            this.dtDate1.Name = "dtDate1";
            this.dtDate1.ShowCheckBox = true;
            this.dtDate1.Size = new System.Drawing.Size(140, 20);
            this.dtDate1.TabIndex = 9;
            // 
            // lblId
            // 
            this.lblId.AutoSize = true;
            this.lblId.Location = new System.Drawing.Point(426, 327);
            this.lblId.Name = "lblId";
            this.lblId.Size = new System.Drawing.Size(26, 13);
            this.lblId.TabIndex = 22;
            this.lblId.Text = "@ID";
            // 
            // lblCode
            // 
            this.lblCode.AutoSize = true;
            this.lblCode.Location = new System.Drawing.Point(626, 327);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new System.Drawing.Size(39, 13);
            this.lblCode.TabIndex = 23;
            this.lblCode.Text = "@Code";
            // 
            // txtId
            // 
            this.txtId.Location = new System.Drawing.Point(477, 323);
            this.txtId.Name = "txtId";
            this.txtId.Size = new System.Drawing.Size(140, 20);
            this.txtId.TabIndex = 24;
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(677, 323);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(140, 20);
            this.txtCode.TabIndex = 25;
            // 
            // lblDate2
            // 
            this.lblDate2.AutoSize = true;
            this.lblDate2.Location = new System.Drawing.Point(226, 327);
            this.lblDate2.Name = "lblDate2";
            this.lblDate2.Size = new System.Drawing.Size(39, 13);
            this.lblDate2.TabIndex = 8;
            this.lblDate2.Text = "@date2";
            // 
            // lblDate1
            // 
            this.lblDate1.AutoSize = true;
            this.lblDate1.Location = new System.Drawing.Point(26, 327);
            this.lblDate1.Name = "lblDate1";
            this.lblDate1.Size = new System.Drawing.Size(39, 13);
            this.lblDate1.TabIndex = 7;
            this.lblDate1.Text = "@date1";
            // 
            // dtUpdatedOn
            // 
            this.dtUpdatedOn.Enabled = false;
            this.dtUpdatedOn.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtUpdatedOn.Location = new System.Drawing.Point(877, 31);
            this.dtUpdatedOn.Name = "dtUpdatedOn";
            this.dtUpdatedOn.Size = new System.Drawing.Size(140, 20);
            this.dtUpdatedOn.TabIndex = 6;
            // 
            // lblUpdated
            // 
            this.lblUpdated.AutoSize = true;
            this.lblUpdated.Location = new System.Drawing.Point(804, 35);
            this.lblUpdated.Name = "lblUpdated";
            this.lblUpdated.Size = new System.Drawing.Size(67, 13);
            this.lblUpdated.TabIndex = 5;
            this.lblUpdated.Text = "Güncelleme";
            // 
            // chkDefault
            // 
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new System.Drawing.Point(710, 34);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new System.Drawing.Size(58, 17);
            this.chkDefault.TabIndex = 4;
            this.chkDefault.Text = "Default";
            this.chkDefault.UseVisualStyleBackColor = true;
            // 
            // lblDesignName
            // 
            this.lblDesignName.AutoSize = true;
            this.lblDesignName.Location = new System.Drawing.Point(16, 34);
            this.lblDesignName.Name = "lblDesignName";
            this.lblDesignName.Size = new System.Drawing.Size(64, 13);
            this.lblDesignName.TabIndex = 3;
            this.lblDesignName.Text = "Tasarım Adı";
            // 
            // txtDesignName
            // 
            this.txtDesignName.Location = new System.Drawing.Point(86, 31);
            this.txtDesignName.Name = "txtDesignName";
            this.txtDesignName.Size = new System.Drawing.Size(200, 20);
            this.txtDesignName.TabIndex = 2;
            this.txtDesignName.TextChanged += new System.EventHandler(this.txtDesignName_TextChanged);
            // 
            // lblSql
            // 
            this.lblSql.AutoSize = true;
            this.lblSql.Location = new System.Drawing.Point(16, 66);
            this.lblSql.Name = "lblSql";
            this.lblSql.Size = new System.Drawing.Size(25, 13);
            this.lblSql.TabIndex = 1;
            this.lblSql.Text = "SQL";
            // 
            // txtSql
            // 
            this.txtSql.AcceptsReturn = true;
            this.txtSql.AcceptsTab = true;
            this.txtSql.Font = new System.Drawing.Font("Consolas", 9F);
            this.txtSql.Location = new System.Drawing.Point(19, 82);
            this.txtSql.Multiline = true;
            this.txtSql.Name = "txtSql";
            this.txtSql.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtSql.Size = new System.Drawing.Size(1136, 226);
            this.txtSql.TabIndex = 0;
            this.txtSql.WordWrap = false;
            this.txtSql.TextChanged += new System.EventHandler(this.txtSql_TextChanged);
            // 
            // FrmPrintDesignManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 700);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.pnlTop);
            this.Name = "FrmPrintDesignManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EllaTro Tasarımları";
            this.Load += new System.EventHandler(this.FrmPrintDesignManager_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDesigns)).EndInit();
            this.grpDetail.ResumeLayout(false);
            this.grpDetail.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
