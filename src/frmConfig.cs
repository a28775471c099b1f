/*
 * Dialog that edits a Config handed in through cfg, which must be set before the form loads. Load
 * binds the folder grid to cfg.contentMap through a BindingSource, so grid edits, new rows and
 * deletions act on that list. Every change in the domain box goes straight into cfg.baseDomain.
 * Apply and Cancel both close the dialog through their DialogResult, after calling
 * global.SaveSettings or global.LoadSettings.
 */
using selreZa.fiddler.SCORMTestSuite.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace selreZa.fiddler.SCORMTestSuite
{
    public class frmConfig : Form
    {
        public Config cfg;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button cmdApply;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtDomain;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataGridView dgFolders;
        private System.Windows.Forms.FolderBrowserDialog fldr;
        private System.Windows.Forms.Button cmdDelete;
        private System.Windows.Forms.ToolTip ttip;

        public frmConfig()
        {
            InitializeComponent();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Edits have already reached cfg through binding and TextChanged; undoing them is left
            // to global.LoadSettings.
            global.LoadSettings();
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        private void frmConfig_Load(object sender, EventArgs e)
        {
        
            if (cfg != null)
            {
                BindingSource bs = new BindingSource();
                bs.DataSource = cfg.contentMap;
                
                
                dgFolders.DataSource = bs;
                

                // Added after the bound columns are generated, so it comes after them in the grid.
                DataGridViewButtonColumn btnSelFolder = new DataGridViewButtonColumn();
                dgFolders.Columns.Add(btnSelFolder);
                btnSelFolder.HeaderText = "";
                btnSelFolder.Text = "...";
                btnSelFolder.Name = "btnSelFlder";
                btnSelFolder.UseColumnTextForButtonValue = true;
                btnSelFolder.Width = 50;
                
                txtDomain.Text = cfg.baseDomain;
            }
        }

        private void dgFolders_CellClick(object sender, DataGridViewCellEventArgs e)
        {          

            // Column 3 is the "..." button; cell 2 holds LocalFolder. The header row (-1) is
            // skipped, and an empty cell, as on the new row, reads as "".
            if (e.ColumnIndex == 3 && e.RowIndex >= 0)
            {
                string curFolder = Convert.ToString(dgFolders.Rows[e.RowIndex].Cells[2].Value);
                // A missing or empty path starts the dialog in the documents folder.
                if (!System.IO.Directory.Exists(curFolder)) curFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fldr.SelectedPath = curFolder;
                if (fldr.ShowDialog() == DialogResult.OK)
                {
                    dgFolders.Rows[e.RowIndex].Cells[2].Value = fldr.SelectedPath;
                }
            }
        }

        private void cmdApply_Click(object sender, EventArgs e)
        {
            global.SaveSettings();
        }

        private void txtDomain_TextChanged(object sender, EventArgs e)
        {
            cfg.baseDomain = txtDomain.Text;
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            // Acts only when exactly one cell is selected, whose row index is used below.
            if (dgFolders.SelectedCells.Count != 1)
            {
                return;
            }
            try
            {
                // The row's item leaves contentMap through the binding; errors, such as removing
                // the uncommitted new row, are swallowed.
                dgFolders.Rows.RemoveAt(dgFolders.SelectedCells[0].RowIndex);
            }
            catch { }
        }

        private void dgFolders_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void dgFolders_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cmdApply and cmdCancel carry DialogResult OK and Cancel, so either closes a modally
        /// shown dialog after its Click handler runs; ControlBox is off.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmdApply = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtDomain = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.dgFolders = new System.Windows.Forms.DataGridView();
            this.fldr = new System.Windows.Forms.FolderBrowserDialog();
            this.cmdDelete = new System.Windows.Forms.Button();
            this.ttip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgFolders)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdApply
            // 
            this.cmdApply.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdApply.Location = new System.Drawing.Point(404, 245);
            this.cmdApply.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(64, 31);
            this.cmdApply.TabIndex = 0;
            this.cmdApply.Text = "Apply";
            this.cmdApply.UseVisualStyleBackColor = true;
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(472, 245);
            this.cmdCancel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(64, 31);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Local Domain to use:";
            // 
            // txtDomain
            // 
            this.txtDomain.Location = new System.Drawing.Point(121, 9);
            this.txtDomain.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new System.Drawing.Size(229, 20);
            this.txtDomain.TabIndex = 3;
            this.txtDomain.TextChanged += new System.EventHandler(this.txtDomain_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 46);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(123, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "SCORM Content Folders";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // dgFolders
            // 
            this.dgFolders.AllowUserToResizeRows = false;
            this.dgFolders.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgFolders.Location = new System.Drawing.Point(12, 62);
            this.dgFolders.MultiSelect = false;
            this.dgFolders.Name = "dgFolders";
            this.dgFolders.Size = new System.Drawing.Size(523, 178);
            this.dgFolders.TabIndex = 5;
            this.dgFolders.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgFolders_CellClick);
            this.dgFolders.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgFolders_CellEndEdit);
            this.dgFolders.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgFolders_CellValidating);
            // 
            // fldr
            // 
            this.fldr.Description = "Select folder to publish...";
            this.fldr.ShowNewFolderButton = false;
            // 
            // cmdDelete
            // 
            this.cmdDelete.Image = Resources.bin;
            this.cmdDelete.Location = new System.Drawing.Point(507, 33);
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new System.Drawing.Size(29, 26);
            this.cmdDelete.TabIndex = 6;
            this.cmdDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.ttip.SetToolTip(this.cmdDelete, "Delete Content Folder");
            this.cmdDelete.UseVisualStyleBackColor = true;
            this.cmdDelete.Click += new System.EventHandler(this.cmdDelete_Click);
            // 
            // ttip
            // 
            this.ttip.IsBalloon = true;
            this.ttip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // frmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(547, 303);
            this.ControlBox = false;
            this.Controls.Add(this.cmdDelete);
            this.Controls.Add(this.dgFolders);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdApply);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConfig";
            this.Text = "Configure SCORM test suite";
            this.Load += new System.EventHandler(this.frmConfig_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgFolders)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
