using System;
using System.Windows.Forms;
using EllaTro.Classes;

namespace EllaTro.Forms
{
    /// <summary>
    /// Asks for the ERP database connection and stores it through ConfigManager.
    /// </summary>
    public class FrmDbConnection : Form
    {
        private Label lblServer;
        private TextBox txtServer;
        private Label lblDatabase;
        private TextBox txtDatabase;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnTest;
        private Button btnTamam;
        private Button btnIptal;
        private System.ComponentModel.IContainer components = null;

        public FrmDbConnection()
        {
            InitializeComponent();
            var settings = ConfigManager.Config.DatabaseConnection;
            txtServer.Text = settings.Server;
            txtDatabase.Text = settings.Database;
            txtUser.Text = settings.UserName;
            // Null settings show as empty text boxes.
            txtPassword.Text = settings.Password;
        }

        /// <summary>
        /// The entered values, or null after a warning when the server or database is blank.
        /// </summary>
        private DatabaseConnectionSettings ReadSettings()
        {
            // Server, database and user are trimmed, but the password is kept exactly as typed.
            var settings = new DatabaseConnectionSettings
            {
                Server = txtServer.Text.Trim(),
                Database = txtDatabase.Text.Trim(),
                UserName = txtUser.Text.Trim(),
                Password = txtPassword.Text
            };
            // A user name of only spaces trims to empty, which GetConnectionString treats as
            // Windows authentication.
            if (settings.IsConfigured())
                return settings;
            MessageBox.Show("Sunucu ve veritabanı adı zorunludur.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return null;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            var settings = ReadSettings();
            if (settings == null)
                return;

            // The test runs on the UI thread, so the wait cursor is the only feedback until
            // TestConnection returns.
            Cursor = Cursors.WaitCursor;
            bool ok = SqlHelper.TestConnection(settings.GetConnectionString());
            Cursor = Cursors.Default;
            if (ok)
                MessageBox.Show("Bağlantı başarılı.", "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Bağlantı kurulamadı.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Enter also runs this, because btnTamam is the AcceptButton. A blank server or database
        /// leaves the form open.
        /// </summary>
        private void btnTamam_Click(object sender, EventArgs e)
        {
            var settings = ReadSettings();
            if (settings == null)
                return;

            try
            {
                // Config changes before the save. If SaveConfig throws, the new settings stay in
                // memory for this session while the file keeps the old ones.
                ConfigManager.Config.DatabaseConnection = settings;
                ConfigManager.SaveConfig();
                // OK tells the caller the settings were saved; Cancel comes only from btnIptal or
                // Escape.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ayarlar kaydedilemedi: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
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
            this.lblServer = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnTamam = new System.Windows.Forms.Button();
            this.btnIptal = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(12, 19);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(44, 13);
            this.lblServer.TabIndex = 0;
            this.lblServer.Text = "Sunucu";
            // 
            // txtServer
            // 
            this.txtServer.Location = new System.Drawing.Point(110, 16);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(250, 20);
            this.txtServer.TabIndex = 1;
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Location = new System.Drawing.Point(12, 49);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new System.Drawing.Size(63, 13);
            this.lblDatabase.TabIndex = 2;
            this.lblDatabase.Text = "Veritabanı";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new System.Drawing.Point(110, 46);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(250, 20);
            this.txtDatabase.TabIndex = 3;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(12, 79);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(64, 13);
            this.lblUser.TabIndex = 4;
            this.lblUser.Text = "Kullanıcı Adı";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(110, 76);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(250, 20);
            this.txtUser.TabIndex = 5;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 109);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(34, 13);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "Şifre";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(110, 106);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(250, 20);
            this.txtPassword.TabIndex = 7;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(12, 145);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 8;
            this.btnTest.Text = "Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnTamam
            // 
            this.btnTamam.Location = new System.Drawing.Point(204, 145);
            this.btnTamam.Name = "btnTamam";
            this.btnTamam.Size = new System.Drawing.Size(75, 23);
            this.btnTamam.TabIndex = 9;
            this.btnTamam.Text = "Tamam";
            this.btnTamam.UseVisualStyleBackColor = true;
            this.btnTamam.Click += new System.EventHandler(this.btnTamam_Click);
            // 
            // btnIptal
            // 
            this.btnIptal.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnIptal.Location = new System.Drawing.Point(285, 145);
            this.btnIptal.Name = "btnIptal";
            this.btnIptal.Size = new System.Drawing.Size(75, 23);
            this.btnIptal.TabIndex = 10;
            this.btnIptal.Text = "İptal";
            this.btnIptal.UseVisualStyleBackColor = true;
            // 
            // FrmDbConnection
            // 
            this.AcceptButton = this.btnTamam;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnIptal;
            this.ClientSize = new System.Drawing.Size(374, 182);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.txtServer);
            this.Controls.Add(this.lblDatabase);
            this.Controls.Add(this.txtDatabase);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnTamam);
            this.Controls.Add(this.btnIptal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmDbConnection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Veritabanı Bağlantısı";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
