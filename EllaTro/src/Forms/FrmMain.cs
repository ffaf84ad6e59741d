using System;
using System.Windows.Forms;
using EllaTro.Classes;
using EllaTro.Core;

namespace EllaTro.Forms
{
    /// <summary>
    /// Main window: the local print queue and its history, the pairing QR code, and the way into
    /// designs, printer settings and the update.
    /// </summary>
    public class FrmMain : Form
    {
        private Panel panelTop;
        private Button btnTasarimlar;
        private Button btnYaziciAyarlari;
        private Button btnGuncelle;
        private Button btnTekrarDene;
        private Panel panelRight;
        private PictureBox picQr;
        private Label lblPayload;
        private Label lblAgentStatus;
        private TabControl tabJobs;
        private TabPage tabQueue;
        private TabPage tabHistory;
        private DataGridView dgvQueue;
        private DataGridView dgvHistory;
        private System.ComponentModel.IContainer components = null;

        public FrmMain()
        {
            InitializeComponent();
            this.Load += FrmMain_Load;
            this.FormClosed += FrmMain_FormClosed;
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            LoadPairing();
            RefreshJobs();
            // The processor is null when the agent is not running; the grids then show only this
            // first load and never refresh on their own.
            if (AgentRuntime.Processor != null)
                AgentRuntime.Processor.QueueChanged += Processor_QueueChanged;
        }

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribing stops the processor from calling into a closed form.
            if (AgentRuntime.Processor != null)
                AgentRuntime.Processor.QueueChanged -= Processor_QueueChanged;
        }

        private void LoadPairing()
        {
            try
            {
                // Any failure while building the payload or the image is shown in the label so the
                // window still opens.
                string payload = new PairingService().GetConnectionPayload();
                picQr.Image = PairingQrCode.Create(payload);
                lblPayload.Text = payload;
            }
            catch (Exception ex)
            {
                lblPayload.Text = "QR kod oluşturulamadı: " + ex.Message;
            }

            // The port shown comes from the config, not from the running agent.
            lblAgentStatus.Text = AgentRuntime.Agent != null && AgentRuntime.Agent.IsRunning
                ? string.Format("Ajan çalışıyor (port {0}).", ConfigManager.Config.Agent.Port)
                : "Ajan çalışmıyor.";
        }

        /// <summary>
        /// The processor raises QueueChanged on its worker thread, so the refresh is sent to the
        /// UI thread.
        /// </summary>
        private void Processor_QueueChanged(object sender, EventArgs e)
        {
            try
            {
                // The handle can be destroyed between this check and BeginInvoke; the catch drops
                // that one refresh instead of throwing on the worker thread.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(RefreshJobs));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void RefreshJobs()
        {
            if (AgentRuntime.Store == null)
                return;
            // false binds the active queue, true the history.
            dgvQueue.DataSource = AgentRuntime.Store.ToDataTable(false);
            dgvHistory.DataSource = AgentRuntime.Store.ToDataTable(true);
        }

        private void btnTekrarDene_Click(object sender, EventArgs e)
        {
            // Retry acts on the current row of whichever tab is visible.
            DataGridView grid = tabJobs.SelectedTab == tabHistory ? dgvHistory : dgvQueue;
            // The table from ToDataTable must have a JobId column; indexing a missing column name
            // throws.
            string jobId = grid.CurrentRow?.Cells["JobId"].Value?.ToString();
            // A missing processor shows the same warning as having no row selected.
            if (string.IsNullOrEmpty(jobId) || AgentRuntime.Processor == null)
            {
                MessageBox.Show("Tekrar denemek için bir iş seçiniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            AgentRuntime.Processor.Retry(jobId);
        }

        private void btnTasarimlar_Click(object sender, EventArgs e)
        {
            EllaTroMain.Print(baseForm: this);
        }

        private void btnYaziciAyarlari_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog after it closes.
            using (FrmPrinterSettings frm = new FrmPrinterSettings())
            {
                frm.ShowDialog(this);
            }
        }

        private void btnGuncelle_Click(object sender, EventArgs e)
        {
            ProgramUpdate.StartUpdate();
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
            this.panelTop = new System.Windows.Forms.Panel();
            this.btnTasarimlar = new System.Windows.Forms.Button();
            this.btnYaziciAyarlari = new System.Windows.Forms.Button();
            this.btnGuncelle = new System.Windows.Forms.Button();
            this.btnTekrarDene = new System.Windows.Forms.Button();
            this.panelRight = new System.Windows.Forms.Panel();
            this.picQr = new System.Windows.Forms.PictureBox();
            this.lblPayload = new System.Windows.Forms.Label();
            this.lblAgentStatus = new System.Windows.Forms.Label();
            this.tabJobs = new System.Windows.Forms.TabControl();
            this.tabQueue = new System.Windows.Forms.TabPage();
            this.tabHistory = new System.Windows.Forms.TabPage();
            this.dgvQueue = new System.Windows.Forms.DataGridView();
            this.dgvHistory = new System.Windows.Forms.DataGridView();
            this.panelTop.SuspendLayout();
            this.panelRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picQr)).BeginInit();
            this.tabJobs.SuspendLayout();
            this.tabQueue.SuspendLayout();
            this.tabHistory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistory)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.btnTekrarDene);
            this.panelTop.Controls.Add(this.btnGuncelle);
            this.panelTop.Controls.Add(this.btnYaziciAyarlari);
            this.panelTop.Controls.Add(this.btnTasarimlar);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1100, 48);
            this.panelTop.TabIndex = 0;
            // 
            // btnTasarimlar
            // 
            this.btnTasarimlar.Location = new System.Drawing.Point(12, 12);
            this.btnTasarimlar.Name = "btnTasarimlar";
            this.btnTasarimlar.Size = new System.Drawing.Size(110, 25);
            this.btnTasarimlar.TabIndex = 0;
            this.btnTasarimlar.Text = "Tasarımlar";
            this.btnTasarimlar.UseVisualStyleBackColor = true;
            this.btnTasarimlar.Click += new System.EventHandler(this.btnTasarimlar_Click);
            // 
            // btnYaziciAyarlari
            // 
            this.btnYaziciAyarlari.Location = new System.Drawing.Point(128, 12);
            this.btnYaziciAyarlari.Name = "btnYaziciAyarlari";
            this.btnYaziciAyarlari.Size = new System.Drawing.Size(110, 25);
            this.btnYaziciAyarlari.TabIndex = 1;
            this.btnYaziciAyarlari.Text = "Yazıcı Ayarları";
            this.btnYaziciAyarlari.UseVisualStyleBackColor = true;
            this.btnYaziciAyarlari.Click += new System.EventHandler(this.btnYaziciAyarlari_Click);
            // 
            // btnGuncelle
            // 
            this.btnGuncelle.Location = new System.Drawing.Point(244, 12);
            this.btnGuncelle.Name = "btnGuncelle";
            this.btnGuncelle.Size = new System.Drawing.Size(110, 25);
            this.btnGuncelle.TabIndex = 2;
            this.btnGuncelle.Text = "Güncelle";
            this.btnGuncelle.UseVisualStyleBackColor = true;
            this.btnGuncelle.Click += new System.EventHandler(this.btnGuncelle_Click);
            // 
            // btnTekrarDene
            // 
            this.btnTekrarDene.Location = new System.Drawing.Point(360, 12);
            this.btnTekrarDene.Name = "btnTekrarDene";
            this.btnTekrarDene.Size = new System.Drawing.Size(110, 25);
            this.btnTekrarDene.TabIndex = 3;
            this.btnTekrarDene.Text = "Tekrar Dene";
            this.btnTekrarDene.UseVisualStyleBackColor = true;
            this.btnTekrarDene.Click += new System.EventHandler(this.btnTekrarDene_Click);
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.lblAgentStatus);
            this.panelRight.Controls.Add(this.lblPayload);
            this.panelRight.Controls.Add(this.picQr);
            this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelRight.Location = new System.Drawing.Point(760, 48);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new System.Drawing.Size(340, 552);
            this.panelRight.TabIndex = 2;
            // 
            // picQr
            // 
            this.picQr.Location = new System.Drawing.Point(10, 10);
            this.picQr.Name = "picQr";
            this.picQr.Size = new System.Drawing.Size(320, 320);
            this.picQr.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picQr.TabIndex = 0;
            this.picQr.TabStop = false;
            // 
            // lblPayload
            // 
            this.lblPayload.Location = new System.Drawing.Point(10, 340);
            this.lblPayload.Name = "lblPayload";
            this.lblPayload.Size = new System.Drawing.Size(320, 40);
            this.lblPayload.TabIndex = 1;
            this.lblPayload.UseMnemonic = false;
            // 
            // lblAgentStatus
            // 
            this.lblAgentStatus.Location = new System.Drawing.Point(10, 385);
            this.lblAgentStatus.Name = "lblAgentStatus";
            this.lblAgentStatus.Size = new System.Drawing.Size(320, 20);
            this.lblAgentStatus.TabIndex = 2;
            // 
            // tabJobs
            // 
            this.tabJobs.Controls.Add(this.tabQueue);
            this.tabJobs.Controls.Add(this.tabHistory);
            this.tabJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabJobs.Location = new System.Drawing.Point(0, 48);
            this.tabJobs.Name = "tabJobs";
            this.tabJobs.SelectedIndex = 0;
            this.tabJobs.Size = new System.Drawing.Size(760, 552);
            this.tabJobs.TabIndex = 1;
            // 
            // tabQueue
            // 
            this.tabQueue.Controls.Add(this.dgvQueue);
            this.tabQueue.Name = "tabQueue";
            this.tabQueue.Text = "Aktif Kuyruk";
            this.tabQueue.UseVisualStyleBackColor = true;
            // 
            // tabHistory
            // 
            this.tabHistory.Controls.Add(this.dgvHistory);
            this.tabHistory.Name = "tabHistory";
            this.tabHistory.Text = "Geçmiş";
            this.tabHistory.UseVisualStyleBackColor = true;
            // 
            // dgvQueue
            // 
            this.dgvQueue.AllowUserToAddRows = false;
            this.dgvQueue.AllowUserToDeleteRows = false;
            this.dgvQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvQueue.Name = "dgvQueue";
            this.dgvQueue.ReadOnly = true;
            this.dgvQueue.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvQueue.TabIndex = 0;
            // 
            // dgvHistory
            // 
            this.dgvHistory.AllowUserToAddRows = false;
            this.dgvHistory.AllowUserToDeleteRows = false;
            this.dgvHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvHistory.Name = "dgvHistory";
            this.dgvHistory.ReadOnly = true;
            this.dgvHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvHistory.TabIndex = 0;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 600);
            this.Controls.Add(this.tabJobs);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelTop);
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EllaTro";
            this.panelTop.ResumeLayout(false);
            this.panelRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picQr)).EndInit();
            this.tabJobs.ResumeLayout(false);
            this.tabQueue.ResumeLayout(false);
            this.tabHistory.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvQueue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistory)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
