namespace TorbeLia
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstStudies = new System.Windows.Forms.ListBox();
            this.lblID = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.lblNachname = new System.Windows.Forms.Label();
            this.txtNachname = new System.Windows.Forms.TextBox();
            this.lblVorname = new System.Windows.Forms.Label();
            this.txtVorname = new System.Windows.Forms.TextBox();
            this.lblMiddleName = new System.Windows.Forms.Label();
            this.txtMiddleName = new System.Windows.Forms.TextBox();
            this.lblBday = new System.Windows.Forms.Label();
            this.txtBday = new System.Windows.Forms.TextBox();
            this.btnRename = new System.Windows.Forms.Button();
            this.btnHideStudy = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstStudies
            // 
            this.lstStudies.Location = new System.Drawing.Point(12, 12);
            this.lstStudies.Name = "lstStudies";
            this.lstStudies.Size = new System.Drawing.Size(380, 160);
            this.lstStudies.TabIndex = 0;
            // 
            // lblID
            // 
            this.lblID.AutoSize = true;
            this.lblID.Location = new System.Drawing.Point(410, 15);
            this.lblID.Name = "lblID";
            this.lblID.Text = "Patient ID";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(510, 12);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(200, 20);
            this.txtID.TabIndex = 1;
            // 
            // lblNachname
            // 
            this.lblNachname.AutoSize = true;
            this.lblNachname.Location = new System.Drawing.Point(410, 43);
            this.lblNachname.Name = "lblNachname";
            this.lblNachname.Text = "Last name";
            // 
            // txtNachname
            // 
            this.txtNachname.Location = new System.Drawing.Point(510, 40);
            this.txtNachname.Name = "txtNachname";
            this.txtNachname.Size = new System.Drawing.Size(200, 20);
            this.txtNachname.TabIndex = 2;
            // 
            // lblVorname
            // 
            this.lblVorname.AutoSize = true;
            this.lblVorname.Location = new System.Drawing.Point(410, 71);
            this.lblVorname.Name = "lblVorname";
            this.lblVorname.Text = "First name";
            // 
            // txtVorname
            // 
            this.txtVorname.Location = new System.Drawing.Point(510, 68);
            this.txtVorname.Name = "txtVorname";
            this.txtVorname.Size = new System.Drawing.Size(200, 20);
            this.txtVorname.TabIndex = 3;
            // 
            // lblMiddleName
            // 
            this.lblMiddleName.AutoSize = true;
            this.lblMiddleName.Location = new System.Drawing.Point(410, 99);
            this.lblMiddleName.Name = "lblMiddleName";
            this.lblMiddleName.Text = "Middle name";
            // 
            // txtMiddleName
            // 
            this.txtMiddleName.Location = new System.Drawing.Point(510, 96);
            this.txtMiddleName.Name = "txtMiddleName";
            this.txtMiddleName.Size = new System.Drawing.Size(200, 20);
            this.txtMiddleName.TabIndex = 4;
            // 
            // lblBday
            // 
            this.lblBday.AutoSize = true;
            this.lblBday.Location = new System.Drawing.Point(410, 127);
            this.lblBday.Name = "lblBday";
            this.lblBday.Text = "Birth date";
            // 
            // txtBday
            // 
            this.txtBday.Location = new System.Drawing.Point(510, 124);
            this.txtBday.Name = "txtBday";
            this.txtBday.Size = new System.Drawing.Size(200, 20);
            this.txtBday.TabIndex = 5;
            // 
            // btnRename
            // 
            this.btnRename.Location = new System.Drawing.Point(510, 152);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(95, 23);
            this.btnRename.TabIndex = 6;
            this.btnRename.Text = "Rename";
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // btnHideStudy
            // 
            this.btnHideStudy.Location = new System.Drawing.Point(615, 152);
            this.btnHideStudy.Name = "btnHideStudy";
            this.btnHideStudy.Size = new System.Drawing.Size(95, 23);
            this.btnHideStudy.TabIndex = 7;
            this.btnHideStudy.Text = "Hide study";
            this.btnHideStudy.Click += new System.EventHandler(this.btnHideStudy_Click);
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(725, 187);
            this.Controls.Add(this.lstStudies);
            this.Controls.Add(this.lblID);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.lblNachname);
            this.Controls.Add(this.txtNachname);
            this.Controls.Add(this.lblVorname);
            this.Controls.Add(this.txtVorname);
            this.Controls.Add(this.lblMiddleName);
            this.Controls.Add(this.txtMiddleName);
            this.Controls.Add(this.lblBday);
            this.Controls.Add(this.txtBday);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.btnHideStudy);
            this.Name = "frmMain";
            this.Text = "TorbeLia";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox lstStudies;
        private System.Windows.Forms.Label lblID;
        public System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.Label lblNachname;
        public System.Windows.Forms.TextBox txtNachname;
        private System.Windows.Forms.Label lblVorname;
        public System.Windows.Forms.TextBox txtVorname;
        private System.Windows.Forms.Label lblMiddleName;
        public System.Windows.Forms.TextBox txtMiddleName;
        private System.Windows.Forms.Label lblBday;
        public System.Windows.Forms.TextBox txtBday;
        private System.Windows.Forms.Button btnRename;
        private System.Windows.Forms.Button btnHideStudy;
    }
}
