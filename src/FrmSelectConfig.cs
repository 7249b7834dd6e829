/*
 * Lets the user pick a service configuration file and a templates folder, either the defaults the
 * caller puts in StoreConfigurationFile and StoreTemplatesFolder or custom paths typed in or
 * browsed for. Each Browse button shows its dialog on its own STA thread and passes the chosen
 * path back through UpdatetxtConfig, which marshals the write onto the thread that owns the text
 * box. OK copies the selections into ConfigurationFile and TemplatesFolder and sets DialogResult
 * to OK only when the file and the folder both exist on disk. Cancel closes the dialog through its
 * preset DialogResult without any checks.
 */
namespace PriviTix
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    public class FrmSelectConfig : Form
    {
        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private OpenFileDialog ofdSelectConfig;
        private GroupBox gbxWorkflowConfig;
        private RadioButton rbtCustom;
        private RadioButton rbtDefault;
        private Label lblConfigNotify;
        private Button btnBrowse;
        private TextBox txtConfig;
        private GroupBox gbxWorkflowTemplates;
        private RadioButton rbtCustomTemplates;
        private RadioButton rbtDefaultTemplates;
        private Label lblTemplatesNotify;
        private Button btnBrowseTemplates;
        private TextBox txtTemplates;
        private FolderBrowserDialog fbdSelectTemplates;
        private Label lblWarning;
        private PictureBox pbxWarningImage;

        /// <summary>
        /// Assigned by btnOK_Click before validation, so after a rejected OK it still holds the
        /// rejected path.
        /// </summary>
        public string ConfigurationFile { get; set; }

        /// <summary>
        /// The form never assigns this itself, so it must be set before OK is pressed with the
        /// default option checked, or validation rejects it as empty.
        /// </summary>
        public string StoreConfigurationFile { get; set; }

        /// <summary>
        /// A custom folder gains a trailing backslash unless the text is empty, so file names can
        /// be appended directly.
        /// </summary>
        public string TemplatesFolder { get; set; }

        /// <summary>
        /// Copied into TemplatesFolder as given, with no trailing backslash added.
        /// </summary>
        public string StoreTemplatesFolder { get; set; }

        public FrmSelectConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When InstallFound is false, checking the custom options raises their CheckedChanged
        /// handlers, which enable the text boxes and Browse buttons that start disabled, and the
        /// default options cannot be chosen.
        /// </summary>
        public FrmSelectConfig(bool InstallFound)
        {
            InitializeComponent();

            if (!InstallFound)
            {
                rbtCustom.Checked = true;
                rbtDefault.Enabled = false;

                rbtCustomTemplates.Checked = true;
                rbtDefaultTemplates.Enabled = false;
            }
        }

        /// <summary>
        /// Has the same signature as UpdatetxtConfig, so the method can invoke itself on the UI
        /// thread.
        /// </summary>
        private delegate void UpdatetxtConfigDelegate(string Content, bool IsConfig);

        /// <summary>
        /// This delegate method is used to update the txtConfig object from
        /// the thread.
        /// </summary>
        /// <param name="Content">The config path which will be stored in the text box.</param>
        private void UpdatetxtConfig(string Content, bool IsConfig)
        {
            // IsConfig picks the target: true writes txtConfig, false writes txtTemplates. When
            // called from a browse thread, InvokeRequired is true and Invoke re-enters this method
            // on the owning thread, where the direct assignment runs.
            try
            {
                if (IsConfig)
                {
                    if (this.txtConfig.InvokeRequired)
                    {
                        // Invoke blocks the browse thread until the text is set, so the dialog's
                        // monitor stays held until then.
                        this.txtConfig.Invoke(new UpdatetxtConfigDelegate(UpdatetxtConfig), new object[] { Content, IsConfig });
                    }
                    else
                    {
                        this.txtConfig.Text = Content;
                    }
                }
                else
                {
                    if (this.txtTemplates.InvokeRequired)
                    {
                        this.txtTemplates.Invoke(new UpdatetxtConfigDelegate(UpdatetxtConfig), new object[] { Content, IsConfig });
                    }
                    else
                    {
                        this.txtTemplates.Text = Content;
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Opens the file dialog which requests a selection of the workflow
        /// config file.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // Showing the dialog on a separate thread leaves the form's own message loop
                // running while the dialog is open.
                Thread oThread = new Thread(delegate ()
                {
                    // The dialog has no owner, so the form stays clickable while it is open. A second
                    // Browse meanwhile shows nothing, so that two threads never show the same dialog.
                    if (!Monitor.TryEnter(this.ofdSelectConfig))
                    {
                        return;
                    }

                    if (this.ofdSelectConfig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.UpdatetxtConfig(ofdSelectConfig.FileName, true);
                    }

                    // Releases the dialog so a later Browse can show it again.
                    Monitor.Exit(this.ofdSelectConfig);
                }
                );
                // File dialogs need a single-threaded apartment, so this has to be set before
                // Start.
                oThread.SetApartmentState(ApartmentState.STA);
                oThread.Start();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Enables the browse textbox and button only when a custom file
        /// is selected.
        /// </summary>
        private void rbtCustom_CheckedChanged(object sender, EventArgs e)
        {
            // Fires both when the option is checked and when it is unchecked. Clearing the text on
            // each switch means a return to the custom option starts with an empty path.
            this.txtConfig.Enabled = rbtCustom.Checked;
            this.btnBrowse.Enabled = rbtCustom.Checked;

            this.txtConfig.Text = string.Empty;
        }

        /// <summary>
        /// Loads the selected config file from either the built in file or the
        /// browsed file.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.rbtCustom.Checked)
            {
                this.ConfigurationFile = this.txtConfig.Text;
            }
            else
            {
                this.ConfigurationFile = this.StoreConfigurationFile;
            }

            if (this.rbtCustomTemplates.Checked)
            {
                // For example, "C:\Templates" becomes "C:\Templates\" and "C:\Templates\" is kept
                // as is. Empty text stays empty and is then rejected by the folder check.
                if (!String.IsNullOrEmpty(this.txtTemplates.Text) && !this.txtTemplates.Text.EndsWith("\\"))
                {
                    this.TemplatesFolder = this.txtTemplates.Text + "\\";
                }
                else
                {
                    this.TemplatesFolder = this.txtTemplates.Text;
                }
            }
            else
            {
                this.TemplatesFolder = this.StoreTemplatesFolder;
            }

            // The configuration file is checked first, so only one message appears per click.
            // Returning without setting DialogResult keeps the form open.
            if (String.IsNullOrEmpty(this.ConfigurationFile) || !File.Exists(this.ConfigurationFile))
            {
                MessageBox.Show("A valid BELMEVEL Workflow Service configuration file must be selected before diagnostics can be performed.", "Configuration file selection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (String.IsNullOrEmpty(this.TemplatesFolder) || !Directory.Exists(TemplatesFolder))
            {
                MessageBox.Show("A valid BELMEVEL Workflow Service templates folder must be selected before diagnostics can be performed.", "Configuration file selection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Setting DialogResult on a form shown modally closes it and returns OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnBrowseTemplates_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs on an STA thread, and shows one dialog at a time, for the same reasons as the
                // configuration browse.
                Thread oThread = new Thread(delegate ()
                {
                    if (!Monitor.TryEnter(this.fbdSelectTemplates))
                    {
                        return;
                    }

                    // FolderBrowserDialog also requires the STA thread set up below.
                    if (this.fbdSelectTemplates.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // IsConfig is false, so the folder path goes to txtTemplates.
                        this.UpdatetxtConfig(this.fbdSelectTemplates.SelectedPath, false);
                    }

                    Monitor.Exit(this.fbdSelectTemplates);
                }
                );
                oThread.SetApartmentState(ApartmentState.STA);
                oThread.Start();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Mirrors rbtCustom_CheckedChanged for the templates group.
        /// </summary>
        private void rbtCustomTemplates_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.txtTemplates.Enabled = this.rbtCustomTemplates.Checked;
                this.btnBrowseTemplates.Enabled = this.rbtCustomTemplates.Checked;

                this.txtTemplates.Text = string.Empty;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on explicit disposal, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Click and CheckedChanged handlers. Both default options
        /// start checked, the text boxes and Browse buttons start disabled, and the file dialog
        /// filter allows only *.exe.config files.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSelectConfig));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ofdSelectConfig = new System.Windows.Forms.OpenFileDialog();
            this.gbxWorkflowConfig = new System.Windows.Forms.GroupBox();
            this.rbtCustom = new System.Windows.Forms.RadioButton();
            this.rbtDefault = new System.Windows.Forms.RadioButton();
            this.lblConfigNotify = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtConfig = new System.Windows.Forms.TextBox();
            this.gbxWorkflowTemplates = new System.Windows.Forms.GroupBox();
            this.rbtCustomTemplates = new System.Windows.Forms.RadioButton();
            this.rbtDefaultTemplates = new System.Windows.Forms.RadioButton();
            this.lblTemplatesNotify = new System.Windows.Forms.Label();
            this.btnBrowseTemplates = new System.Windows.Forms.Button();
            this.txtTemplates = new System.Windows.Forms.TextBox();
            this.fbdSelectTemplates = new System.Windows.Forms.FolderBrowserDialog();
            this.lblWarning = new System.Windows.Forms.Label();
            this.pbxWarningImage = new System.Windows.Forms.PictureBox();
            this.gbxWorkflowConfig.SuspendLayout();
            this.gbxWorkflowTemplates.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxWarningImage)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(345, 349);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(426, 349);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ofdSelectConfig
            // 
            this.ofdSelectConfig.Filter = "Service configuration file|*.exe.config";
            this.ofdSelectConfig.Title = "Select SWS Configuration file";
            // 
            // gbxWorkflowConfig
            // 
            this.gbxWorkflowConfig.Controls.Add(this.rbtCustom);
            this.gbxWorkflowConfig.Controls.Add(this.rbtDefault);
            this.gbxWorkflowConfig.Controls.Add(this.lblConfigNotify);
            this.gbxWorkflowConfig.Controls.Add(this.btnBrowse);
            this.gbxWorkflowConfig.Controls.Add(this.txtConfig);
            this.gbxWorkflowConfig.Location = new System.Drawing.Point(12, 47);
            this.gbxWorkflowConfig.Name = "gbxWorkflowConfig";
            this.gbxWorkflowConfig.Size = new System.Drawing.Size(489, 146);
            this.gbxWorkflowConfig.TabIndex = 11;
            this.gbxWorkflowConfig.TabStop = false;
            this.gbxWorkflowConfig.Text = "SWS Configuration file";
            // 
            // rbtCustom
            // 
            this.rbtCustom.AutoSize = true;
            this.rbtCustom.Location = new System.Drawing.Point(8, 85);
            this.rbtCustom.Name = "rbtCustom";
            this.rbtCustom.Size = new System.Drawing.Size(252, 17);
            this.rbtCustom.TabIndex = 20;
            this.rbtCustom.Text = "Select a custom configuration file for diagnostics";
            this.rbtCustom.UseVisualStyleBackColor = true;
            this.rbtCustom.CheckedChanged += new System.EventHandler(this.rbtCustom_CheckedChanged);
            // 
            // rbtDefault
            // 
            this.rbtDefault.AutoSize = true;
            this.rbtDefault.Checked = true;
            this.rbtDefault.Location = new System.Drawing.Point(8, 62);
            this.rbtDefault.Name = "rbtDefault";
            this.rbtDefault.Size = new System.Drawing.Size(472, 17);
            this.rbtDefault.TabIndex = 19;
            this.rbtDefault.TabStop = true;
            this.rbtDefault.Text = "Use the configuration file for the BELMEVEL Workflow Service currently installed on" +
    " the machine.";
            this.rbtDefault.UseVisualStyleBackColor = true;
            // 
            // lblConfigNotify
            // 
            this.lblConfigNotify.AutoSize = true;
            this.lblConfigNotify.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigNotify.Location = new System.Drawing.Point(5, 29);
            this.lblConfigNotify.Name = "lblConfigNotify";
            this.lblConfigNotify.Size = new System.Drawing.Size(441, 13);
            this.lblConfigNotify.TabIndex = 18;
            this.lblConfigNotify.Text = "A BELMEVEL Workflow Service configuration file is required with which to perform di" +
    "agnostics.";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Enabled = false;
            this.btnBrowse.Location = new System.Drawing.Point(410, 106);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 17;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtConfig
            // 
            this.txtConfig.Enabled = false;
            this.txtConfig.Location = new System.Drawing.Point(8, 108);
            this.txtConfig.Name = "txtConfig";
            this.txtConfig.Size = new System.Drawing.Size(395, 20);
            this.txtConfig.TabIndex = 16;
            // 
            // gbxWorkflowTemplates
            // 
            this.gbxWorkflowTemplates.Controls.Add(this.rbtCustomTemplates);
            this.gbxWorkflowTemplates.Controls.Add(this.rbtDefaultTemplates);
            this.gbxWorkflowTemplates.Controls.Add(this.lblTemplatesNotify);
            this.gbxWorkflowTemplates.Controls.Add(this.btnBrowseTemplates);
            this.gbxWorkflowTemplates.Controls.Add(this.txtTemplates);
            this.gbxWorkflowTemplates.Location = new System.Drawing.Point(12, 199);
            this.gbxWorkflowTemplates.Name = "gbxWorkflowTemplates";
            this.gbxWorkflowTemplates.Size = new System.Drawing.Size(489, 144);
            this.gbxWorkflowTemplates.TabIndex = 12;
            this.gbxWorkflowTemplates.TabStop = false;
            this.gbxWorkflowTemplates.Text = "SWS Templates folder";
            // 
            // rbtCustomTemplates
            // 
            this.rbtCustomTemplates.AutoSize = true;
            this.rbtCustomTemplates.Location = new System.Drawing.Point(8, 83);
            this.rbtCustomTemplates.Name = "rbtCustomTemplates";
            this.rbtCustomTemplates.Size = new System.Drawing.Size(249, 17);
            this.rbtCustomTemplates.TabIndex = 25;
            this.rbtCustomTemplates.Text = "Select a custom templates folder for diagnostics";
            this.rbtCustomTemplates.UseVisualStyleBackColor = true;
            this.rbtCustomTemplates.CheckedChanged += new System.EventHandler(this.rbtCustomTemplates_CheckedChanged);
            // 
            // rbtDefaultTemplates
            // 
            this.rbtDefaultTemplates.AutoSize = true;
            this.rbtDefaultTemplates.Checked = true;
            this.rbtDefaultTemplates.Location = new System.Drawing.Point(7, 60);
            this.rbtDefaultTemplates.Name = "rbtDefaultTemplates";
            this.rbtDefaultTemplates.Size = new System.Drawing.Size(477, 17);
            this.rbtDefaultTemplates.TabIndex = 24;
            this.rbtDefaultTemplates.TabStop = true;
            this.rbtDefaultTemplates.Text = "Use the templates folder from the BELMEVEL Workflow Service currently installed on" +
    " the machine.";
            this.rbtDefaultTemplates.UseVisualStyleBackColor = true;
            // 
            // lblTemplatesNotify
            // 
            this.lblTemplatesNotify.AutoSize = true;
            this.lblTemplatesNotify.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTemplatesNotify.Location = new System.Drawing.Point(5, 29);
            this.lblTemplatesNotify.Name = "lblTemplatesNotify";
            this.lblTemplatesNotify.Size = new System.Drawing.Size(385, 13);
            this.lblTemplatesNotify.TabIndex = 23;
            this.lblTemplatesNotify.Text = "A BELMEVEL Workflow Service templates folder is required to perform diagnostics.";
            // 
            // btnBrowseTemplates
            // 
            this.btnBrowseTemplates.Enabled = false;
            this.btnBrowseTemplates.Location = new System.Drawing.Point(410, 104);
            this.btnBrowseTemplates.Name = "btnBrowseTemplates";
            this.btnBrowseTemplates.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseTemplates.TabIndex = 22;
            this.btnBrowseTemplates.Text = "Browse";
            this.btnBrowseTemplates.UseVisualStyleBackColor = true;
            this.btnBrowseTemplates.Click += new System.EventHandler(this.btnBrowseTemplates_Click);
            // 
            // txtTemplates
            // 
            this.txtTemplates.Enabled = false;
            this.txtTemplates.Location = new System.Drawing.Point(8, 106);
            this.txtTemplates.Name = "txtTemplates";
            this.txtTemplates.Size = new System.Drawing.Size(395, 20);
            this.txtTemplates.TabIndex = 21;
            // 
            // lblWarning
            // 
            this.lblWarning.AutoSize = true;
            this.lblWarning.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWarning.Location = new System.Drawing.Point(50, 18);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(445, 13);
            this.lblWarning.TabIndex = 21;
            this.lblWarning.Text = "This application should be run on the server on which BELMEVEL Workflow Service is " +
    "installed.";
            // 
            // pbxWarningImage
            // 
            this.pbxWarningImage.Image = global::PriviTix.Properties.Resources.warning;
            this.pbxWarningImage.InitialImage = null;
            this.pbxWarningImage.Location = new System.Drawing.Point(12, 9);
            this.pbxWarningImage.Name = "pbxWarningImage";
            this.pbxWarningImage.Size = new System.Drawing.Size(32, 32);
            this.pbxWarningImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbxWarningImage.TabIndex = 22;
            this.pbxWarningImage.TabStop = false;
            // 
            // FrmSelectConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(511, 384);
            this.Controls.Add(this.pbxWarningImage);
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.gbxWorkflowTemplates);
            this.Controls.Add(this.gbxWorkflowConfig);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmSelectConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Service configuration file";
            this.gbxWorkflowConfig.ResumeLayout(false);
            this.gbxWorkflowConfig.PerformLayout();
            this.gbxWorkflowTemplates.ResumeLayout(false);
            this.gbxWorkflowTemplates.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxWarningImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
