/*
 * Installs and removes a project add-on in a Microsoft CRM organization from one Windows Forms
 * window. Each step is a button handler that connects through the shared serviceWrapper and
 * changes the server: importing customizations, editing SiteMap and ISV.Config, setting up IIS, or
 * registering plug-ins. Most steps back up the server state under the Backups folder of the
 * current directory before changing it. Status labels report progress, and one TextChanged handler
 * copies every label change into the log box, which is appended to configlog.txt on close.
 * btnInstall_Click and btnDisable_Click chain the steps in a fixed order, and btnRun_Click picks
 * one of them by isAutoInstall or isAutoUninstall.
 */
namespace OBVAZA.QProject.Configuration
{
    using Microsoft.Crm.Sdk.IsvReadiness;
    using Microsoft.Win32;
    using BRIVELIX.WebServiceWrapper;
    using BRIVELIX.WebServiceWrapper.CrmSdk;
    using BRIVELIX.WebServiceWrapper.MetadataSdk;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// All work runs synchronously on the UI thread, so handlers call Application.DoEvents after
    /// each status change to let the window repaint between long server calls.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Container for designer-created components; Dispose releases it only when it is non-null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Setting Text on this label, or on the SiteMap, ISV, IIS and plug-in status labels, is
        /// also how a step writes to the log, because all five share
        /// lblImportEntitiesStatus_TextChanged.
        /// </summary>
        private Label lblImportEntitiesStatus;
        private Label lblSetupIIS;
        private Button btnSetupIIS;
        private Button btnImportEntities;
        private Label lblISVStatus;
        private Button btnISVConfig;
        private Label lblSiteMapStatus;
        private Button btnSitemap;
        /// <summary>
        /// Multiline log that gains one line per status label change; frmMain_FormClosing writes
        /// its whole text to configlog.txt.
        /// </summary>
        private TextBox txtLogOutput;
        private Label label1;
        /// <summary>
        /// Holds the organizations returned by the discovery service plus a placeholder whose Guid
        /// is Guid.Empty. Handlers cast SelectedItem to ListItem, so every entry must be a
        /// ListItem.
        /// </summary>
        private ComboBox cboOrgs;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Button btnInstall;
        private Button btnDisable;
        private Button btnRemoveEntities;
        private Button btnSiteMapRemove;
        private Button btnIISClean;
        private Button btnISVRemove;
        private Button btnUpdate;
        private Button btnRegisterPlugIns;
        private Label label12;
        private Label lblRegisterPlugIns;
        private Button btnRemovePlugins;
        /// <summary>
        /// Shows the spinner image while a step runs; each handler sets it at the start and clears
        /// it to null at the end.
        /// </summary>
        private PictureBox picWait;
        private Button btnRemoveMSButtons;
        /// <summary>
        /// Hidden until an unattended run finishes; clicking it exits the application.
        /// </summary>
        private Button btnNext;
        /// <summary>
        /// Made visible by btnRun_Click only; btnInstall_Click and btnDisable_Click overwrite its
        /// text with the final outcome.
        /// </summary>
        private Label lblWait;
        /// <summary>
        /// Single button for unattended runs, shown once a real organization is selected. Its text
        /// follows the mode flag, and its handler calls the install or uninstall chain.
        /// </summary>
        private Button btnRun;
        private Button btnMSAccountButtons;
        /// <summary>
        /// When true, frmMain_Load hides the manual install, disable and update buttons and
        /// btnRun_Click runs the full install chain. It must be set before the form is shown,
        /// because both checks run during load and selection.
        /// </summary>
        public bool isAutoInstall;
        /// <summary>
        /// Uninstall counterpart of isAutoInstall. If both flags are true, the install branch wins
        /// in btnRun_Click and cboOrgs_SelectedIndexChanged because it is tested first.
        /// </summary>
        public bool isAutoUninstall;
        /// <summary>
        /// Shared CRM connection for the selected organization. Most handlers create it lazily when
        /// it is null, and btnInstall_Click and btnDisable_Click always replace it. Changing the
        /// organization selection does not clear it, so lazily created wrappers keep pointing at
        /// whichever organization they were built for.
        /// </summary>
        private BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper;

        /// <summary>
        /// Standard Form dispose pattern: managed components are released only on an explicit
        /// Dispose call, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. All five status labels share one TextChanged handler. btnRun, btnNext,
        /// lblWait and the two MS-button controls start hidden. btnRun sits at the same spot as
        /// btnUpdate; because it is added to groupBox1 first, it is drawn above btnUpdate when
        /// shown. The log box is anchored on all four sides and the group boxes left and right, so
        /// they resize with the window, which frmMain_Load narrows.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblImportEntitiesStatus = new System.Windows.Forms.Label();
            this.lblSetupIIS = new System.Windows.Forms.Label();
            this.btnSetupIIS = new System.Windows.Forms.Button();
            this.btnImportEntities = new System.Windows.Forms.Button();
            this.lblISVStatus = new System.Windows.Forms.Label();
            this.btnISVConfig = new System.Windows.Forms.Button();
            this.lblSiteMapStatus = new System.Windows.Forms.Label();
            this.btnSitemap = new System.Windows.Forms.Button();
            this.txtLogOutput = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboOrgs = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnInstall = new System.Windows.Forms.Button();
            this.btnDisable = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnRemoveMSButtons = new System.Windows.Forms.Button();
            this.btnRemovePlugins = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.lblRegisterPlugIns = new System.Windows.Forms.Label();
            this.btnRegisterPlugIns = new System.Windows.Forms.Button();
            this.btnRemoveEntities = new System.Windows.Forms.Button();
            this.btnSiteMapRemove = new System.Windows.Forms.Button();
            this.btnIISClean = new System.Windows.Forms.Button();
            this.btnISVRemove = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.picWait = new System.Windows.Forms.PictureBox();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblWait = new System.Windows.Forms.Label();
            this.btnMSAccountButtons = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).BeginInit();
            this.SuspendLayout();
            // 
            // lblImportEntitiesStatus
            // 
            this.lblImportEntitiesStatus.AutoSize = true;
            this.lblImportEntitiesStatus.Location = new System.Drawing.Point(138, 24);
            this.lblImportEntitiesStatus.Name = "lblImportEntitiesStatus";
            this.lblImportEntitiesStatus.Size = new System.Drawing.Size(72, 13);
            this.lblImportEntitiesStatus.TabIndex = 19;
            this.lblImportEntitiesStatus.Text = "Not Activated";
            this.lblImportEntitiesStatus.TextChanged += new System.EventHandler(this.lblImportEntitiesStatus_TextChanged);
            // 
            // lblSetupIIS
            // 
            this.lblSetupIIS.AutoSize = true;
            this.lblSetupIIS.Location = new System.Drawing.Point(138, 108);
            this.lblSetupIIS.Name = "lblSetupIIS";
            this.lblSetupIIS.Size = new System.Drawing.Size(72, 13);
            this.lblSetupIIS.TabIndex = 18;
            this.lblSetupIIS.Text = "Not Activated";
            this.lblSetupIIS.TextChanged += new System.EventHandler(this.lblImportEntitiesStatus_TextChanged);
            // 
            // btnSetupIIS
            // 
            this.btnSetupIIS.Location = new System.Drawing.Point(533, 108);
            this.btnSetupIIS.Name = "btnSetupIIS";
            this.btnSetupIIS.Size = new System.Drawing.Size(119, 23);
            this.btnSetupIIS.TabIndex = 16;
            this.btnSetupIIS.TabStop = false;
            this.btnSetupIIS.Text = "Setup IIS";
            this.btnSetupIIS.UseVisualStyleBackColor = true;
            this.btnSetupIIS.Click += new System.EventHandler(this.btnSetupIIS_Click);
            // 
            // btnImportEntities
            // 
            this.btnImportEntities.Location = new System.Drawing.Point(533, 24);
            this.btnImportEntities.Name = "btnImportEntities";
            this.btnImportEntities.Size = new System.Drawing.Size(120, 23);
            this.btnImportEntities.TabIndex = 14;
            this.btnImportEntities.TabStop = false;
            this.btnImportEntities.Text = "Import Entities";
            this.btnImportEntities.UseVisualStyleBackColor = true;
            this.btnImportEntities.Click += new System.EventHandler(this.btnImportEntities_Click);
            // 
            // lblISVStatus
            // 
            this.lblISVStatus.AutoSize = true;
            this.lblISVStatus.Location = new System.Drawing.Point(138, 80);
            this.lblISVStatus.Name = "lblISVStatus";
            this.lblISVStatus.Size = new System.Drawing.Size(72, 13);
            this.lblISVStatus.TabIndex = 13;
            this.lblISVStatus.Text = "Not Activated";
            this.lblISVStatus.TextChanged += new System.EventHandler(this.lblImportEntitiesStatus_TextChanged);
            // 
            // btnISVConfig
            // 
            this.btnISVConfig.Location = new System.Drawing.Point(533, 80);
            this.btnISVConfig.Name = "btnISVConfig";
            this.btnISVConfig.Size = new System.Drawing.Size(120, 23);
            this.btnISVConfig.TabIndex = 12;
            this.btnISVConfig.TabStop = false;
            this.btnISVConfig.Text = "Modify ISV.Config";
            this.btnISVConfig.UseVisualStyleBackColor = true;
            this.btnISVConfig.Click += new System.EventHandler(this.btnISVConfig_Click);
            // 
            // lblSiteMapStatus
            // 
            this.lblSiteMapStatus.AutoSize = true;
            this.lblSiteMapStatus.Location = new System.Drawing.Point(138, 52);
            this.lblSiteMapStatus.Name = "lblSiteMapStatus";
            this.lblSiteMapStatus.Size = new System.Drawing.Size(72, 13);
            this.lblSiteMapStatus.TabIndex = 11;
            this.lblSiteMapStatus.Text = "Not Activated";
            this.lblSiteMapStatus.TextChanged += new System.EventHandler(this.lblImportEntitiesStatus_TextChanged);
            // 
            // btnSitemap
            // 
            this.btnSitemap.Location = new System.Drawing.Point(533, 52);
            this.btnSitemap.Name = "btnSitemap";
            this.btnSitemap.Size = new System.Drawing.Size(120, 23);
            this.btnSitemap.TabIndex = 10;
            this.btnSitemap.TabStop = false;
            this.btnSitemap.Text = "Modify SiteMap";
            this.btnSitemap.UseVisualStyleBackColor = true;
            this.btnSitemap.Click += new System.EventHandler(this.btnSitemap_Click);
            // 
            // txtLogOutput
            // 
            this.txtLogOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLogOutput.Location = new System.Drawing.Point(6, 239);
            this.txtLogOutput.Multiline = true;
            this.txtLogOutput.Name = "txtLogOutput";
            this.txtLogOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLogOutput.Size = new System.Drawing.Size(805, 134);
            this.txtLogOutput.TabIndex = 20;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "Organization : ";
            // 
            // cboOrgs
            // 
            this.cboOrgs.FormattingEnabled = true;
            this.cboOrgs.Location = new System.Drawing.Point(90, 18);
            this.cboOrgs.Name = "cboOrgs";
            this.cboOrgs.Size = new System.Drawing.Size(280, 21);
            this.cboOrgs.TabIndex = 22;
            this.cboOrgs.SelectedIndexChanged += new System.EventHandler(this.cboOrgs_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.btnRun);
            this.groupBox1.Controls.Add(this.btnUpdate);
            this.groupBox1.Controls.Add(this.btnInstall);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cboOrgs);
            this.groupBox1.Controls.Add(this.btnDisable);
            this.groupBox1.Location = new System.Drawing.Point(6, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(804, 54);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Microsoft CRM Connection";
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(376, 16);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(97, 23);
            this.btnRun.TabIndex = 26;
            this.btnRun.Text = "Install";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Visible = false;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(376, 16);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(98, 23);
            this.btnUpdate.TabIndex = 25;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(532, 16);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(120, 23);
            this.btnInstall.TabIndex = 23;
            this.btnInstall.Text = "Install Q-Project";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnDisable
            // 
            this.btnDisable.Location = new System.Drawing.Point(658, 16);
            this.btnDisable.Name = "btnDisable";
            this.btnDisable.Size = new System.Drawing.Size(120, 23);
            this.btnDisable.TabIndex = 24;
            this.btnDisable.Text = "Disable Q-Project";
            this.btnDisable.UseVisualStyleBackColor = true;
            this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.btnMSAccountButtons);
            this.groupBox2.Controls.Add(this.btnRemoveMSButtons);
            this.groupBox2.Controls.Add(this.btnRemovePlugins);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.lblRegisterPlugIns);
            this.groupBox2.Controls.Add(this.btnRegisterPlugIns);
            this.groupBox2.Controls.Add(this.btnRemoveEntities);
            this.groupBox2.Controls.Add(this.btnSiteMapRemove);
            this.groupBox2.Controls.Add(this.btnIISClean);
            this.groupBox2.Controls.Add(this.btnISVRemove);
            this.groupBox2.Controls.Add(this.btnImportEntities);
            this.groupBox2.Controls.Add(this.btnSitemap);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.btnSetupIIS);
            this.groupBox2.Controls.Add(this.lblImportEntitiesStatus);
            this.groupBox2.Controls.Add(this.btnISVConfig);
            this.groupBox2.Controls.Add(this.lblSiteMapStatus);
            this.groupBox2.Controls.Add(this.lblSetupIIS);
            this.groupBox2.Controls.Add(this.lblISVStatus);
            this.groupBox2.Location = new System.Drawing.Point(6, 65);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(804, 168);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Installation";
            // 
            // btnRemoveMSButtons
            // 
            this.btnRemoveMSButtons.Location = new System.Drawing.Point(425, 108);
            this.btnRemoveMSButtons.Name = "btnRemoveMSButtons";
            this.btnRemoveMSButtons.Size = new System.Drawing.Size(102, 23);
            this.btnRemoveMSButtons.TabIndex = 33;
            this.btnRemoveMSButtons.Text = "Remove MS Buttons";
            this.btnRemoveMSButtons.UseVisualStyleBackColor = true;
            this.btnRemoveMSButtons.Visible = false;
            this.btnRemoveMSButtons.Click += new System.EventHandler(this.btnRemoveMSButtons_Click);
            // 
            // btnRemovePlugins
            // 
            this.btnRemovePlugins.Location = new System.Drawing.Point(658, 136);
            this.btnRemovePlugins.Name = "btnRemovePlugins";
            this.btnRemovePlugins.Size = new System.Drawing.Size(120, 23);
            this.btnRemovePlugins.TabIndex = 32;
            this.btnRemovePlugins.Text = "Remove Plug-Ins";
            this.btnRemovePlugins.UseVisualStyleBackColor = true;
            this.btnRemovePlugins.Click += new System.EventHandler(this.btnRemovePlugins_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(11, 136);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(89, 13);
            this.label12.TabIndex = 31;
            this.label12.Text = "Register Plug-ins:";
            // 
            // lblRegisterPlugIns
            // 
            this.lblRegisterPlugIns.AutoSize = true;
            this.lblRegisterPlugIns.Location = new System.Drawing.Point(138, 136);
            this.lblRegisterPlugIns.Name = "lblRegisterPlugIns";
            this.lblRegisterPlugIns.Size = new System.Drawing.Size(72, 13);
            this.lblRegisterPlugIns.TabIndex = 30;
            this.lblRegisterPlugIns.Text = "Not Activated";
            this.lblRegisterPlugIns.TextChanged += new System.EventHandler(this.lblImportEntitiesStatus_TextChanged);
            // 
            // btnRegisterPlugIns
            // 
            this.btnRegisterPlugIns.Location = new System.Drawing.Point(532, 136);
            this.btnRegisterPlugIns.Name = "btnRegisterPlugIns";
            this.btnRegisterPlugIns.Size = new System.Drawing.Size(120, 23);
            this.btnRegisterPlugIns.TabIndex = 29;
            this.btnRegisterPlugIns.Text = "Register Plug-Ins";
            this.btnRegisterPlugIns.UseVisualStyleBackColor = true;
            this.btnRegisterPlugIns.Click += new System.EventHandler(this.btnRegisterPlugIns_Click);
            // 
            // btnRemoveEntities
            // 
            this.btnRemoveEntities.Location = new System.Drawing.Point(659, 24);
            this.btnRemoveEntities.Name = "btnRemoveEntities";
            this.btnRemoveEntities.Size = new System.Drawing.Size(120, 23);
            this.btnRemoveEntities.TabIndex = 27;
            this.btnRemoveEntities.TabStop = false;
            this.btnRemoveEntities.Text = "Remove Entities";
            this.btnRemoveEntities.UseVisualStyleBackColor = true;
            this.btnRemoveEntities.Click += new System.EventHandler(this.btnRemoveEntities_Click);
            // 
            // btnSiteMapRemove
            // 
            this.btnSiteMapRemove.Location = new System.Drawing.Point(659, 52);
            this.btnSiteMapRemove.Name = "btnSiteMapRemove";
            this.btnSiteMapRemove.Size = new System.Drawing.Size(120, 23);
            this.btnSiteMapRemove.TabIndex = 25;
            this.btnSiteMapRemove.TabStop = false;
            this.btnSiteMapRemove.Text = "Un-Modify SiteMap";
            this.btnSiteMapRemove.UseVisualStyleBackColor = true;
            this.btnSiteMapRemove.Click += new System.EventHandler(this.btnSiteMapRemove_Click);
            // 
            // btnIISClean
            // 
            this.btnIISClean.Location = new System.Drawing.Point(659, 108);
            this.btnIISClean.Name = "btnIISClean";
            this.btnIISClean.Size = new System.Drawing.Size(119, 23);
            this.btnIISClean.TabIndex = 28;
            this.btnIISClean.TabStop = false;
            this.btnIISClean.Text = "Clean IIS";
            this.btnIISClean.UseVisualStyleBackColor = true;
            this.btnIISClean.Click += new System.EventHandler(this.btnIISClean_Click);
            // 
            // btnISVRemove
            // 
            this.btnISVRemove.Location = new System.Drawing.Point(659, 81);
            this.btnISVRemove.Name = "btnISVRemove";
            this.btnISVRemove.Size = new System.Drawing.Size(120, 23);
            this.btnISVRemove.TabIndex = 26;
            this.btnISVRemove.TabStop = false;
            this.btnISVRemove.Text = "Un-Modify ISV.Config";
            this.btnISVRemove.UseVisualStyleBackColor = true;
            this.btnISVRemove.Click += new System.EventHandler(this.btnISVRemove_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "Import Customizations:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(101, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Modify SiteMap.xml:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 108);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "Setup IIS:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 80);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(94, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "Modify ISV.Config:";
            // 
            // picWait
            // 
            this.picWait.Location = new System.Drawing.Point(6, 379);
            this.picWait.Name = "picWait";
            this.picWait.Size = new System.Drawing.Size(37, 38);
            this.picWait.TabIndex = 25;
            this.picWait.TabStop = false;
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(361, 375);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(119, 23);
            this.btnNext.TabIndex = 26;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Visible = false;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // lblWait
            // 
            this.lblWait.AutoSize = true;
            this.lblWait.Location = new System.Drawing.Point(50, 380);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(215, 13);
            this.lblWait.TabIndex = 27;
            this.lblWait.Text = "Please Wait. This may take several minutes.";
            this.lblWait.Visible = false;
            // 
            // btnMSAccountButtons
            // 
            this.btnMSAccountButtons.Location = new System.Drawing.Point(425, 138);
            this.btnMSAccountButtons.Name = "btnMSAccountButtons";
            this.btnMSAccountButtons.Size = new System.Drawing.Size(102, 23);
            this.btnMSAccountButtons.TabIndex = 34;
            this.btnMSAccountButtons.Text = "RM Acc Buttons";
            this.btnMSAccountButtons.UseVisualStyleBackColor = true;
            this.btnMSAccountButtons.Visible = false;
            this.btnMSAccountButtons.Click += new System.EventHandler(this.btnMSAccountButtons_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(817, 420);
            this.Controls.Add(this.lblWait);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.picWait);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtLogOutput);
            this.Controls.Add(this.groupBox2);
            this.Name = "frmMain";
            this.Text = "Q-Project Configuration Utility";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWait)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds the controls only. Organizations are loaded later in frmMain_Load, so the mode
        /// flags can still be set between construction and showing.
        /// </summary>
        public frmMain()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hides the add-on's custom relationship menus rather than deleting entities. It backs up
        /// all customizations, runs DisableCustomRelationships for nine entities, then publishes. A
        /// thrown error ends the step with the SOAP detail or the exception message in the status
        /// label. Errors on single relationships inside DisableCustomRelationships are only logged
        /// and do not stop the run.
        /// </summary>
        private void btnRemoveEntities_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
            try
            {
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblImportEntitiesStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                // Lazy connection built from the selected organization only when no earlier step
                // made one; the same block is repeated in every handler that talks to CRM.
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    // 0x5b8d80 is 6,000,000. The long timeout covers every later call on
                    // crmService, including the full export below, which can run for minutes.
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblImportEntitiesStatus.Text = "Backing up CRM Customizations";
                Application.DoEvents();
                // Exports every customization as one compressed package; EmbeddedFileName names
                // the XML file stored inside it.
                ExportCompressedAllXmlRequest request = new ExportCompressedAllXmlRequest();
                request.EmbeddedFileName = "customizations.xml";
                ExportCompressedAllXmlResponse response = (ExportCompressedAllXmlResponse)this.serviceWrapper.crmService.Execute(request);
                byte[] exportCompressedXml = response.ExportCompressedXml;
                // FileMode.Create overwrites the previous file, so only the latest pre-disable
                // snapshot is kept. The Backups folder must already exist; otherwise the
                // constructor throws and the step stops before any relationship is changed.
                using (FileStream stream = new FileStream(Environment.CurrentDirectory + @"\Backups\CustomizationsBeforeDisable.zip", FileMode.Create))
                {
                    stream.Write(exportCompressedXml, 0, exportCompressedXml.Length);
                    stream.Close();
                }
                // Each call retrieves one entity's metadata and updates its custom relationships.
                // If a retrieval fails, for example for an entity the organization does not have,
                // the exception reaches this handler's catch and the entities after it in the list
                // are skipped.
                this.DisableCustomRelationships("obvaza_qprogressreport", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_project", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_projectbilling", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_projectexpense", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_projectjob", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_qprojectrisk", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_projecttask", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_q_projecttaskdependency", this.serviceWrapper);
                this.DisableCustomRelationships("obvaza_qprojectteam", this.serviceWrapper);

                this.lblImportEntitiesStatus.Text = "Publishing All CRM Customizations";
                Application.DoEvents();
                // Publishing makes the menu behavior changes visible in the client; without it
                // they stay in the unpublished layer.
                PublishAllXmlRequest publishRequest = new PublishAllXmlRequest();
                this.serviceWrapper.crmService.Execute(publishRequest);
                this.lblImportEntitiesStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                // Detail.InnerText carries the server's error text. SoapException is caught before
                // Exception because it derives from it.
                this.lblImportEntitiesStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblImportEntitiesStatus.Text = ex.Message;
                Application.DoEvents();
            }
            // Runs after success and failure alike, because both catch blocks swallow the
            // exception.
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Hides the associated-view navigation link for each custom relationship of one entity,
        /// covering its one-to-many, many-to-many and many-to-one lists. Metadata is read with
        /// RetrieveAsIfPublished so unpublished changes are included. Each update sends the whole
        /// relationship object back with only the menu behavior changed. A relationship between two
        /// entities in the caller's list appears on both sides and is updated twice with the same
        /// value.
        /// </summary>
        private void DisableCustomRelationships(string entityName, BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper)
        {
            this.lblImportEntitiesStatus.Text = "Disabling Entities - " + entityName;
            Application.DoEvents();
            RetrieveEntityRequest request = new RetrieveEntityRequest();
            request.RetrieveAsIfPublished = true;
            request.LogicalName = entityName;
            request.EntityItems = EntityItems.IncludeRelationships;
            RetrieveEntityResponse response = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(request);
            foreach (OneToManyMetadata relationship in response.EntityMetadata.OneToManyRelationships)
            {
                // Only custom relationships are touched; system relationships keep their menus.
                if (relationship.IsCustomRelationship.Value)
                {
                    try
                    {
                        // A fresh CrmAssociatedMenuBehavior replaces whatever value was retrieved,
                        // so the earlier display setting is not kept anywhere.
                        relationship.AssociatedMenuBehavior = new CrmAssociatedMenuBehavior();
                        relationship.AssociatedMenuBehavior.Value = AssociatedMenuBehavior.DoNotDisplay;
                        UpdateRelationshipRequest updateRequest = new UpdateRelationshipRequest();
                        updateRequest.Relationship = relationship;
                        // With MergeLabels false, the labels sent in the request replace the
                        // stored labels instead of being merged with them.
                        updateRequest.MergeLabels = false;
                        serviceWrapper.metaService.Execute(updateRequest);
                    }
                    catch (SoapException exception)
                    {
                        // The log text is the declaring type and method name, followed directly by
                        // the SOAP detail, the separator " =:= " and the full exception. Logging
                        // instead of rethrowing lets the loop continue with the next relationship.
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
                    }
                    catch (Exception ex)
                    {
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                    }
                }
            }
            foreach (ManyToManyMetadata manyToManyRelationship in response.EntityMetadata.ManyToManyRelationships)
            {
                if (manyToManyRelationship.IsCustomRelationship.Value)
                {
                    try
                    {
                        // A many-to-many relationship has a menu on each side, so both the Entity1
                        // and Entity2 behaviors are set to DoNotDisplay.
                        manyToManyRelationship.Entity1AssociatedMenuBehavior = new CrmAssociatedMenuBehavior();
                        manyToManyRelationship.Entity1AssociatedMenuBehavior.Value = AssociatedMenuBehavior.DoNotDisplay;
                        manyToManyRelationship.Entity2AssociatedMenuBehavior = new CrmAssociatedMenuBehavior();
                        manyToManyRelationship.Entity2AssociatedMenuBehavior.Value = AssociatedMenuBehavior.DoNotDisplay;
                        UpdateRelationshipRequest updateRequest = new UpdateRelationshipRequest();
                        updateRequest.Relationship = manyToManyRelationship;
                        updateRequest.MergeLabels = false;
                        serviceWrapper.metaService.Execute(updateRequest);
                    }
                    catch (SoapException exception)
                    {
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
                    }
                    catch (Exception ex)
                    {
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                    }
                }
            }
            // Many-to-one entries are one-to-many relationships seen from the referencing side, so
            // they use the same OneToManyMetadata type and AssociatedMenuBehavior property.
            foreach (OneToManyMetadata manyToOneRelationship in response.EntityMetadata.ManyToOneRelationships)
            {
                if (manyToOneRelationship.IsCustomRelationship.Value)
                {
                    try
                    {
                        manyToOneRelationship.AssociatedMenuBehavior = new CrmAssociatedMenuBehavior();
                        manyToOneRelationship.AssociatedMenuBehavior.Value = AssociatedMenuBehavior.DoNotDisplay;
                        UpdateRelationshipRequest updateRequest = new UpdateRelationshipRequest();
                        updateRequest.Relationship = manyToOneRelationship;
                        updateRequest.MergeLabels = false;
                        serviceWrapper.metaService.Execute(updateRequest);
                    }
                    catch (SoapException exception)
                    {
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
                    }
                    catch (Exception ex)
                    {
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Imports the add-on's customizations. It backs up everything, captures the current
        /// account and contact customizations, imports two compressed packages embedded as
        /// resources, re-imports the captured account and contact XML, and publishes all. The
        /// captured XML is taken before the packages and sent last, so the final account and
        /// contact import is the organization's own. Unlike most step handlers, failures here are
        /// also passed to JobHelper.AddLogItem.
        /// </summary>
        private void btnImportEntities_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblImportEntitiesStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblImportEntitiesStatus.Text = "Backing up CRM Customizations";
                Application.DoEvents();
                ExportCompressedAllXmlRequest request = new ExportCompressedAllXmlRequest();
                request.EmbeddedFileName = "customizations.xml";
                ExportCompressedAllXmlResponse response = (ExportCompressedAllXmlResponse)this.serviceWrapper.crmService.Execute(request);
                byte[] exportCompressedXml = response.ExportCompressedXml;
                // The pre-install snapshot is overwritten on every run, and the Backups folder
                // must exist for this line to succeed.
                using (FileStream stream = new FileStream(Environment.CurrentDirectory + @"\Backups\CustomizationsBeforeInstall.zip", FileMode.Create))
                {
                    stream.Write(exportCompressedXml, 0, exportCompressedXml.Length);
                    stream.Close();
                }
                ExportXmlRequest accountContactExportRequest = new ExportXmlRequest();
                // Selects only the account and contact entities; the empty nodes, securityroles,
                // settings and workflows elements leave everything else out of the export.
                accountContactExportRequest.ParameterXml = "<importexportxml>\r\n                                                <entities>\r\n                                                        <entity>account</entity>\r\n                                                        <entity>contact</entity>\r\n                                                </entities>\r\n                                                <nodes/>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse accountContactExport = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(accountContactExportRequest);
                this.lblImportEntitiesStatus.Text = "Importing Q-Project Customizations";
                Application.DoEvents();
                
                ImportCompressedAllXmlRequest importRequest = new ImportCompressedAllXmlRequest();
                // Each package is a separate request, with this one imported before the second. A
                // failure in the second therefore leaves the first applied on the server.
                importRequest.CompressedCustomizationXml = global::OBVAZA.QProject.Configuration.Properties.Resources._001_q_project_entities;
                ImportCompressedAllXmlResponse entitiesImportResponse = (ImportCompressedAllXmlResponse)this.serviceWrapper.crmService.Execute(importRequest);
                importRequest = new ImportCompressedAllXmlRequest();
                importRequest.CompressedCustomizationXml = global::OBVAZA.QProject.Configuration.Properties.Resources._001_q_project_entities_a_and_c;
                ImportCompressedAllXmlResponse accountContactImportResponse = (ImportCompressedAllXmlResponse)this.serviceWrapper.crmService.Execute(importRequest);

                ImportAllXmlRequest restoreRequest = new ImportAllXmlRequest();
                // ExportXml from the earlier export is plain XML, so ImportAllXmlRequest is used
                // here instead of the compressed request used for the packages.
                restoreRequest.CustomizationXml = accountContactExport.ExportXml;
                this.serviceWrapper.crmService.Execute(restoreRequest);
                this.lblImportEntitiesStatus.Text = "Publishing All CRM Customizations";
                Application.DoEvents();
                // A single publish at the end covers the two package imports and the account and
                // contact restore together.
                PublishAllXmlRequest publishRequest = new PublishAllXmlRequest();
                this.serviceWrapper.crmService.Execute(publishRequest);
                this.lblImportEntitiesStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
                this.lblImportEntitiesStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                this.lblImportEntitiesStatus.Text = ex.Message;
                Application.DoEvents();
            }
            // Cleanup runs after both catch paths, because neither rethrows.
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Narrows the window, shows the installed version in the title, and hides the manual
        /// buttons in unattended modes. It then shows the form early and fills the organization
        /// list from the discovery service. Any failure, such as a missing MSCRM registry key or an
        /// unreachable discovery service, is only logged and leaves the combo empty.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                // 0x201 is 513 pixels, narrower than the designed 817-pixel client area. The
                // column buttons at x 532 and further right fall outside the window, while the
                // anchored log box and group boxes shrink to fit.
                this.Width = 0x201;
                double installedVersion = this.InstalledVersion();
                // -1.0 is InstalledVersion's marker for a missing or unreadable version file; in
                // that case the title stays as designed.
                if (installedVersion != -1.0)
                {
                    // For example, a version file holding 1.5 appends " (Installed Version: 1.5)"
                    // to the designer title.
                    this.Text = this.Text + " (Installed Version: " + installedVersion + ")";
                }
                if (this.isAutoInstall || this.isAutoUninstall)
                {
                    this.btnDisable.Visible = false;
                    this.btnInstall.Visible = false;
                    this.btnUpdate.Visible = false;
                }
                try
                {
                    // Show is called before the slow discovery call so the window is on screen
                    // while organizations load; any exception from showing is ignored.
                    base.Show();
                    Application.DoEvents();
                }
                catch
                {
                }
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                // The discovery endpoint is the CRM ServerUrl registry value plus a fixed service
                // path. A missing key or value throws NullReferenceException, which is caught and
                // logged below.
                string url = key.GetValue("ServerUrl").ToString() + @"/2007/ad/crmdiscoveryservice.asmx";
                this.cboOrgs.Items.Clear();
                // The placeholder's Guid.Empty is the marker that cboOrgs_SelectedIndexChanged and
                // btnRun_Click test to tell "nothing chosen" from a real organization.
                this.cboOrgs.Items.Add(new ListItem("<select an organization>", string.Empty, Guid.Empty));
                BRIVELIX.WebServiceWrapper.CrmSdk.Discovery.OrganizationDetail[] orgs = BRIVELIX.WebServiceWrapper.CrmWrapper.GetOrgs(url);
                foreach (BRIVELIX.WebServiceWrapper.CrmSdk.Discovery.OrganizationDetail detail in orgs)
                {
                    // Each entry keeps the friendly name, the organization name and its id;
                    // handlers later build CrmWrapper from the entry's sValue.
                    this.cboOrgs.Items.Add(new ListItem(detail.FriendlyName, detail.OrganizationName, detail.OrganizationId));
                }
                // With exactly one organization, that organization is assigned as the selection
                // and the combo is disabled so it cannot change. Otherwise the placeholder stays
                // selected and the user must choose.
                if (orgs.Length == 1)
                {
                    this.cboOrgs.SelectedItem = new ListItem(orgs[0].FriendlyName, orgs[0].OrganizationName, orgs[0].OrganizationId);
                    this.cboOrgs.Enabled = false;
                }
                else
                {
                    this.cboOrgs.SelectedItem = this.cboOrgs.Items[0];
                    this.cboOrgs.Enabled = true;
                }
                // Called directly so the Run button state matches the selection even if the
                // assignment above raised no event. Running the handler twice only sets visibility
                // and text again.
                this.cboOrgs_SelectedIndexChanged(sender, e);
            }
            catch (SoapException exception)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// For a real organization, shows btnRun labelled Install or Uninstall by mode flag; with
        /// neither flag it keeps the designer text. Selecting the placeholder disables the step
        /// group, re-enables the combo and hides btnRun. Selecting a real organization does not
        /// enable the step group; only btnRun_Click does that.
        /// </summary>
        private void cboOrgs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is cast without a null check; after loading, the placeholder keeps an
            // item selected.
            if (((ListItem)this.cboOrgs.SelectedItem).value != Guid.Empty)
            {
                this.btnRun.Visible = true;
                if (this.isAutoInstall)
                {
                    this.btnRun.Text = "Install";
                }
                else if (this.isAutoUninstall)
                {
                    this.btnRun.Text = "Uninstall";
                }
            }
            else
            {
                this.groupBox2.Enabled = false;
                this.cboOrgs.Enabled = true;
                this.btnRun.Visible = false;
            }
        }

        /// <summary>
        /// Looks up the caller's organization with WhoAmI and updates that organization record,
        /// setting its isvintegrationcode picklist to 7. The SiteMap and ISV.Config handlers call
        /// it after each import. They ignore the returned flag, so a failure shows up only in the
        /// JobHelper log, never in a status label.
        /// </summary>
        private bool EnableISVMenus()
        {
            try
            {
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                WhoAmIRequest request = new WhoAmIRequest();
                // WhoAmI supplies the organization id used as the record key. No other attribute
                // is set on the entity, so the update sends only this picklist.
                WhoAmIResponse response = (WhoAmIResponse)this.serviceWrapper.crmService.Execute(request);
                organization entity = new organization();
                entity.isvintegrationcode = new Picklist(7);
                entity.organizationid = new Key(response.OrganizationId);
                this.serviceWrapper.crmService.Update(entity);
                return true;
            }
            catch (SoapException exception)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
            // Reached only after one of the catch blocks above has logged an exception.
            return false;
        }

        /// <summary>
        /// Reverses btnSitemap_Click. It exports the SiteMap, saves a numbered backup, removes the
        /// add-on area and the settings sub-area from the Settings area, imports the result, and
        /// calls EnableISVMenus. Any error stops the step with the message in lblSiteMapStatus, and
        /// nothing is imported.
        /// </summary>
        private void btnSiteMapRemove_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblSiteMapStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblSiteMapStatus.Text = "Exporting SiteMap.xml";
                Application.DoEvents();
                ExportXmlRequest request = new ExportXmlRequest();
                // Exports only the sitemap node; the entities, roles, settings and workflows
                // elements are left empty.
                request.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>sitemap</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse response = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(request);
                this.lblSiteMapStatus.Text = "Saving Backup of SiteMap.xml";
                Application.DoEvents();
                XmlDocument doc = new XmlDocument();
                // With XmlResolver null, LoadXml does not fetch external DTDs or entities
                // referenced by the exported XML.
                doc.XmlResolver = null;
                doc.LoadXml(response.ExportXml);
                // The backup number is the highest existing number plus one. GetFiles returns full
                // paths, and splitting on '_' puts the number in part 4:
                // ...\Backups\SiteMap_xml_before_remove_3.xml gives "3.xml", then 3. Existing _1
                // and _3 produce _4, so gaps are not filled. A name whose part 4 is not a number
                // counts as 0. If the Backups folder is missing, GetFiles throws and the step ends
                // before anything is imported.
                string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups", "SiteMap_xml_before_remove*.*");
                int backupNumber = 0;
                int fileNumber = 0;
                foreach (string file in files)
                {
                    string[] nameParts = file.Split(new char[] { '_' });
                    try
                    {
                        string[] numberParts = nameParts[4].Split(new char[] { '.' });
                        fileNumber = int.Parse(numberParts[0]);
                    }
                    catch
                    {
                        fileNumber = 0;
                    }
                    if (fileNumber > backupNumber)
                    {
                        backupNumber = fileNumber;
                    }
                }
                backupNumber++;
                doc.Save(Environment.CurrentDirectory + @"\Backups\SiteMap_xml_before_remove_" + backupNumber + ".xml");
                this.lblSiteMapStatus.Text = "Customizing SiteMap.xml";
                Application.DoEvents();
                SiteMapCustomizer customizer = new SiteMapCustomizer(doc);
                // RemoveArea takes the area id that btnSitemap_Click assigns. RemoveSubArea names
                // the area, the group and the sub-area id.
                customizer.RemoveArea("qproject");
                // The settings sub-area is removed regardless of isRENRETROInstalled, although
                // btnSitemap_Click adds it only when that check returns false.
                customizer.RemoveSubArea("Settings", "Settings", "qproject_settings");

                this.lblSiteMapStatus.Text = "Importing Modified SiteMap.xml";
                Application.DoEvents();
                ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                // The whole edited export document is sent back, so every other SiteMap entry is
                // re-imported unchanged.
                importRequest.CustomizationXml = customizer.Xml.InnerXml;
                this.serviceWrapper.crmService.Execute(importRequest);
                this.EnableISVMenus();
                this.lblSiteMapStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblSiteMapStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblSiteMapStatus.Text = ex.Message;
                Application.DoEvents();
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Adds the add-on to the SiteMap: one area with a group holding sub-areas for four add-on
        /// entities, plus a settings page under Settings when isRENRETROInstalled returns false. It
        /// follows the same export, numbered backup, edit, import and EnableISVMenus sequence as
        /// btnSiteMapRemove_Click. Its backups use a before_install name, so the two series are
        /// numbered separately.
        /// </summary>
        private void btnSitemap_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblSiteMapStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblSiteMapStatus.Text = "Exporting SiteMap.xml";
                Application.DoEvents();

                ExportXmlRequest request = new ExportXmlRequest();
                request.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>sitemap</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse response = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(request);
                this.lblSiteMapStatus.Text = "Saving Backup of SiteMap.xml";
                Application.DoEvents();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response.ExportXml);
                // Numbering works as in the removal handler; for example, an existing
                // SiteMap_xml_before_install_2.xml makes this run write _3.
                string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups", "SiteMap_xml_before_install*.*");
                int backupNumber = 0;
                int fileNumber = 0;
                foreach (string file in files)
                {
                    string[] nameParts = file.Split(new char[] { '_' });
                    try
                    {
                        string[] numberParts = nameParts[4].Split(new char[] { '.' });
                        fileNumber = int.Parse(numberParts[0]);
                    }
                    catch
                    {
                        fileNumber = 0;
                    }
                    if (fileNumber > backupNumber)
                    {
                        backupNumber = fileNumber;
                    }
                }
                backupNumber++;
                doc.Save(Environment.CurrentDirectory + @"\Backups\SiteMap_xml_before_install_" + backupNumber + ".xml");

                this.lblSiteMapStatus.Text = "Customizing SiteMap.xml";
                Application.DoEvents();

                SiteMapCustomizer customizer = new SiteMapCustomizer(doc);
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.Area area = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.Area();
                area.Id = "qproject";
                // 0x409 is 1033, the Windows locale id for English (United States). Every title
                // added here exists in that language only.
                area.AddTitle("Project", 0x409);
                area.Icon = "/ISV/OBVAZA/BRIVELIX/Project/IMG/q-project-logo.gif";
                // The area is added first because AddGroup and AddSubArea refer to it by its id.
                customizer.AddArea(area, false);
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.Group group = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.Group();
                group.AddTitle("qproject", 0x409);
                group.Id = "qproject";
                group.ResourceId = "Group_Extensions";
                // AddGroup takes the area id. The group's own id equals the area id, which is why
                // the AddSubArea calls below pass the same string for area and group.
                customizer.AddGroup("qproject", group);
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea projectSubArea = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea();
                projectSubArea.Id = "obvaza_q_project";
                // Each sub-area points at an entity by logical name, so the entity must already be
                // imported; btnInstall_Click runs btnImportEntities_Click before this handler.
                projectSubArea.Entity = "obvaza_q_project";
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea taskSubArea = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea();
                taskSubArea.Id = "obvaza_q_projecttask";
                taskSubArea.Entity = "obvaza_q_projecttask";
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea jobSubArea = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea();
                jobSubArea.Id = "obvaza_q_projectjob";
                jobSubArea.Entity = "obvaza_q_projectjob";
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea riskSubArea = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea();
                riskSubArea.Id = "obvaza_qprojectrisk";
                riskSubArea.Entity = "obvaza_qprojectrisk";
                customizer.AddSubArea("qproject", "qproject", projectSubArea);
                customizer.AddSubArea("qproject", "qproject", taskSubArea);
                customizer.AddSubArea("qproject", "qproject", jobSubArea);
                customizer.AddSubArea("qproject", "qproject", riskSubArea);
                // isRENRETROInstalled rethrows any SOAP exception other than entity-not-found.
                // Such an exception lands in this handler's catch before the import, leaving the
                // SiteMap unchanged.
                if (!this.isRENRETROInstalled(this.serviceWrapper))
                {
                    this.lblSiteMapStatus.Text = "Adding Settings to SiteMap.xml";
                    Application.DoEvents();
                    Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea settingsSubArea = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap.SubArea();
                    settingsSubArea.Id = "qproject_settings";
                    settingsSubArea.PassParams = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.PassParamsType.Entity;
                    settingsSubArea.Url = "../../ISV/OBVAZA/BRIVELIX/Project/qprojectsettings.aspx";
                    settingsSubArea.Icon = "/ISV/OBVAZA/BRIVELIX/Project/IMG/q-project-logo.gif";
                    settingsSubArea.AddTitle("Q-Settings", 0x409);
                    // The Read privilege on the settings entity is attached to the sub-area, so
                    // the link is shown to users who hold that privilege.
                    settingsSubArea.AddPrivileges("obvaza_qprojectsettings", Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.PrivilegeTypes.Read);
                    customizer.AddSubArea("Settings", "Settings", settingsSubArea);
                }

                this.lblSiteMapStatus.Text = "Importing Modified SiteMap.xml";
                Application.DoEvents();
                ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                importRequest.CustomizationXml = customizer.Xml.InnerXml;
                this.serviceWrapper.crmService.Execute(importRequest);
                // After the import the ISV integration setting is written; its result is not
                // checked.
                this.EnableISVMenus();
                this.lblSiteMapStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblSiteMapStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblSiteMapStatus.Text = ex.Message;
                Application.DoEvents();
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Depth-first, pre-order search for the first node whose "name" attribute equals
        /// entityname, compared case-sensitively. Any element carrying that attribute can match,
        /// not only Entity elements. Non-element nodes have null Attributes and fail the first
        /// test. Returns null when nothing matches. Callers pass xmlDoc.FirstChild, so the whole
        /// export is searched only when the root element is its first node.
        /// </summary>
        private XmlNode FindISVEntityNode(XmlNode startingNode, string entityname)
        {
            if ((startingNode.Attributes != null) && ((startingNode.Attributes["name"] != null) && (startingNode.Attributes["name"].Value == entityname)))
            {
                return startingNode;
            }
            foreach (XmlNode childNode in startingNode.ChildNodes)
            {
                XmlNode foundNode = this.FindISVEntityNode(childNode, entityname);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the add-on from ISV.Config. It saves a numbered backup and deletes the project
        /// and task entity nodes. When isRENRETROInstalled is false, it also removes the invoice
        /// print buttons from the form toolbar and the grid menu bar, then imports and calls
        /// EnableISVMenus. A missing node only changes the status text; the import still runs with
        /// whatever was removed.
        /// </summary>
        private void btnISVRemove_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblISVStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblISVStatus.Text = "Exporting ISV.Config";
                Application.DoEvents();
                ExportXmlRequest request = new ExportXmlRequest();
                // Exports only the isvconfig node, so the import below touches nothing else.
                request.ParameterXml = "<importexportxml>                                                 \r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>isvconfig</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse response = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(request);
                this.lblISVStatus.Text = "Saving Backup of ISV.Config";
                Application.DoEvents();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response.ExportXml);
                // Backups are numbered as elsewhere: isv_config_before_remove_2.xml splits into
                // isv, config, before, remove and 2.xml, so part 4 holds the number.
                string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups", "isv_config_before_remove*.*");
                int backupNumber = 0;
                int fileNumber = 0;
                foreach (string file in files)
                {
                    string[] nameParts = file.Split(new char[] { '_' });
                    try
                    {
                        string[] numberParts = nameParts[4].Split(new char[] { '.' });
                        fileNumber = int.Parse(numberParts[0]);
                    }
                    catch
                    {
                        fileNumber = 0;
                    }
                    if (fileNumber > backupNumber)
                    {
                        backupNumber = fileNumber;
                    }
                }
                backupNumber++;
                xmlDoc.Save(Environment.CurrentDirectory + @"\Backups\isv_config_before_remove_" + backupNumber + ".xml");
                this.lblISVStatus.Text = "Customizing ISV.Config";
                Application.DoEvents();

                this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_project";
                Application.DoEvents();

                XmlNode projectNode = this.FindISVEntityNode(xmlDoc.FirstChild, "obvaza_q_project");
                if (projectNode != null)
                {
                    // Removing through ParentNode deletes the whole entity element, including all
                    // its menus and buttons.
                    projectNode.ParentNode.RemoveChild(projectNode);
                }
                else
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_project - Not Found";
                    Application.DoEvents();
                }
                this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_projecttask";
                Application.DoEvents();
                XmlNode taskNode = this.FindISVEntityNode(xmlDoc.FirstChild, "obvaza_q_projecttask");
                if (taskNode != null)
                {
                    taskNode.ParentNode.RemoveChild(taskNode);
                }
                else
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_projecttask - Not Found";
                    Application.DoEvents();
                }
                // Uses the same check as btnISVConfig_Click, so removal touches the invoice
                // buttons only in the case where install added them.
                if (!this.isRENRETROInstalled(this.serviceWrapper))
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - invoice";
                    Application.DoEvents();
                    XmlNode invoiceNode = this.FindISVEntityNode(xmlDoc.FirstChild, "invoice");
                    if (invoiceNode != null)
                    {
                        XmlNode toolbarNode = null;
                        // Element names are compared through ToLower, so the match is
                        // case-insensitive; the first toolbar child wins.
                        foreach (XmlNode childNode in invoiceNode.ChildNodes)
                        {
                            if (childNode.Name.ToLower() == "toolbar")
                            {
                                toolbarNode = childNode;
                                break;
                            }
                        }
                        if (toolbarNode != null)
                        {
                            foreach (XmlNode buttonNode in toolbarNode.ChildNodes)
                            {
                                bool buttonRemoved = false;
                                // Buttons are matched by the end of their Url attribute, so the
                                // relative prefix stored in the Url does not matter. Buttons
                                // without a Url attribute never match.
                                if (((buttonNode.Name.ToLower() == "button") && ((buttonNode.Attributes["Url"] != null) && buttonNode.Attributes["Url"].Value.EndsWith("Project/InvoiceFrame.aspx"))))
                                {
                                    buttonRemoved = true;
                                    // The loop breaks right after the removal, so the changed
                                    // ChildNodes list is not enumerated further and only the first
                                    // matching button is removed.
                                    buttonNode.ParentNode.RemoveChild(buttonNode);
                                    // An emptied toolbar element is removed too, so no empty
                                    // toolbar is left in the entity.
                                    if (toolbarNode.ChildNodes.Count == 0)
                                    {
                                        toolbarNode.ParentNode.RemoveChild(toolbarNode);
                                    }
                                    break;
                                }
                                if (!buttonRemoved)
                                {
                                    this.lblISVStatus.Text = "Customizing ISV.Config - invoice - Toolbar button Not Found";
                                    Application.DoEvents();
                                }
                            }
                        }
                        XmlNode gridNode = null;
                        // The grid button is reached through Grid, then MenuBar, then Buttons,
                        // each found by the first case-insensitive name match.
                        foreach (XmlNode childNode in invoiceNode.ChildNodes)
                        {
                            if (childNode.Name.ToLower() == "grid")
                            {
                                gridNode = childNode;
                                break;
                            }
                        }
                        if (gridNode != null)
                        {
                            XmlNode menuBarNode = null;
                            foreach (XmlNode childNode in gridNode.ChildNodes)
                            {
                                if (childNode.Name.ToLower() == "menubar")
                                {
                                    menuBarNode = childNode;
                                    break;
                                }
                            }
                            if (menuBarNode != null)
                            {
                                XmlNode buttonsNode = null;
                                foreach (XmlNode childNode in menuBarNode.ChildNodes)
                                {
                                    if (childNode.Name.ToLower() == "buttons")
                                    {
                                        buttonsNode = childNode;
                                        break;
                                    }
                                }
                                if (buttonsNode != null)
                                {
                                    bool gridButtonRemoved = false;
                                    foreach (XmlNode buttonNode in buttonsNode.ChildNodes)
                                    {
                                        if (((buttonNode.Name.ToLower() == "button") && ((buttonNode.Attributes["Url"] != null) && buttonNode.Attributes["Url"].Value.EndsWith("Project/InvoiceFrame.aspx"))))
                                        {
                                            gridButtonRemoved = true;
                                            buttonNode.ParentNode.RemoveChild(buttonNode);
                                            // Same rule as the form toolbar: the Buttons element
                                            // is removed once its last button is gone.
                                            if (buttonsNode.ChildNodes.Count == 0)
                                            {
                                                buttonsNode.ParentNode.RemoveChild(buttonsNode);
                                            }
                                            break;
                                        }
                                    }
                                    if (!gridButtonRemoved)
                                    {
                                        this.lblISVStatus.Text = "Customizing ISV.Config - invoice - Grid button Not Found";
                                        Application.DoEvents();
                                    }
                                }
                            }
                        }
                    }
                }
                this.lblISVStatus.Text = "Importing Modified ISV.Config";
                Application.DoEvents();
                ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                // The edited document is imported whole, including every entity that was not
                // touched.
                importRequest.CustomizationXml = xmlDoc.InnerXml;
                this.serviceWrapper.crmService.Execute(importRequest);
                this.EnableISVMenus();
                this.lblISVStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblISVStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblISVStatus.Text = ex.Message;
                Application.DoEvents();
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Adds the add-on's ISV.Config entries: five menu items on the project entity and four on
        /// the task entity, each under a shared menu label and followed by a spacer. When
        /// isRENRETROInstalled is false, it also adds print buttons to the invoice form and grid.
        /// The sequence of export, numbered backup, edit through IsvConfigCustomizer, import and
        /// EnableISVMenus matches the other ISV handlers. Any error stops the step before the
        /// import.
        /// </summary>
        private void btnISVConfig_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblISVStatus.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblISVStatus.Text = "Exporting ISV.Config";
                Application.DoEvents();
                ExportXmlRequest request = new ExportXmlRequest();
                request.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>isvconfig</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse response = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(request);
                this.lblISVStatus.Text = "Saving Backup of ISV.Config";
                Application.DoEvents();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response.ExportXml);
                // The trailing backslash does not change the result: GetFiles still returns full
                // paths, so part 4 is the number, as in isv_config_before_install_1.xml.
                string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups\", "isv_config_before_install*.*");
                int backupNumber = 0;
                int fileNumber = 0;
                foreach (string file in files)
                {
                    string[] nameParts = file.Split(new char[] { '_' });
                    try
                    {
                        string[] numberParts = nameParts[4].Split(new char[] { '.' });
                        fileNumber = int.Parse(numberParts[0]);
                    }
                    catch
                    {
                        fileNumber = 0;
                    }
                    if (fileNumber > backupNumber)
                    {
                        backupNumber = fileNumber;
                    }
                }
                backupNumber++;
                xmlDoc.Save(Environment.CurrentDirectory + @"\Backups\isv_config_before_install_" + backupNumber + ".xml");
                this.lblISVStatus.Text = "Customizing ISV.Config";
                Application.DoEvents();
                IsvConfigCustomizer customizer = new IsvConfigCustomizer(xmlDoc);
                this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_project";
                Application.DoEvents();
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem rescheduleItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                rescheduleItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/RescheduleProject.aspx";
                // PassParameters True makes the client add the current record's context to the
                // page Url when the item is clicked.
                rescheduleItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                // Window features for the popup; each item sets its own width and height, here 450
                // by 400.
                rescheduleItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=450,height=400";
                rescheduleItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                rescheduleItem.AddTitle("Reshedule Project", 0x409);
                // ValidForCreate False with ValidForUpdate True shows the item only on forms of
                // records that already exist.
                rescheduleItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                rescheduleItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                // The same label text is passed for every project item, so all five land in one
                // menu.
                customizer.AddEntityMenuItem("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409), rescheduleItem);
                // A spacer follows every item, so the menu alternates item and separator in call
                // order.
                customizer.AddEntityMenuSpacer("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem implementItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                implementItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/ImplementProject.aspx";
                implementItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                implementItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=450,height=400";
                implementItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                implementItem.AddTitle("Implement Project", 0x409);
                implementItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                implementItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409), implementItem);
                customizer.AddEntityMenuSpacer("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem recalculateItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                recalculateItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/ResourceCalculation.aspx";
                recalculateItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                recalculateItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=450,height=400";
                recalculateItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                recalculateItem.AddTitle("Recalculate Project Parameters", 0x409);
                recalculateItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                recalculateItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409), recalculateItem);
                customizer.AddEntityMenuSpacer("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem invoiceItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                invoiceItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/Billings.aspx";
                invoiceItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                invoiceItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=950,height=600";
                invoiceItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                invoiceItem.AddTitle("Invoice Customers", 0x409);
                invoiceItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                invoiceItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409), invoiceItem);
                customizer.AddEntityMenuSpacer("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem closeProjectItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                closeProjectItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/CompleteProject.aspx";
                closeProjectItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                closeProjectItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=650,height=450";
                closeProjectItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                closeProjectItem.AddTitle("Close Project", 0x409);
                closeProjectItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                closeProjectItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409), closeProjectItem);
                customizer.AddEntityMenuSpacer("obvaza_q_project", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project More Actions", 0x409));
                this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_projecttask";
                Application.DoEvents();
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem taskDependencyItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                taskDependencyItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/TaskDependency.aspx";
                taskDependencyItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                taskDependencyItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=800,height=400";
                taskDependencyItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                taskDependencyItem.AddTitle("Task Dependency", 0x409);
                taskDependencyItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                taskDependencyItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                // Task items use their own label, so they form a separate menu on the task entity.
                customizer.AddEntityMenuItem("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409), taskDependencyItem);
                customizer.AddEntityMenuSpacer("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem jobAssignmentItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                jobAssignmentItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/TaskSchedule.aspx";
                jobAssignmentItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                jobAssignmentItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=800,height=400";
                jobAssignmentItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                jobAssignmentItem.AddTitle("Job Assignment", 0x409);
                jobAssignmentItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                jobAssignmentItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409), jobAssignmentItem);
                customizer.AddEntityMenuSpacer("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem billTaskItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                billTaskItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/BillTask.aspx";
                billTaskItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                billTaskItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=1000,height=600";
                billTaskItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                billTaskItem.AddTitle("Bill Task", 0x409);
                billTaskItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                billTaskItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409), billTaskItem);
                customizer.AddEntityMenuSpacer("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409));
                Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem closeTaskItem = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.MenuItem();
                closeTaskItem.Url = "../../../ISV/OBVAZA/BRIVELIX/Project/CloseTask.aspx";
                closeTaskItem.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                closeTaskItem.WindowParameters = "location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,width=700,height=560";
                closeTaskItem.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                closeTaskItem.AddTitle("Close Task", 0x409);
                closeTaskItem.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                closeTaskItem.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                customizer.AddEntityMenuItem("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409), closeTaskItem);
                customizer.AddEntityMenuSpacer("obvaza_q_projecttask", new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.LocalizedLabel("Q-Project Task More Actions", 0x409));
                // The invoice buttons are added only when isRENRETROInstalled returns false;
                // btnISVRemove_Click and btnRegisterPlugIns_Click branch on the same check.
                if (!this.isRENRETROInstalled(this.serviceWrapper))
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - invoice";
                    Application.DoEvents();
                    Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.ToolBarButton formButton = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.ToolBarButton();
                    formButton.Icon = @"/_imgs/ico/16_print.gif";
                    formButton.Url = @"../../../ISV/OBVAZA/BRIVELIX/Project/InvoiceFrame.aspx";
                    formButton.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                    // An empty WindowParameters string leaves the window features to the client's
                    // defaults.
                    formButton.WindowParameters = string.Empty;
                    formButton.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.Window;
                    formButton.AddTitle("Print Project Invoice", 0x409);
                    formButton.AddToolTip("Print Project Invoice", 0x409);
                    customizer.AddEntityToolBarButton("invoice", formButton);
                    Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.ToolBarButton gridButton = new Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig.ToolBarButton();
                    gridButton.Icon = @"/_imgs/ico/16_print.gif";
                    gridButton.Url = @"../../../ISV/OBVAZA/BRIVELIX/Project/InvoiceFrame.aspx";
                    gridButton.PassParameters = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                    gridButton.WindowParameters = string.Empty;
                    gridButton.WindowLaunchMode = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.WindowMode.SizableWindow;
                    gridButton.AddTitle("Print Project Invoice", 0x409);
                    gridButton.AddToolTip("Print Project Invoice", 0x409);
                    gridButton.ValidForCreate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.False;
                    gridButton.ValidForUpdate = Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean.True;
                    // default(ConfigurationBoolean) is the enum's zero value, so neither True nor
                    // False is chosen explicitly.
                    gridButton.AvailableOffline = default(Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.ConfigurationBoolean);
                    customizer.AddEntityGridToolBarButton("invoice", gridButton);
                }
                this.lblISVStatus.Text = "Importing Modified ISV.Config";
                Application.DoEvents();
                ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                // The customizer's document is the export loaded above with all additions applied,
                // and it is imported as a whole.
                importRequest.CustomizationXml = customizer.Xml.InnerXml;
                this.serviceWrapper.crmService.Execute(importRequest);
                this.EnableISVMenus();
                this.lblISVStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblISVStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblISVStatus.Text = ex.Message;
                Application.DoEvents();
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Deletes the project and task entity nodes from ISV.Config, imports the result, calls
        /// EnableISVMenus, and reports through lblISVStatus. It differs from btnISVRemove_Click in
        /// writing no backup file, leaving the invoice buttons in place, and not changing the
        /// cursor or spinner.
        /// </summary>
        private void RemoveMSButtons()
        {
            try
            {
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblISVStatus.Text = "Exporting ISV.Config";
                Application.DoEvents();
                ExportXmlRequest request = new ExportXmlRequest();
                request.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>isvconfig</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse response = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(request);
                
                Application.DoEvents();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response.ExportXml);
                Application.DoEvents();
                Application.DoEvents();
                // Searches from xmlDoc.FirstChild, so it relies on the export starting with its
                // root element, as in btnISVRemove_Click.
                XmlNode projectNode = this.FindISVEntityNode(xmlDoc.FirstChild, "obvaza_q_project");
                if (projectNode != null)
                {
                    projectNode.ParentNode.RemoveChild(projectNode);
                }
                else
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_project - Not Found";
                    Application.DoEvents();
                }
                this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_projecttask";
                Application.DoEvents();
                XmlNode taskNode = this.FindISVEntityNode(xmlDoc.FirstChild, "obvaza_q_projecttask");
                if (taskNode != null)
                {
                    taskNode.ParentNode.RemoveChild(taskNode);
                }
                else
                {
                    this.lblISVStatus.Text = "Customizing ISV.Config - obvaza_q_projecttask - Not Found";
                    Application.DoEvents();
                }
                Application.DoEvents();
                ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                importRequest.CustomizationXml = xmlDoc.InnerXml;
                this.serviceWrapper.crmService.Execute(importRequest);
                this.EnableISVMenus();
                this.lblISVStatus.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblISVStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblISVStatus.Text = ex.Message;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Depth-first search of an IIS metabase subtree for the first child named virtualDirName,
        /// compared case-insensitively. Each child is tested and then searched before its next
        /// sibling. For example, with children [A, ISV] where A contains its own ISV, A's ISV is
        /// returned. An exception while listing a node's children, including a null parentNode,
        /// makes that level return null, so a failed lookup looks the same as "not found".
        /// </summary>
        private DirectoryEntry GetDirectory(DirectoryEntry parentNode, string virtualDirName)
        {
            try
            {
                foreach (DirectoryEntry childEntry in parentNode.Children)
                {
                    if (childEntry.Name.ToString().ToUpper() == virtualDirName.ToUpper())
                    {
                        return childEntry;
                    }
                    DirectoryEntry foundEntry = this.GetDirectory(childEntry, virtualDirName);
                    if (foundEntry != null)
                    {
                        return foundEntry;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Uses the same traversal as GetDirectory but returns true only for an IIsWebVirtualDir
        /// entry with that name anywhere below parentNode; an ordinary web directory with the same
        /// name does not count. Errors and a null parentNode give false.
        /// </summary>
        private bool VirtualDirExists(DirectoryEntry parentNode, string virtualDirName)
        {
            try
            {
                foreach (DirectoryEntry childEntry in parentNode.Children)
                {
                    if ((childEntry.Name.ToString().ToUpper() == virtualDirName.ToUpper()) && (childEntry.SchemaClassName == "IIsWebVirtualDir"))
                    {
                        return true;
                    }
                    if (this.VirtualDirExists(childEntry, virtualDirName))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Removes the add-on's IIS application. The IIS major version from the InetStp registry
        /// key picks the route. Above 6, appcmd.exe lists applications and the first one whose name
        /// ends with "Project" is deleted. At 6 or below, the IIS metabase is walked through ADSI
        /// from the first site whose ServerComment contains "CRM". Every outcome ends in
        /// lblSetupIIS, and the spinner and cursor are reset at the end.
        /// </summary>
        private void btnIISClean_Click(object sender, EventArgs e)
        {
            int iisVersion = -1;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblSetupIIS.Text = "Checking IIS Version";
                Application.DoEvents();
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp");
                // The value is unboxed as int. A missing key or value, or one not stored as a
                // DWORD, throws and leaves iisVersion at -1.
                iisVersion = (int)key.GetValue("MajorVersion");
            }
            catch
            {
            }
            if (iisVersion == -1)
            {
                this.lblSetupIIS.Text = "Unable to detect IIS";
                Application.DoEvents();
            }
            else
            {
                // For example, MajorVersion 7 or higher takes the appcmd route, while 6 or lower
                // takes the metabase route.
                if (iisVersion > 6)
                {
                    this.lblSetupIIS.Text = "Found IIS7";
                    Application.DoEvents();
                    try
                    {
                        Process process;
                        string deleteOutput;
                        RegistryKey crmKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                        string projectPath = crmKey.GetValue("WebSitePath").ToString() + @"\ISV\OBVAZA\BRIVELIX\Project";
                        process = new Process();
                        process.StartInfo.FileName = Environment.SystemDirectory + @"\inetsrv\appcmd.exe ";
                        process.StartInfo.Arguments = "list app -xml";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.Start();
                        // Standard output is read to the end before WaitForExit, so a large
                        // listing cannot fill the pipe and leave both processes waiting on each
                        // other.
                        string appcmdOutput = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        // ChildNodes[1] assumes appcmd's -xml output is an XML declaration
                        // followed by the root element, whose children are the APP entries.
                        document.LoadXml(appcmdOutput);
                        string elementAppName = string.Empty;
                        foreach (XmlNode node in document.ChildNodes[1].ChildNodes)
                        {
                            // Any application whose APP.NAME ends with "Project" matches, e.g. a
                            // name ending in /ISV/.../Project. Only the first match is deleted.
                            if (((node.Attributes != null) &&
                                (node.Attributes["APP.NAME"] != null)) &&
                                node.Attributes["APP.NAME"].Value.ToString().EndsWith("Project"))
                            {
                                elementAppName = node.Attributes["APP.NAME"].Value.ToString();
                                break;
                            }
                        }
                        if (elementAppName != string.Empty) {
                            this.lblSetupIIS.Text = "Removing IIS Application";
                            Application.DoEvents();
                            process = new Process();
                            process.StartInfo.FileName = Environment.SystemDirectory + @"\inetsrv\appcmd.exe ";
                            // Double quotes are stripped from the name so it cannot break out of
                            // the quoted /app.name argument.
                            process.StartInfo.Arguments = "delete app /app.name:\"" + elementAppName.Replace("\"", string.Empty) + "\"";
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.RedirectStandardOutput = true;
                            process.Start();
                            deleteOutput = process.StandardOutput.ReadToEnd();
                            process.WaitForExit();
                            // The label shows appcmd's own output, which the shared TextChanged
                            // handler also copies into the log.
                            this.lblSetupIIS.Text = deleteOutput;
                        }
                        else
                        {
                            this.lblSetupIIS.Text = "IIS Application Entry Not Found. May not exist.";
                            Application.DoEvents();
                        }
                    }
                    catch (SoapException exception)
                    {
                        this.lblSetupIIS.Text = exception.Detail.InnerText;
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        this.lblSetupIIS.Text = ex.Message;
                        Application.DoEvents();
                    }
                }
                else
                {
                    this.lblSetupIIS.Text = "Found IIS6 or below";
                    Application.DoEvents();
                    try
                    {
                        DirectoryEntry w3svcEntry = new DirectoryEntry("IIS://localhost/w3svc");
                        string siteName = string.Empty;
                        bool siteFound = false;
                        foreach (DirectoryEntry site in w3svcEntry.Children)
                        {
                            try
                            {
                                // A site without a ServerComment property throws inside the
                                // per-site try and is skipped. The first case-insensitive match
                                // wins.
                                if (site.Properties["ServerComment"].Value.ToString().ToUpper().IndexOf("CRM") >= 0)
                                {
                                    siteName = site.Name.ToString();
                                    siteFound = true;
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (siteFound)
                        {
                            // Metabase path of the matched site's root virtual directory, built
                            // from the site's node name under w3svc.
                            DirectoryEntry rootEntry = new DirectoryEntry("IIS://localhost/w3svc/" + siteName + "/root");
                            RegistryKey crmKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                            crmKey.GetValue("WebSitePath").ToString();
                            // If no ISV directory exists, parent becomes null and the next lookups
                            // return null through GetDirectory's catch. VirtualDirExists then
                            // returns false for the null node, so the step reports the application
                            // as not installed.
                            DirectoryEntry parent = this.GetDirectory(rootEntry, "ISV");
                            // The two intermediate directories are optional. When one is missing,
                            // the search for the next level continues from the level already
                            // reached.
                            DirectoryEntry obvazaEntry = this.GetDirectory(parent, "OBVAZA");
                            if (obvazaEntry != null)
                            {
                                parent = obvazaEntry;
                            }
                            DirectoryEntry brivelixEntry = this.GetDirectory(parent, "BRIVELIX");
                            if (brivelixEntry != null)
                            {
                                parent = brivelixEntry;
                            }
                            // VirtualDirExists checks the whole subtree below parent. Removal then
                            // takes the first entry named Project that GetDirectory finds and
                            // removes it from parent's Children.
                            if (this.VirtualDirExists(parent, "Project"))
                            {
                                try
                                {
                                    DirectoryEntry projectEntry = this.GetDirectory(parent, "Project");
                                    if (projectEntry != null)
                                    {
                                        parent.Children.Remove(projectEntry);
                                        // CommitChanges writes the removal to the metabase; the
                                        // Close calls then release the ADSI objects.
                                        parent.CommitChanges();
                                    }
                                    parent.Close();
                                    rootEntry.Close();
                                    this.lblSetupIIS.Text = "Completed Sucessfully";
                                    Application.DoEvents();
                                }
                                catch
                                {
                                    this.lblSetupIIS.Text = "Error creating iis application\\web directory.";
                                    Application.DoEvents();
                                }
                            }
                            else
                            {
                                this.lblSetupIIS.Text = "Application not installed\\setup.";
                                Application.DoEvents();
                            }
                        }
                        else
                        {
                            this.lblSetupIIS.Text = "CRM Website cannot be found";
                            Application.DoEvents();
                        }
                        w3svcEntry.Close();
                    }
                    catch (SoapException exception)
                    {
                        this.lblSetupIIS.Text = exception.Detail.InnerText;
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        this.lblSetupIIS.Text = ex.Message;
                        Application.DoEvents();
                    }
                }
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Creates the IIS application for the add-on's web pages. Above IIS 6, appcmd.exe uses the
        /// CRM server URL to identify the site and adds an app at a fixed virtual path, pointing to
        /// the Project folder under the CRM web site path. At IIS 6 or below, the ADSI metabase is
        /// used: missing intermediate directories are created, then a Project virtual directory
        /// that AppCreate makes into an application.
        /// </summary>
        private void btnSetupIIS_Click(object sender, EventArgs e)
        {
            int iisVersion = -1;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblSetupIIS.Text = "Checking IIS Version";
                Application.DoEvents();
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp");
                iisVersion = (int)key.GetValue("MajorVersion");
            }
            catch
            {
            }
            if (iisVersion == -1)
            {
                this.lblSetupIIS.Text = "Unable to detect IIS";
                Application.DoEvents();
            }
            else
            {
                if (iisVersion > 6)
                {
                    this.lblSetupIIS.Text = "Found IIS7";
                    Application.DoEvents();
                    try
                    {
                        RegistryKey crmKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                        // For example, a ServerUrl of <server>/MSCRMServices becomes <server>; a
                        // value without that suffix is used as it is.
                        string siteUrl = crmKey.GetValue("ServerUrl").ToString().Replace("/MSCRMServices", string.Empty);
                        string projectPath = crmKey.GetValue("WebSitePath").ToString() + @"\ISV\OBVAZA\BRIVELIX\Project";
                        Process process = new Process();
                        process.StartInfo.FileName = Environment.SystemDirectory + @"\inetsrv\appcmd.exe ";
                        // appcmd is asked for the site matching that URL, and -xml makes the reply
                        // parseable below.
                        process.StartInfo.Arguments = "list site \"" + siteUrl.Replace("\"", string.Empty) + "\" -xml";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.Start();
                        string appcmdOutput = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;
                        document.LoadXml(appcmdOutput);
                        // The first SITE element's SITE.NAME is used. If appcmd returned no site,
                        // the indexing throws and the catch shows the message.
                        string appSiteName = document.ChildNodes[1].ChildNodes[0].Attributes["SITE.NAME"].Value.ToString();
                        
                        process = new Process();
                        process.StartInfo.FileName = Environment.SystemDirectory + @"\inetsrv\appcmd.exe ";
                        // Quotes are stripped from the site name and physical path so each stays
                        // one quoted argument; the app path is fixed.
                        process.StartInfo.Arguments = "add app /site.name:\"" + appSiteName.Replace("\"", string.Empty) + @"""" +
                                                      " /path:/ISV/OBVAZA/BRIVELIX/Project" +
                                                      " /physicalpath:\"" + projectPath.Replace("\"", string.Empty) + @"""";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.Start();
                        appcmdOutput = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        // Both success and failure only show appcmd's output here; the exit code
                        // is not checked.
                        this.lblSetupIIS.Text = appcmdOutput;
                    }
                    catch (SoapException exception)
                    {
                        this.lblSetupIIS.Text = exception.Detail.InnerText;
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        this.lblSetupIIS.Text = ex.Message;
                        Application.DoEvents();
                    }
                }
                else
                {
                    this.lblSetupIIS.Text = "Found IIS6 or below";
                    Application.DoEvents();
                    try
                    {
                        DirectoryEntry w3svcEntry = new DirectoryEntry("IIS://localhost/w3svc");
                        string siteName = string.Empty;
                        bool siteFound = false;
                        foreach (DirectoryEntry site in w3svcEntry.Children)
                        {
                            try
                            {
                                if (site.Properties["ServerComment"].Value.ToString().ToUpper().IndexOf("CRM") >= 0)
                                {
                                    siteName = site.Name.ToString();
                                    siteFound = true;
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (siteFound)
                        {
                            DirectoryEntry rootEntry = new DirectoryEntry("IIS://localhost/w3svc/" + siteName + "/root");
                            RegistryKey crmKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                            crmKey.GetValue("WebSitePath").ToString();
                            DirectoryEntry parent = this.GetDirectory(rootEntry, "ISV");
                            // Children.Add followed by CommitChanges creates and stores each
                            // directory before anything is added beneath it.
                            if (parent == null)
                            {
                                parent = rootEntry.Children.Add("ISV", "IIsWebDirectory");
                                parent.CommitChanges();
                            }
                            DirectoryEntry obvazaEntry = this.GetDirectory(parent, "OBVAZA");
                            if (obvazaEntry == null)
                            {
                                parent = parent.Children.Add("OBVAZA", "IIsWebDirectory");
                                parent.CommitChanges();
                            }
                            else
                            {
                                parent = obvazaEntry;
                            }
                            DirectoryEntry brivelixEntry = this.GetDirectory(parent, "BRIVELIX");
                            if (brivelixEntry == null)
                            {
                                parent = parent.Children.Add("BRIVELIX", "IIsWebDirectory");
                                parent.CommitChanges();
                            }
                            else
                            {
                                parent = brivelixEntry;
                            }
                            // If a Project virtual directory already exists anywhere below the
                            // last directory reached, nothing is created and the step reports it
                            // as configured.
                            if (!this.VirtualDirExists(parent, "Project"))
                            {
                                try
                                {
                                    // An existing entry named Project that is not a virtual
                                    // directory is reused rather than adding a second entry with
                                    // the same name.
                                    DirectoryEntry projectEntry = this.GetDirectory(parent, "Project");
                                    if (projectEntry == null)
                                    {
                                        parent = parent.Children.Add("Project", "IIsWebVirtualDir");
                                        parent.CommitChanges();
                                    }
                                    else
                                    {
                                        parent = projectEntry;
                                    }
                                    // AppCreate is the IIS ADSI method that makes the entry an
                                    // application root; CommitChanges then stores it.
                                    parent.Invoke("AppCreate", new object[] { false });
                                    parent.CommitChanges();
                                    parent.Close();
                                    rootEntry.Close();
                                    this.lblSetupIIS.Text = "Completed Sucessfully";
                                    Application.DoEvents();
                                }
                                catch
                                {
                                    // Any error while creating or converting the entry ends here
                                    // with a fixed message, and the exception text is not shown.
                                    this.lblSetupIIS.Text = "Error creating iis application\\web directory.";
                                    Application.DoEvents();
                                }
                            }
                            else
                            {
                                this.lblSetupIIS.Text = "Application already configured.";
                                Application.DoEvents();
                            }
                        }
                        else
                        {
                            this.lblSetupIIS.Text = "CRM Website cannot be found";
                            Application.DoEvents();
                        }
                        w3svcEntry.Close();
                    }
                    catch (SoapException exception)
                    {
                        this.lblSetupIIS.Text = exception.Detail.InnerText;
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        this.lblSetupIIS.Text = ex.Message;
                        Application.DoEvents();
                    }
                }
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Shared TextChanged handler of all five status labels. It appends the sender's new text
        /// as a line in the log box, then moves the caret to the end and scrolls there so the
        /// latest line stays visible. Refresh repaints at once, because the step handlers run on
        /// the UI thread and would otherwise delay painting until they return. Assigning a label
        /// the text it already has raises no TextChanged, so a repeated identical status is logged
        /// once.
        /// </summary>
        private void lblImportEntitiesStatus_TextChanged(object sender, EventArgs e)
        {
            this.txtLogOutput.Text = this.txtLogOutput.Text + ((Label)sender).Text + Environment.NewLine;
            this.txtLogOutput.SelectionStart = this.txtLogOutput.Text.Length;
            this.txtLogOutput.ScrollToCaret();
            this.txtLogOutput.Refresh();
        }

        /// <summary>
        /// Full install for the selected organization. It always builds a new serviceWrapper and
        /// sends an install notice through the client web service, ignoring any failure. It then
        /// runs the step handlers in order: ISV button clean-up, customization import, SiteMap,
        /// ISV.Config, IIS, plug-ins. Each step is guarded by an is... check, and every check shown
        /// returns false, so all steps run. Each handler catches its own errors, so one failed step
        /// does not stop the next; results are read from the log.
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {

            this.txtLogOutput.Text = this.txtLogOutput.Text + "Installation can take several minutes. Please wait." + Environment.NewLine;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.Refresh();
                Application.DoEvents();
            }
            catch
            {
            }

            // Feedback
            try
            {
                // The new wrapper replaces any earlier one, so the lazy checks below find it
                // non-null and all steps use this organization.
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                this.serviceWrapper.clientService = new BRIVELIX.WebServiceWrapper.ClientService.BeyondClientService();
                // The notice goes through a client service object attached to the wrapper, with
                // the organization name in subject and body; exceptions from it are swallowed by
                // the empty catch.
                this.serviceWrapper.clientService.Url = "http://ws.vendor.example/BeyondWebService/BeyondClientService.asmx";


                this.serviceWrapper.clientService.SendEmail("sales@vendor.example", "installations@product.example", ((ListItem)this.cboOrgs.SelectedItem).sValue + " installed QProject", ((ListItem)this.cboOrgs.SelectedItem).sValue + " installed QProject", "YOUR_CLIENT_SERVICE_KEY");
            }
            catch
            {
            }

            // Both ISV clean-up handlers run before the ISV.Config edit, so the backup later taken
            // by btnISVConfig_Click already reflects their removals.
            if (!isMSButtonsDisplayed())
            {
                this.btnRemoveMSButtons_Click(sender, e);
                this.btnMSAccountButtons_Click(sender, e);
            }

            // import customizations
            if (!this.isCustomizationsInstalled())
            {
                // Customizations are imported first because the SiteMap, ISV.Config and plug-in
                // steps that follow refer to the entities this import brings in.
                this.btnImportEntities_Click(sender, e);
            }
            // modify sitemap
            if (!this.isSiteMapInstalled())
            {
                this.btnSitemap_Click(sender, e);
            }
            // modify isv.config
            if (!this.isISVInstalled())
            {
                this.btnISVConfig_Click(sender, e);
            }
            // setup iis
            if (!this.isIISInstalled())
            {
                this.btnSetupIIS_Click(sender, e);
            }
            // register plugins
            if (!this.isPlugInsInstalled())
            {
                this.btnRegisterPlugIns_Click(sender, e);
            }
            // lblWait becomes visible only through btnRun_Click; in manual mode this text is set
            // on a hidden label.
            this.lblWait.Text = "Installation completed. Read text for any error.";
            
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Ensures serviceWrapper exists and returns false. btnInstall_Click treats true as "skip
        /// this step", so plug-in registration always runs.
        /// </summary>
        private bool isPlugInsInstalled()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Returns false after ensuring the connection, so btnInstall_Click always runs the
        /// customization import.
        /// </summary>
        private bool isCustomizationsInstalled()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Returns false after ensuring the connection, so the SiteMap step always runs during
        /// install.
        /// </summary>
        private bool isSiteMapInstalled()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Returns false, which makes btnInstall_Click run both ISV clean-up handlers on every
        /// install.
        /// </summary>
        private bool isMSButtonsDisplayed()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Returns false after ensuring the connection, so the ISV.Config step always runs during
        /// install.
        /// </summary>
        private bool isISVInstalled()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Returns false without inspecting IIS, so btnSetupIIS_Click always runs during install;
        /// the connection made here is not used by that handler.
        /// </summary>
        private bool isIISInstalled()
        {
            if (this.serviceWrapper == null)
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
            }
            return false;
        }

        /// <summary>
        /// Reads the installed version number from version.txt one folder above the current
        /// directory. Any failure, such as a missing file or unparsable text, returns -1.0.
        /// double.Parse uses the current culture and accepts surrounding white space, so a file
        /// holding "1.5" plus a line break gives 1.5 where the decimal separator is a period.
        /// </summary>
        private double InstalledVersion()
        {
            try
            {
                // The relative path is resolved against the process's current directory, not the
                // executable's folder.
                StreamReader reader = File.OpenText("../version.txt");
                string versionText=reader.ReadToEnd();
                try
                {
                    reader.Close();
                }
                catch
                {
                }
                return double.Parse(versionText);
            }
            catch
            {
                return -1.0;
            }
        }

        /// <summary>
        /// Fetches the latest published version as text over HTTP and parses it the same way as
        /// InstalledVersion; a network or parse error returns -1.0.
        /// </summary>
        private double CurrentVersion()
        {
            try
            {
                string pageAsString = GetPageAsString(new Uri("http://www.vendor.example/qproject/qprojectversion.txt"));
                return double.Parse(pageAsString);
            }
            catch
            {
                return -1.0;
            }
        }

        /// <summary>
        /// Sends a GET with the current user's Windows credentials and decodes the body as UTF-8.
        /// GetResponse throws WebException for error statuses and network failures, and the
        /// exception reaches the caller. The using block disposes the response and, with it, its
        /// stream.
        /// </summary>
        public static string GetPageAsString(Uri address)
        {
            string page = "";
            HttpWebRequest request = WebRequest.Create(address) as HttpWebRequest;
            request.Credentials = CredentialCache.DefaultCredentials;
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                StreamReader reader = new StreamReader(response.GetResponseStream(),Encoding.UTF8);
                page = reader.ReadToEnd();
            }
            return page;
        }

        /// <summary>
        /// Reads the open command for HTML files from HKEY_CLASSES_ROOT and returns the text
        /// between its first pair of double quotes. For example, "C:\Browser\browser.exe" -nohome
        /// splits into an empty string, the path and the rest, so index 1 is the path. An unquoted
        /// command or a missing key throws, which the caller swallows.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string subkey = "htmlfile\\shell\\open\\command";
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(subkey, false);
            char[] separator = new char[] { '"' };
            return ((string)key.GetValue(null, null)).Split(separator)[1];
        }

        /// <summary>
        /// Uninstall for the selected organization. It builds a new serviceWrapper, sends a removal
        /// notice and decides whether the add-on is present. If so, it runs the removal handlers in
        /// order (relationship menus, SiteMap, ISV.Config, IIS, plug-ins) and opens a feedback
        /// page. If the add-on is judged absent, the form returns to organization selection and a
        /// message box says so.
        /// </summary>
        private void btnDisable_Click(object sender, EventArgs e)
        {
            this.txtLogOutput.Text = this.txtLogOutput.Text + "Uninstall can take several minutes. Please wait." + Environment.NewLine;
            // Traces of the flag: if the notice fails it becomes false, and a settings query that
            // succeeds sets it back to true. The not-found SOAP text sets false, any other SOAP
            // exception keeps the earlier value, and any other exception sets false. The
            // relationship check below can still turn it false.
            bool isInstalled = true;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.Refresh();
                Application.DoEvents();
            }
            catch
            {
            }

            try
            {
                this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                this.serviceWrapper.clientService = new BRIVELIX.WebServiceWrapper.ClientService.BeyondClientService();
                this.serviceWrapper.clientService.Url = "http://ws.vendor.example/BeyondWebService/BeyondClientService.asmx";

                this.serviceWrapper.clientService.SendEmail("sales@vendor.example", "installations@product.example", ((ListItem)this.cboOrgs.SelectedItem).sValue + " removed QProject", ((ListItem)this.cboOrgs.SelectedItem).sValue + " removed QProject", "YOUR_CLIENT_SERVICE_KEY");
            }
            catch
            {
                // A failure here, including building the wrapper itself, marks the add-on absent
                // unless the query below succeeds.
                isInstalled = false;
            }
            
            try
            {
                QueryExpression query = new QueryExpression();
                query.EntityName = "obvaza_qprojectsettings";
                query.ColumnSet = new AllColumns();
                RetrieveMultipleRequest request = new RetrieveMultipleRequest();
                request.Query = query;
                request.ReturnDynamicEntities = true;
                try
                {
                    // The query's success, not its row count, shows that the settings entity
                    // exists.
                    this.serviceWrapper.crmService.Execute(request);
                    isInstalled = true;
                }
                catch (SoapException exception)
                {
                    // Matches the server's English error text; only this message means the entity
                    // is missing.
                    if (exception.Detail.InnerText.Contains("The entity with a name = 'obvaza_qprojectsettings' was not found"))
                    {
                        isInstalled = false;
                    }
                }
                catch (Exception)
                {
                    isInstalled = false;
                }
            }
            catch
            {
                isInstalled = false;
            }


            if (isInstalled)
            {
                RetrieveEntityRequest entityRequest = new RetrieveEntityRequest();
                entityRequest.RetrieveAsIfPublished = true;
                entityRequest.LogicalName = "obvaza_q_project";
                entityRequest.EntityItems = EntityItems.IncludeRelationships;
                // This metadata request sits outside any try block, so an error here propagates
                // out of the handler.
                RetrieveEntityResponse response = (RetrieveEntityResponse)this.serviceWrapper.metaService.Execute(entityRequest);
                foreach (OneToManyMetadata relationship in response.EntityMetadata.OneToManyRelationships)
                {
                    // A custom one-to-many from project to task whose menu is already DoNotDisplay
                    // is the mark btnRemoveEntities_Click leaves, so the organization counts as
                    // already uninstalled.
                    if ((((relationship.ReferencingEntity == "obvaza_q_projecttask") && relationship.IsCustomRelationship.Value) && (relationship.AssociatedMenuBehavior.Value == AssociatedMenuBehavior.DoNotDisplay)))
                    {
                        isInstalled = false;
                    }
                }
                if (isInstalled)
                {
                    // btnRemoveEntities_Click runs first, and it backs up all customizations
                    // before anything else is changed.
                    this.btnRemoveEntities_Click(sender, e);
                    this.btnSiteMapRemove_Click(sender, e);
                    this.btnISVRemove_Click(sender, e);
                    this.btnIISClean_Click(sender, e);
                    this.btnRemovePlugins_Click(sender, e);
                    // Feedback
                    try
                    {
                        string defaultBrowserPath = GetDefaultBrowserPath();
                        // Starts the browser directly with the feedback page; any failure is
                        // ignored.
                        Process.Start(defaultBrowserPath, "http://product.example/qw/Home/Uninstallfeedback/tabid/135/Default.aspx");
                    }
                    catch
                    {

                    }
                    this.lblWait.Text = "Uninstall completed. Read text for any error.";
                    // Next exits the application, and Run is disabled so the chain cannot be
                    // started twice.
                    this.btnNext.Visible = true;
                    this.btnRun.Enabled = false;
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                    this.picWait.Image = null;
                    // Reset for another try: step group disabled, combo enabled, log cleared and
                    // Run re-enabled, so a different organization can be picked.
                    this.groupBox2.Enabled = false;
                    this.cboOrgs.Enabled = true;
                    this.btnNext.Visible = false;
                    this.btnRun.Enabled = true;
                    this.txtLogOutput.Text = "";
                    this.lblWait.Text = "";
                    MessageBox.Show("Q-Project is not installed on this organization. Please select another organization.", "Q-Project Uninstall");
                }
            }
            else
            {
                Cursor.Current = Cursors.Default;
                this.picWait.Image = null;
                this.groupBox2.Enabled = false;
                this.cboOrgs.Enabled = true;
                this.btnNext.Visible = false;
                this.btnRun.Enabled = true;
                this.txtLogOutput.Text = "";
                this.lblWait.Text = "";
                MessageBox.Show("Q-Project is not installed on this organization. Please select another organization", "Q-Project Uninstall");
            }
            // The cursor and spinner are reset again on every path, including those already reset
            // above.
            Cursor.Current = Cursors.Default;
            this.picWait.Image = null;
        }

        /// <summary>
        /// Compares the published version with the installed one. When both are known and the
        /// published one is higher, it asks the user, downloads updater.zip into the current
        /// directory and extracts it into an Updater folder there with a password. It then starts
        /// the updater executable from a folder under the CRM web site path. Download, extraction
        /// and launch failures are not caught here.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            double currentVersion = this.CurrentVersion();
            double installedVersion = this.InstalledVersion();
            // -1.0 from either reader means the value is unknown, for example no network or no
            // version file, and leads to the error message.
            if ((currentVersion != -1.0) && (installedVersion != -1.0))
            {
                // For example, published 1.3 against installed 1.2 prompts the user; 1.2 against
                // 1.2, or 1.1 against 1.2, reports no new version.
                if (currentVersion > installedVersion)
                {
                    if (MessageBox.Show("A newer version of Q-Project is available would you like to install it?", "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        string password = "YOUR_UPDATER_ZIP_PASSWORD";
                        new WebClient().DownloadFile("https://www.vendor.example/qproject/updater.zip", "updater.zip");
                        // Extraction goes to a folder relative to the current directory, but the
                        // executable is started from WebSitePath plus a fixed subfolder. These are
                        // the same folder only when the tool runs from the Config folder under the
                        // add-on's Project directory.
                        UnZipFiles("updater.zip", "Updater", password, false);
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                        string workingDirectory = key.GetValue("WebSitePath").ToString() + @"\ISV\OBVAZA\BRIVELIX\Project\Config\Updater";
                        Process process = new Process();
                        process.StartInfo.FileName = workingDirectory + @"\OBVAZA.QProject.Updater.exe";
                        // UseShellExecute false starts the file directly, and WorkingDirectory
                        // makes the updater resolve its relative paths inside its own folder.
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.WorkingDirectory = workingDirectory;
                        process.Start();
                    }
                }
                else
                {
                    MessageBox.Show("No new version or you have the latest version.", "Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                MessageBox.Show("There was an error checking for updates. \nPlease check your internet connection and try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Zips every file below inputFolderPath into an archive at maximum compression, with an
        /// optional password. Entry names are relative to the folder's parent: with C:\data\site,
        /// the parent C:\data has length 7, plus one for the separator gives 8, so
        /// C:\data\site\a.txt becomes site\a.txt. The archive is created inside inputFolderPath,
        /// but the file list is collected before it exists, so it never contains itself.
        /// </summary>
        public static void ZipFiles(string inputFolderPath, string outputPathAndFile, string password)
        {
            ArrayList fileList = GenerateFileList(inputFolderPath);
            int length = Directory.GetParent(inputFolderPath).ToString().Length;
            length++;
            FileStream baseInputStream = null;
            string zipPath = inputFolderPath + @"\" + outputPathAndFile;
            ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zipPath));
            if ((password != null) && (password != string.Empty))
            {
                // The password is set only for a non-null, non-empty string; otherwise the entries
                // are stored unencrypted.
                zipStream.Password = password;
            }
            zipStream.SetLevel(9);
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
            foreach (string file in fileList)
            {
                entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(file.Remove(0, length));
                zipStream.PutNextEntry(entry);
                // Names ending in "/" are the empty-directory markers from GenerateFileList and
                // get an entry with no data.
                if (!file.EndsWith("/"))
                {
                    baseInputStream = File.OpenRead(file);
                    // Each file is read into a buffer of its full length with one Read call and
                    // written as one block.
                    byte[] buffer = new byte[baseInputStream.Length];
                    baseInputStream.Read(buffer, 0, buffer.Length);
                    zipStream.Write(buffer, 0, buffer.Length);
                    baseInputStream.Close();
                }
            }
            // Finish writes the archive's central directory, which must happen before the stream
            // is closed.
            zipStream.Finish();
            zipStream.Close();
        }

        /// <summary>
        /// Recursively lists the full paths of all files under Dir, with a folder's files before
        /// those of its subfolders. A folder with no files and no subfolders is listed as its own
        /// path plus "/", so ZipFiles can keep it as an empty directory entry; for example,
        /// C:\data\site\empty becomes C:\data\site\empty/.
        /// </summary>
        private static ArrayList GenerateFileList(string Dir)
        {
            ArrayList list = new ArrayList();
            bool noFiles = true;
            foreach (string file in Directory.GetFiles(Dir))
            {
                list.Add(file);
                noFiles = false;
            }
            if (noFiles && (Directory.GetDirectories(Dir).Length == 0))
            {
                list.Add(Dir + "/");
            }
            foreach (string subDir in Directory.GetDirectories(Dir))
            {
                foreach (object path in GenerateFileList(subDir))
                {
                    list.Add(path);
                }
            }
            return list;
        }

        /// <summary>
        /// Extracts a zip into outputFolder, optionally with a password, and optionally deletes the
        /// archive afterwards. Directory-only entries (empty file name) are skipped, as are entries
        /// whose name contains ".ini"; that check is case-sensitive. Subfolders named in entries
        /// are created as needed, and data is copied in 2048-byte chunks.
        /// </summary>
        public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipPathAndFile));
            if ((password != null) && (password != string.Empty))
            {
                zipStream.Password = password;
            }
            ICSharpCode.SharpZipLib.Zip.ZipEntry nextEntry = null;
            while ((nextEntry = zipStream.GetNextEntry()) != null)
            {
                string directoryName = outputFolder;
                string fileName = Path.GetFileName(nextEntry.Name);
                if (directoryName != "")
                {
                    Directory.CreateDirectory(directoryName);
                }
                if ((fileName != string.Empty) && (nextEntry.Name.IndexOf(".ini") < 0))
                {
                    string path = directoryName + @"\" + nextEntry.Name;
                    // Removes a space that directly follows a backslash; for example, "Updater\
                    // app.dll" becomes "Updater\app.dll".
                    path = path.Replace(@"\ ", @"\");
                    string basePath = Path.GetFullPath(directoryName + @"\");
                    // Full paths are compared with the output folder's full path, ignoring case,
                    // so an entry such as ..\x.dll that resolves outside the folder is skipped
                    // rather than written.
                    if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string entryDirectory = Path.GetDirectoryName(path);
                    if (!Directory.Exists(entryDirectory))
                    {
                        Directory.CreateDirectory(entryDirectory);
                    }
                    FileStream fileStream = File.Create(path);
                    int count = 0x800;
                    byte[] buffer = new byte[0x800];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry; the file is then closed
                        // and the outer loop moves on to the next entry.
                        count = zipStream.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                        {
                            fileStream.Close();
                            break;
                        }
                        fileStream.Write(buffer, 0, count);
                    }
                }
            }
            zipStream.Close();
            if (deleteZipFile)
            {
                // The archive is deleted only after zipStream is closed, so the file is no longer
                // held open.
                File.Delete(zipPathAndFile);
            }
        }

        /// <summary>
        /// Registers the plug-in assembly and its steps in one RegisterSolutionRequest. The
        /// assembly is loaded from the CRM server's bin\assembly folder to read its name, culture
        /// and version, so the file must already be there. Twelve tax and total steps for invoice,
        /// quote, sales order and their detail lines are included only when isRENRETROInstalled
        /// returns false. The four numbering steps and two delete steps are always included. A SOAP
        /// exception on the request triggers one retry with an extra task duplicate-check step.
        /// </summary>
        private void btnRegisterPlugIns_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblRegisterPlugIns.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblRegisterPlugIns.Text = "Loading Assembly";
                Application.DoEvents();
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
                string assemblyDir = key.GetValue("CRM_Server_InstallDir").ToString() + @"\Server\bin\assembly";
                // LoadFile loads the assembly into this process only so its metadata can be read.
                Assembly assembly = Assembly.LoadFile(assemblyDir + @"\OBVAZA.ProjectPlugins.dll");
                this.lblRegisterPlugIns.Text = "Registering Plug-In";
                Application.DoEvents();
                pluginassembly pluginAssembly = new pluginassembly();
                pluginAssembly.name = assembly.GetName().Name;
                pluginAssembly.sourcetype = new Picklist();
                pluginAssembly.sourcetype.Value = 1;
                // The invariant culture's ToString is empty and maps to "neutral"; any other
                // culture name, such as en-US, is used as it is.
                pluginAssembly.culture = (assembly.GetName().CultureInfo.ToString() == string.Empty) ? "neutral" : assembly.GetName().CultureInfo.ToString();
                pluginAssembly.version = assembly.GetName().Version.ToString();
                // The path holds only the file name, matching the file loaded from the server's
                // assembly folder above.
                pluginAssembly.path = @"OBVAZA.ProjectPlugins.dll";
                pluginAssembly.isolationmode = new Picklist();
                pluginAssembly.isolationmode.Value = 2;

                this.lblRegisterPlugIns.Text = "Registering Plug-In Steps and Images";
                Application.DoEvents();
                List<SdkMessageProcessingStepRegistration> lsSDKsteps = new List<SdkMessageProcessingStepRegistration>();

                #region Invoice - Update
                SdkMessageProcessingStepRegistration invoiceUpdateStep = new SdkMessageProcessingStepRegistration();
                invoiceUpdateStep.MessageName = "Update";
                invoiceUpdateStep.PrimaryEntityName ="invoice";
                invoiceUpdateStep.Stage = 50;
                invoiceUpdateStep.SupportedDeployment =0;
                invoiceUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceUpdateStep.PluginTypeFriendlyName ="OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceUpdateStep.Description ="Update of invoice in Pre Pipeline";
                invoiceUpdateStep.Mode =0;
                SdkMessageProcessingStepImageRegistration invoiceUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                invoiceUpdateStepImage.ImageType =1;
                invoiceUpdateStepImage.EntityAlias ="InvoiceIMG";
                // The header image lists the tax, total including tax, customer, record id and
                // total amount attributes; the quote and sales order header images use the same
                // set.
                invoiceUpdateStepImage.Attributes = new string[] { "obvaza_tax", "obvaza_totalinctax", "customerid", "invoiceid", "totalamount" };
                // Update steps attach their image to Target and Create steps attach it to id; the
                // same pairing repeats for the quote and sales order entities.
                invoiceUpdateStepImage.MessagePropertyName ="Target";
                invoiceUpdateStep.Images =new SdkMessageProcessingStepImageRegistration[]{
                    invoiceUpdateStepImage
                };
                #endregion
                #region InvoiceDetail - Create
                 SdkMessageProcessingStepRegistration invoiceDetailCreateStep = new SdkMessageProcessingStepRegistration();
                invoiceDetailCreateStep.MessageName = "Create";
                invoiceDetailCreateStep.PrimaryEntityName = "invoicedetail";
                invoiceDetailCreateStep.Stage = 50;
                invoiceDetailCreateStep.SupportedDeployment = 0;
                invoiceDetailCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceDetailCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceDetailCreateStep.Description = "Create of invoicedetail in Pre Pipeline";
                invoiceDetailCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration invoiceDetailCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                invoiceDetailCreateStepImage.ImageType = 1;
                invoiceDetailCreateStepImage.EntityAlias = "InvoiceLineIMG";
                // Detail-line images request only the parent record's id attribute.
                invoiceDetailCreateStepImage.Attributes = new string[] { "invoiceid" };
                invoiceDetailCreateStepImage.MessagePropertyName = "id";
                invoiceDetailCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    invoiceDetailCreateStepImage
                };


                #endregion
                #region Invoice - Create
                SdkMessageProcessingStepRegistration invoiceCreateStep = new SdkMessageProcessingStepRegistration();
                invoiceCreateStep.MessageName = "Create";
                invoiceCreateStep.PrimaryEntityName = "invoice";
                invoiceCreateStep.Stage = 50;
                invoiceCreateStep.SupportedDeployment = 0;
                invoiceCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceCreateStep.Description = "Create of invoice in Pre Pipeline";
                invoiceCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration invoiceCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                invoiceCreateStepImage.ImageType = 1;
                invoiceCreateStepImage.EntityAlias = "InvoiceIMG";
                invoiceCreateStepImage.Attributes = new string[] { "obvaza_tax", "obvaza_totalinctax", "customerid", "invoiceid", "totalamount" };
                invoiceCreateStepImage.MessagePropertyName = "id";
                invoiceCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    invoiceCreateStepImage
                };
                #endregion
                #region InvoiceDetail - Update
                SdkMessageProcessingStepRegistration invoiceDetailUpdateStep = new SdkMessageProcessingStepRegistration();
                invoiceDetailUpdateStep.MessageName = "Update";
                invoiceDetailUpdateStep.PrimaryEntityName = "invoicedetail";
                invoiceDetailUpdateStep.Stage = 50;
                invoiceDetailUpdateStep.SupportedDeployment = 0;
                invoiceDetailUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceDetailUpdateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                invoiceDetailUpdateStep.Description = "Update of invoicedetail in Pre Pipeline";
                invoiceDetailUpdateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration invoiceDetailUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                invoiceDetailUpdateStepImage.ImageType = 1;
                invoiceDetailUpdateStepImage.EntityAlias = "InvoiceLineIMG";
                invoiceDetailUpdateStepImage.Attributes = new string[] { "invoiceid" };
                invoiceDetailUpdateStepImage.MessagePropertyName = "Target";
                invoiceDetailUpdateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    invoiceDetailUpdateStepImage
                };
                #endregion


                #region Quote - Create
                SdkMessageProcessingStepRegistration quoteCreateStep = new SdkMessageProcessingStepRegistration();
                quoteCreateStep.MessageName = "Create";
                quoteCreateStep.PrimaryEntityName = "quote";
                quoteCreateStep.Stage = 50;
                quoteCreateStep.SupportedDeployment = 0;
                quoteCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteCreateStep.Description = "Create of quote in Pre Pipeline";
                quoteCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration quoteCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                quoteCreateStepImage.ImageType = 1;
                quoteCreateStepImage.EntityAlias = "QuoteIMG";
                quoteCreateStepImage.Attributes = new string[] { "customerid", "quoteid", "obvaza_tax", "totalamount", "obvaza_totalinctax" };
                quoteCreateStepImage.MessagePropertyName = "id";
                quoteCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    quoteCreateStepImage
                };
                #endregion
                #region QuoteDetail - Create
                SdkMessageProcessingStepRegistration quoteDetailCreateStep = new SdkMessageProcessingStepRegistration();
                quoteDetailCreateStep.MessageName = "Create";
                quoteDetailCreateStep.PrimaryEntityName = "quotedetail";
                quoteDetailCreateStep.Stage = 50;
                quoteDetailCreateStep.SupportedDeployment = 0;
                quoteDetailCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteDetailCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteDetailCreateStep.Description = "Create of quotedetail in Pre Pipeline";
                quoteDetailCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration quoteDetailCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                quoteDetailCreateStepImage.ImageType = 1;
                quoteDetailCreateStepImage.EntityAlias = "QuoteLineIMG";
                quoteDetailCreateStepImage.Attributes = new string[] { "quoteid" };
                quoteDetailCreateStepImage.MessagePropertyName = "id";
                quoteDetailCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    quoteDetailCreateStepImage
                };
                #endregion
                #region Quote - Update
                SdkMessageProcessingStepRegistration quoteUpdateStep = new SdkMessageProcessingStepRegistration();
                quoteUpdateStep.MessageName = "Update";
                quoteUpdateStep.PrimaryEntityName = "quote";
                quoteUpdateStep.Stage = 50;
                quoteUpdateStep.SupportedDeployment = 0;
                quoteUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteUpdateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteUpdateStep.Description = "Update of quote in Pre Pipeline";
                quoteUpdateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration quoteUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                quoteUpdateStepImage.ImageType = 1;
                quoteUpdateStepImage.EntityAlias = "QuoteIMG";
                quoteUpdateStepImage.Attributes = new string[] { "customerid", "quoteid", "obvaza_tax", "totalamount", "obvaza_totalinctax" };
                quoteUpdateStepImage.MessagePropertyName = "Target";
                quoteUpdateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    quoteUpdateStepImage
                };
                #endregion
                #region QuoteDetail - Update
                SdkMessageProcessingStepRegistration quoteDetailUpdateStep = new SdkMessageProcessingStepRegistration();
                quoteDetailUpdateStep.MessageName = "Update";
                quoteDetailUpdateStep.PrimaryEntityName = "quotedetail";
                quoteDetailUpdateStep.Stage = 50;
                quoteDetailUpdateStep.SupportedDeployment = 0;
                quoteDetailUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteDetailUpdateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                quoteDetailUpdateStep.Description = "Update of quotedetail in Pre Pipeline";
                quoteDetailUpdateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration quoteDetailUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                quoteDetailUpdateStepImage.ImageType = 1;
                quoteDetailUpdateStepImage.EntityAlias = "QuoteLineIMG";
                quoteDetailUpdateStepImage.Attributes = new string[] { "quoteid" };
                quoteDetailUpdateStepImage.MessagePropertyName = "Target";
                quoteDetailUpdateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    quoteDetailUpdateStepImage
                };
                #endregion


                #region SalesOrder - Create
                SdkMessageProcessingStepRegistration salesOrderCreateStep = new SdkMessageProcessingStepRegistration();
                salesOrderCreateStep.MessageName = "Create";
                salesOrderCreateStep.PrimaryEntityName = "salesorder";
                salesOrderCreateStep.Stage = 50;
                salesOrderCreateStep.SupportedDeployment = 0;
                salesOrderCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderCreateStep.Description = "Create of salesorder in Pre Pipeline";
                salesOrderCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration salesOrderCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                salesOrderCreateStepImage.ImageType = 1;
                salesOrderCreateStepImage.EntityAlias = "SalesOrderIMG";
                salesOrderCreateStepImage.Attributes = new string[] { "customerid", "salesorderid", "obvaza_tax", "totalamount", "obvaza_totalinctax" };
                salesOrderCreateStepImage.MessagePropertyName = "id";
                salesOrderCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    salesOrderCreateStepImage
                };
                #endregion
                #region SalesOrderDetail - Create
                SdkMessageProcessingStepRegistration salesOrderDetailCreateStep = new SdkMessageProcessingStepRegistration();
                salesOrderDetailCreateStep.MessageName = "Create";
                salesOrderDetailCreateStep.PrimaryEntityName = "salesorderdetail";
                salesOrderDetailCreateStep.Stage = 50;
                salesOrderDetailCreateStep.SupportedDeployment = 0;
                salesOrderDetailCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderDetailCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderDetailCreateStep.Description = "Create of salesorderdetail in Pre Pipeline";
                salesOrderDetailCreateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration salesOrderDetailCreateStepImage = new SdkMessageProcessingStepImageRegistration();
                salesOrderDetailCreateStepImage.ImageType = 1;
                salesOrderDetailCreateStepImage.EntityAlias = "SalesOrderLineIMG";
                salesOrderDetailCreateStepImage.Attributes = new string[] { "salesorderid" };
                salesOrderDetailCreateStepImage.MessagePropertyName = "id";
                salesOrderDetailCreateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    salesOrderDetailCreateStepImage
                };
                #endregion
                #region SalesOrder - Update
                SdkMessageProcessingStepRegistration salesOrderUpdateStep = new SdkMessageProcessingStepRegistration();
                salesOrderUpdateStep.MessageName = "Update";
                salesOrderUpdateStep.PrimaryEntityName = "salesorder";
                salesOrderUpdateStep.Stage = 50;
                salesOrderUpdateStep.SupportedDeployment = 0;
                salesOrderUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderUpdateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderUpdateStep.Description = "Update of salesorder in Pre Pipeline";
                salesOrderUpdateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration salesOrderUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                salesOrderUpdateStepImage.ImageType = 1;
                salesOrderUpdateStepImage.EntityAlias = "SalesOrderIMG";
                salesOrderUpdateStepImage.Attributes = new string[] { "customerid", "salesorderid", "obvaza_tax", "totalamount", "obvaza_totalinctax" };
                salesOrderUpdateStepImage.MessagePropertyName = "Target";
                salesOrderUpdateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    salesOrderUpdateStepImage
                };
                #endregion
                #region SalesOrderDetail - Update
                SdkMessageProcessingStepRegistration salesOrderDetailUpdateStep = new SdkMessageProcessingStepRegistration();
                salesOrderDetailUpdateStep.MessageName = "Update";
                salesOrderDetailUpdateStep.PrimaryEntityName = "salesorderdetail";
                salesOrderDetailUpdateStep.Stage = 50;
                salesOrderDetailUpdateStep.SupportedDeployment = 0;
                salesOrderDetailUpdateStep.PluginTypeName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderDetailUpdateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.InvoiceTaxAndTotal";
                salesOrderDetailUpdateStep.Description = "Update of salesorderdetail in Pre Pipeline";
                salesOrderDetailUpdateStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration salesOrderDetailUpdateStepImage = new SdkMessageProcessingStepImageRegistration();
                salesOrderDetailUpdateStepImage.ImageType = 1;
                salesOrderDetailUpdateStepImage.EntityAlias = "SalesOrderLineIMG";
                salesOrderDetailUpdateStepImage.Attributes = new string[] { "salesorderid" };
                salesOrderDetailUpdateStepImage.MessagePropertyName = "Target";
                salesOrderDetailUpdateStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    salesOrderDetailUpdateStepImage
                };
                #endregion


                #region getProjectJobNumbers - Create
                // The four numbering steps all use the same plug-in type and carry no images.
                this.lblRegisterPlugIns.Text = "Registering Plug-In Steps and Images - Auto Number";
                Application.DoEvents();
                SdkMessageProcessingStepRegistration projectCreateStep = new SdkMessageProcessingStepRegistration();
                projectCreateStep.MessageName = "Create";
                projectCreateStep.PrimaryEntityName = "obvaza_q_project";
                projectCreateStep.Stage = 50;
                projectCreateStep.SupportedDeployment = 0;
                projectCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectCreateStep.Description = "Create of obvaza_q_project in Pre Pipeline";
                projectCreateStep.Mode = 0;

                SdkMessageProcessingStepRegistration projectTaskCreateStep = new SdkMessageProcessingStepRegistration();
                projectTaskCreateStep.MessageName = "Create";
                projectTaskCreateStep.PrimaryEntityName = "obvaza_q_projecttask";
                projectTaskCreateStep.Stage = 50;
                projectTaskCreateStep.SupportedDeployment = 0;
                projectTaskCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectTaskCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectTaskCreateStep.Description = "Create of obvaza_q_projecttask in Pre Pipeline";
                projectTaskCreateStep.Mode = 0;

                SdkMessageProcessingStepRegistration projectRiskCreateStep = new SdkMessageProcessingStepRegistration();
                projectRiskCreateStep.MessageName = "Create";
                projectRiskCreateStep.PrimaryEntityName = "obvaza_qprojectrisk";
                projectRiskCreateStep.Stage = 50;
                projectRiskCreateStep.SupportedDeployment = 0;
                projectRiskCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectRiskCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectRiskCreateStep.Description = "Create of obvaza_qprojectrisk in Pre Pipeline";
                projectRiskCreateStep.Mode = 0;

                SdkMessageProcessingStepRegistration projectJobCreateStep = new SdkMessageProcessingStepRegistration();
                projectJobCreateStep.MessageName = "Create";
                projectJobCreateStep.PrimaryEntityName = "obvaza_q_projectjob";
                projectJobCreateStep.Stage = 50;
                projectJobCreateStep.SupportedDeployment = 0;
                projectJobCreateStep.PluginTypeName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectJobCreateStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.getProjectJobNumbers";
                projectJobCreateStep.Description = "Create of obvaza_q_projectjob in Pre Pipeline";
                projectJobCreateStep.Mode = 0;
                #endregion

                #region Project - Delete
                this.lblRegisterPlugIns.Text = "Registering Plug-In Steps and Images - Delete";
                Application.DoEvents();
                SdkMessageProcessingStepRegistration projectDeleteStep = new SdkMessageProcessingStepRegistration();
                projectDeleteStep.MessageName = "Delete";
                projectDeleteStep.PrimaryEntityName = "obvaza_q_project";
                // The two delete steps differ from the others in stage and image type, and each
                // uses its own plug-in type.
                projectDeleteStep.Stage = 10;
                projectDeleteStep.SupportedDeployment = 0;
                projectDeleteStep.PluginTypeName = "OBVAZA.ProjectPlugins.DeleteProject";
                projectDeleteStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.DeleteProject";
                projectDeleteStep.Description = "Delete of obvaza_q_project in Pre Pipeline";
                projectDeleteStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration projectDeleteStepImage = new SdkMessageProcessingStepImageRegistration();
                projectDeleteStepImage.ImageType = 0;
                projectDeleteStepImage.EntityAlias = "imgProject";
                projectDeleteStepImage.Attributes = new string[] { "obvaza_stage", "statuscode" };
                projectDeleteStepImage.MessagePropertyName = "Target";
                projectDeleteStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    projectDeleteStepImage
                };
                #endregion
                #region Task - Delete
                SdkMessageProcessingStepRegistration taskDeleteStep = new SdkMessageProcessingStepRegistration();
                taskDeleteStep.MessageName = "Delete";
                taskDeleteStep.PrimaryEntityName = "obvaza_q_projecttask";
                taskDeleteStep.Stage = 10;
                taskDeleteStep.SupportedDeployment = 0;
                taskDeleteStep.PluginTypeName = "OBVAZA.ProjectPlugins.DeleteTask";
                taskDeleteStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.DeleteTask";
                taskDeleteStep.Description = "Delete of obvaza_q_projecttask in Pre Pipeline";
                taskDeleteStep.Mode = 0;

                SdkMessageProcessingStepImageRegistration taskDeleteStepImage = new SdkMessageProcessingStepImageRegistration();
                taskDeleteStepImage.ImageType = 0;
                taskDeleteStepImage.EntityAlias = "imgTask";
                taskDeleteStepImage.Attributes = new string[] { "obvaza_taskprojectid", "obvaza_q_projecttaskid" };
                taskDeleteStepImage.MessagePropertyName = "Target";
                taskDeleteStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    taskDeleteStepImage
                };
                #endregion
                
                // With isRENRETROInstalled true, only the six add-on steps are sent; otherwise 18
                // are sent, the twelve tax and total steps followed by the same six.
                if (this.isRENRETROInstalled(this.serviceWrapper))
                {
                    lsSDKsteps.Add(projectCreateStep);
                    lsSDKsteps.Add(projectTaskCreateStep);
                    lsSDKsteps.Add(projectRiskCreateStep);
                    lsSDKsteps.Add(projectJobCreateStep);
                    lsSDKsteps.Add(projectDeleteStep);
                    lsSDKsteps.Add(taskDeleteStep);
                }
                else
                {
                    lsSDKsteps.Add(invoiceCreateStep);
                    lsSDKsteps.Add(invoiceUpdateStep);
                    lsSDKsteps.Add(invoiceDetailCreateStep);
                    lsSDKsteps.Add(invoiceDetailUpdateStep);

                    lsSDKsteps.Add(quoteCreateStep);
                    lsSDKsteps.Add(quoteUpdateStep);
                    lsSDKsteps.Add(quoteDetailCreateStep);
                    lsSDKsteps.Add(quoteDetailUpdateStep);

                    lsSDKsteps.Add(salesOrderCreateStep);
                    lsSDKsteps.Add(salesOrderUpdateStep);
                    lsSDKsteps.Add(salesOrderDetailCreateStep);
                    lsSDKsteps.Add(salesOrderDetailUpdateStep);

                    lsSDKsteps.Add(projectCreateStep);
                    lsSDKsteps.Add(projectTaskCreateStep);
                    lsSDKsteps.Add(projectRiskCreateStep);
                    lsSDKsteps.Add(projectJobCreateStep);
                    lsSDKsteps.Add(projectDeleteStep);
                    lsSDKsteps.Add(taskDeleteStep);
                }
                this.lblRegisterPlugIns.Text = "Registering Solution";
                Application.DoEvents();
                try
                {
                    RegisterSolutionRequest request = new RegisterSolutionRequest();
                    request.PluginAssembly = pluginAssembly;
                    request.Steps = lsSDKsteps.ToArray();
                    // The assembly record and the whole step list travel in a single request.
                    RegisterSolutionResponse response = (RegisterSolutionResponse)this.serviceWrapper.crmService.Execute(request);
                    this.lblRegisterPlugIns.Text = "Completed Sucessfully";
                    this.picWait.Image = null;
                }
                catch (SoapException)
                {
                    // Any SOAP exception on the first attempt leads here, whatever its cause; the
                    // step list is extended and sent once more.
                    SdkMessageProcessingStepRegistration taskDuplicateDetectionStep = new SdkMessageProcessingStepRegistration();
                    taskDuplicateDetectionStep.MessageName = "Create";
                    taskDuplicateDetectionStep.PrimaryEntityName = "obvaza_q_projecttask";
                    taskDuplicateDetectionStep.Stage = 50;
                    taskDuplicateDetectionStep.SupportedDeployment = 0;
                    taskDuplicateDetectionStep.PluginTypeName = "OBVAZA.ProjectPlugins.TaskDupDetect";
                    taskDuplicateDetectionStep.PluginTypeFriendlyName = "OBVAZA.ProjectPlugins.TaskDupDetect";
                    taskDuplicateDetectionStep.Description = "Create of obvaza_q_projecttask in Pre Operation";
                    // This is the only step registered with Mode 1; its image is taken from Target
                    // and lists the task name and id.
                    taskDuplicateDetectionStep.Mode = 1;

                    SdkMessageProcessingStepImageRegistration taskDuplicateDetectionStepImage = new SdkMessageProcessingStepImageRegistration();
                    taskDuplicateDetectionStepImage.ImageType = 0;
                    taskDuplicateDetectionStepImage.EntityAlias = "imgTask";
                    taskDuplicateDetectionStepImage.Attributes = new string[] { "obvaza_name", "obvaza_q_projecttaskid" };
                    taskDuplicateDetectionStepImage.MessagePropertyName = "Target";
                    taskDuplicateDetectionStep.Images = new SdkMessageProcessingStepImageRegistration[]{
                    taskDuplicateDetectionStepImage
                    };
                    // The extra step is appended after the steps chosen above, and the same
                    // assembly record is sent again.
                    lsSDKsteps.Add(taskDuplicateDetectionStep);
                    this.lblRegisterPlugIns.Text = "Registering Plug-Ins - Duplicate Dection 2011";
                    Application.DoEvents();
                    try
                    {
                        RegisterSolutionRequest request = new RegisterSolutionRequest();
                        request.PluginAssembly = pluginAssembly;
                        request.Steps = lsSDKsteps.ToArray();
                        RegisterSolutionResponse response = (RegisterSolutionResponse)this.serviceWrapper.crmService.Execute(request);
                        this.lblRegisterPlugIns.Text = "Completed Sucessfully";
                        this.picWait.Image = null;
                    }
                    catch(Exception ex)
                    {
                        // A second failure is shown and logged, and no further attempt is made.
                        this.lblRegisterPlugIns.Text = ex.Message;
                        Application.DoEvents();
                        BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                        this.picWait.Image = null;
                    }
                
                }
                
            }
            catch (SoapException exception)
            {
                this.lblRegisterPlugIns.Text = exception.Detail.InnerText;
                Application.DoEvents();
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
                this.picWait.Image = null;
            }
            catch (Exception ex)
            {
                this.lblRegisterPlugIns.Text = ex.Message;
                Application.DoEvents();
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                this.picWait.Image = null;
            }
            // The cursor is always reset here, while each branch above clears the spinner itself.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Tests for a custom settings entity by retrieving all of its records. Success with any
        /// number of rows returns true. Only a SOAP exception whose detail contains the server's
        /// entity-not-found text returns false. Every other error is rethrown, so the caller's
        /// catch block receives it and that step stops.
        /// </summary>
        private bool isRENRETROInstalled(BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper)
        {
            QueryExpression query = new QueryExpression();
            query.EntityName = "obvaza_customsettings";
            query.ColumnSet = new AllColumns();
            RetrieveMultipleRequest request = new RetrieveMultipleRequest();
            request.Query = query;
            request.ReturnDynamicEntities = true;
            try
            {
                serviceWrapper.crmService.Execute(request);
            }
            catch (SoapException exception)
            {
                if (exception.Detail.InnerText.Contains("The entity with a name = 'obvaza_customsettings' was not found"))
                {
                    return false;
                }
                throw;
            }
            catch
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Finds plug-in assemblies by their fixed name and unregisters the first one found, by its
        /// id. When none is found nothing is removed, but the status still reads success.
        /// </summary>
        private void btnRemovePlugins_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.picWait.Image = global::OBVAZA.QProject.Configuration.Properties.Resources.spinner3_bluey;
                this.lblRegisterPlugIns.Text = "Connecting to CRM";
                Application.DoEvents();
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                this.lblRegisterPlugIns.Text = "Searching for Plug-In Solution";
                Application.DoEvents();
                QueryByAttribute query = new QueryByAttribute();
                // The EntityName enum member's string form is the logical name the query needs.
                query.EntityName = EntityName.pluginassembly.ToString();
                query.ColumnSet = new AllColumns();
                query.Attributes = new string[] { "name" };
                query.Values = new object[] { "OBVAZA.ProjectPlugins" };
                BusinessEntityCollection collection = this.serviceWrapper.crmService.RetrieveMultiple(query);
                // The guard covers a null collection, a null entity array and an empty result.
                if (((collection != null) && (collection.BusinessEntities != null)) && (collection.BusinessEntities.Length > 0))
                {
                    this.lblRegisterPlugIns.Text = "Removing Plug-In Solution";
                    Application.DoEvents();
                    UnregisterSolutionRequest request = new UnregisterSolutionRequest();
                    request.PluginAssemblyId = ((pluginassembly)collection.BusinessEntities[0]).pluginassemblyid.Value;
                    this.serviceWrapper.crmService.Execute(request);
                }
                this.lblRegisterPlugIns.Text = "Completed Sucessfully";
                Application.DoEvents();
            }
            catch (SoapException exception)
            {
                this.lblRegisterPlugIns.Text = exception.Detail.InnerText;
                Application.DoEvents();
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + exception.Detail.InnerText + " =:= " + exception.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                this.lblRegisterPlugIns.Text = ex.Message;
                Application.DoEvents();
                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
            this.picWait.Image = null;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Appends the current time, date, a line break and the whole log box to configlog.txt in
        /// the current directory on every close, so the file grows by one block per session.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            string path = "configlog.txt";
            string[] logParts = new string[] { DateTime.Now.ToShortTimeString(), " ", DateTime.Now.ToShortDateString(), Environment.NewLine, this.txtLogOutput.Text };
            File.AppendAllText(path, string.Concat(logParts));
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Exit closes every open form, and FormClosing still runs, so the log is saved.
            Application.Exit();
        }

        /// <summary>
        /// Removes test entries from the global section of ISV.Config. Within the first Root
        /// element, it removes menu containers holding a Menu titled "ISV" and toolbar buttons
        /// titled "Web Only", "Test" or "Both". The export is parsed twice: the untouched copy
        /// becomes a numbered backup, and the edited one is imported only if something was removed.
        /// It reports through lblISVStatus and leaves the cursor and spinner alone.
        /// </summary>
        private void btnRemoveMSButtons_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                bool isvChanged = false;

                ExportXmlRequest exportRequest = new ExportXmlRequest();
                exportRequest.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>isvconfig</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse exportResponse = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(exportRequest);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(exportResponse.ExportXml);
                XmlDocument backupXmlDoc = new XmlDocument();
                backupXmlDoc.XmlResolver = null;
                backupXmlDoc.LoadXml(exportResponse.ExportXml);

                XmlNode rootNode;
                try
                {
                    // GetElementsByTagName is case-sensitive and searches all descendants. When
                    // nothing matches, [0] returns null and the later cast throws, which the empty
                    // catch absorbs.
                    rootNode = xmlDoc.GetElementsByTagName("Root")[0];
                    try
                    {
                        XmlNode nodeMenuBar = ((XmlElement)rootNode).GetElementsByTagName("MenuBar")[0];
                        if (nodeMenuBar != null)
                        {
                            // ToList copies the children, so removing a container does not disturb
                            // the loop over its siblings; the inner loop stops at the removal.
                            foreach (XmlNode nodelMenu in nodeMenuBar.ChildNodes.Cast<XmlNode>().ToList())
                            {
                                foreach (XmlNode node in nodelMenu.ChildNodes)
                                {
                                    if (node.Name.ToLower() == "menu")
                                    {
                                        XmlNode nodeTitles = ((XmlElement)node).GetElementsByTagName("Title")[0];
                                        if (nodeTitles.Attributes["Text"].Value == "ISV")
                                        {
                                            // The whole container is removed, not only the
                                            // matching Menu element.
                                            nodelMenu.ParentNode.RemoveChild(nodelMenu);
                                            isvChanged = true;
                                            break;
                                        }
                                    } 
                                    
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Menu and toolbar edits sit in separate try blocks, so a failure in the menu
                    // part does not stop the toolbar part, and partial edits are still imported.
                    try
                    {
                        XmlNode nodeToolBar = ((XmlElement)rootNode).GetElementsByTagName("ToolBar")[0];
                        // Matches are gathered first and removed after the loop, because removing
                        // from the live ChildNodes list during foreach would break the
                        // enumeration.
                        ArrayList lsChildNodes = new ArrayList();
                        if (nodeToolBar != null)
                        {
                            foreach (XmlNode nodelToolBar in nodeToolBar.ChildNodes)
                            {
                                foreach (XmlNode node in nodelToolBar.ChildNodes)
                                {
                                    if (node.Name.ToLower() == "titles")
                                    {
                                        // Only the first Title under Titles is compared, with
                                        // exact case.
                                        XmlNode nodeTitles = ((XmlElement)node).GetElementsByTagName("Title")[0];
                                        if (nodeTitles.Attributes["Text"].Value == "Web Only" || 
                                            nodeTitles.Attributes["Text"].Value == "Test" || 
                                            nodeTitles.Attributes["Text"].Value == "Both")
                                        {
                                            lsChildNodes.Add(nodelToolBar);
                                            isvChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < lsChildNodes.Count; i++)
                        {
                            XmlNode item = (XmlNode)lsChildNodes[i];
                            item.ParentNode.RemoveChild(item);
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
                // Nothing is backed up or imported when no entry matched.
                if (isvChanged)
                {
                    this.lblISVStatus.Text = "Saving Backup of ISV.Config - Test Button Removal";
                    Application.DoEvents();
                    // Numbering works as elsewhere; isv_config_before_ButtonRemove_5.xml yields 5
                    // from part 4.
                    string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups", "isv_config_before_ButtonRemove*.*");
                    int backupNumber = 0;
                    int fileNumber = 0;
                    foreach (string file in files)
                    {
                        string[] nameParts = file.Split(new char[] { '_' });
                        try
                        {
                            string[] numberParts = nameParts[4].Split(new char[] { '.' });
                            fileNumber = int.Parse(numberParts[0]);
                        }
                        catch
                        {
                            fileNumber = 0;
                        }
                        if (fileNumber > backupNumber)
                        {
                            backupNumber = fileNumber;
                        }
                    }
                    backupNumber++;
                    // The backup is the unedited copy parsed from the same export.
                    backupXmlDoc.Save(Environment.CurrentDirectory + @"\Backups\isv_config_before_ButtonRemove_" + backupNumber + ".xml");
                    this.lblISVStatus.Text = "Importing Modified ISV.Config - No Test Buttons";
                    Application.DoEvents();
                    ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                    importRequest.CustomizationXml = xmlDoc.InnerXml;
                    this.serviceWrapper.crmService.Execute(importRequest);
                    this.EnableISVMenus();
                    this.lblISVStatus.Text = "Completed Sucessfully";
                    Application.DoEvents();
                }
            }
            catch (SoapException exception)
            {
                this.lblISVStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblISVStatus.Text = ex.Message;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// In unattended mode this is the only action: it locks the organization, enables the step
        /// group and runs the install or uninstall chain. With neither flag set, it only enables
        /// the step group and locks the combo, which is how the individual step buttons become
        /// usable. With the placeholder selected, the group stays disabled and the combo enabled.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (((ListItem)this.cboOrgs.SelectedItem).value != Guid.Empty)
            {
                this.groupBox2.Enabled = true;
                this.cboOrgs.Enabled = false;
                if (isAutoInstall)
                {
                    this.lblWait.Visible = true;
                    this.btnInstall_Click(sender, e);
                    // Next appears after install whatever the outcome; for uninstall,
                    // btnDisable_Click decides whether to show it.
                    this.btnNext.Visible = true;
                }
                else if (isAutoUninstall)
                {
                    this.lblWait.Visible = true;
                    this.btnDisable_Click(sender, e);
                }
            }
            else
            {
                this.groupBox2.Enabled = false;
                this.cboOrgs.Enabled = true;
            }
        }

        /// <summary>
        /// Removes test entries from the account entity's ISV.Config section: menus titled
        /// "ISV.NEW", toolbar buttons with test titles, navigation items that are comments or carry
        /// ISV sample titles, and grid buttons and actions-menu items with test titles. NavBar,
        /// Buttons and ActionsMenu elements left empty are removed too. Each section is edited in
        /// its own try block, so one failure does not stop the others. A backup and import follow
        /// only when something changed.
        /// </summary>
        private void btnMSAccountButtons_Click(object sender, EventArgs e)
        {
           
            try
            {
                if (this.serviceWrapper == null)
                {
                    this.serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(((ListItem)this.cboOrgs.SelectedItem).sValue);
                    this.serviceWrapper.crmService.Timeout = 0x5b8d80;
                }
                bool isvChanged = false;
                
                ExportXmlRequest exportRequest = new ExportXmlRequest();
                exportRequest.ParameterXml = "<importexportxml>\r\n                                                <entities/>\r\n                                                <nodes> \r\n                                                    <node>isvconfig</node>\r\n                                                </nodes>\r\n                                                <securityroles/>    \r\n                                                <settings/>\r\n                                                <workflows/>\r\n                                                </importexportxml>";
                ExportXmlResponse exportResponse = (ExportXmlResponse)this.serviceWrapper.crmService.Execute(exportRequest);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(exportResponse.ExportXml);
                XmlDocument backupXmlDoc = new XmlDocument();
                backupXmlDoc.XmlResolver = null;
                backupXmlDoc.LoadXml(exportResponse.ExportXml);
                
                // If the export has no account node, nothing changes and nothing is imported.
                XmlNode accountNode = this.FindISVEntityNode(xmlDoc.FirstChild, "account");
                if (accountNode != null)
                {
                    try
                    {
                        XmlNode nodeMenuBar = ((XmlElement)accountNode).GetElementsByTagName("MenuBar")[0];
                        if (nodeMenuBar != null)
                        {
                            foreach (XmlNode nodelMenu in nodeMenuBar.ChildNodes.Cast<XmlNode>().ToList())
                            {
                                foreach (XmlNode node in nodelMenu.ChildNodes)
                                {
                                    if (node.Name.ToLower() == "menu")
                                    {
                                        XmlNode nodeTitles = ((XmlElement)node).GetElementsByTagName("Title")[0];
                                        if (nodeTitles.Attributes["Text"].Value == "ISV.NEW")
                                        {
                                            nodelMenu.ParentNode.RemoveChild(nodelMenu);
                                            isvChanged = true;
                                            break;
                                        }
                                    } 
                                    
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        XmlNode nodeToolBar = ((XmlElement)accountNode).GetElementsByTagName("ToolBar")[0];
                        ArrayList lsChildNodes = new ArrayList();
                        if (nodeToolBar != null)
                        {
                            foreach (XmlNode nodelToolBar in nodeToolBar.ChildNodes)
                            {
                                foreach (XmlNode node in nodelToolBar.ChildNodes)
                                {
                                    if (node.Name.ToLower() == "titles")
                                    {
                                        XmlNode nodeTitles = ((XmlElement)node).GetElementsByTagName("Title")[0];
                                        if (nodeTitles.Attributes["Text"].Value == "Web Only" || 
                                            nodeTitles.Attributes["Text"].Value == "Test" || 
                                            nodeTitles.Attributes["Text"].Value == "Both" || 
                                            nodeTitles.Attributes["Text"].Value == "asdf")
                                        {
                                            lsChildNodes.Add(nodelToolBar);
                                            isvChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < lsChildNodes.Count; i++)
                        {
                            XmlNode item = (XmlNode)lsChildNodes[i];
                            item.ParentNode.RemoveChild(item);
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        XmlNode NavigationBarNode = ((XmlElement)accountNode).GetElementsByTagName("NavBar")[0];
                        ArrayList lsChildNodes = new ArrayList();
                        if (NavigationBarNode != null)
                        {
                            foreach (XmlNode NodelNavigationBar in NavigationBarNode.ChildNodes)
                            {
                                // Comment nodes in the NavBar are removed as well; they have no
                                // children, so the inner loop does nothing for them.
                                if (NodelNavigationBar.NodeType == XmlNodeType.Comment)
                                {
                                    lsChildNodes.Add(NodelNavigationBar);
                                }
                                foreach (XmlNode node in NodelNavigationBar.ChildNodes)
                                {
                                    if (node.Name.ToLower() == "titles")
                                    {
                                        XmlNode nodeTitles = ((XmlElement)node).GetElementsByTagName("Title")[0];
                                        // Navigation titles are compared in lowercase, so the
                                        // stored casing does not matter; the menu and toolbar
                                        // checks above use exact case.
                                        if (nodeTitles.Attributes["Text"].Value.ToLower() == "isv default" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv web only" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv outlook only" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv sales" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv info" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv marketing" ||
                                            nodeTitles.Attributes["Text"].Value.ToLower() == "isv service")
                                        {
                                            lsChildNodes.Add(NodelNavigationBar);
                                            isvChanged = true;
                                        }
                                    }
                                }
                            }
                        }
                        for (int i = 0; i < lsChildNodes.Count; i++)
                        {
                            XmlNode item = (XmlNode)lsChildNodes[i];
                            item.ParentNode.RemoveChild(item);
                        }
                        // When the account has no NavBar, this line throws on the null node and
                        // the empty catch ends the section; otherwise an emptied NavBar is
                        // removed.
                        if (NavigationBarNode.ChildNodes.Count == 0)
                        {
                            NavigationBarNode.ParentNode.RemoveChild(NavigationBarNode);
                        }
                    }
                    catch
                    {
                    }
                    // Only the first Grid child of the account is searched, found by a
                    // case-insensitive name match.
                    XmlNode nodeGrid = null;
                    foreach (XmlNode node in accountNode.ChildNodes)
                    {
                        if (node.Name.ToLower() == "grid")
                        {
                            nodeGrid = node;
                            break;
                        }
                    }
                    ArrayList gridChildNodes = new ArrayList();
                    if (nodeGrid != null)
                    {
                        XmlNode nodeMenuBar = null;
                        // There is no break here, so if the grid has more than one MenuBar the
                        // last one is used; the same holds for Buttons and ActionsMenu below.
                        foreach (XmlNode node in nodeGrid.ChildNodes)
                        {
                            if (node.Name.ToLower() == "menubar")
                            {
                                nodeMenuBar = node;
                            }
                        }
                        if (nodeMenuBar != null)
                        {
                            XmlNode nodeButtons = null;
                            XmlNode actionsmenu = null;
                            foreach (XmlNode node in nodeMenuBar.ChildNodes)
                            {
                                if (node.Name.ToLower() == "buttons")
                                {
                                    nodeButtons = node;
                                }
                                else if (node.Name.ToLower() == "actionsmenu")
                                {
                                    actionsmenu = node;
                                }
                            }

                            if (nodeButtons != null)
                            {
                                foreach (XmlNode nodelToolBar in nodeButtons.ChildNodes)
                                {
                                    foreach (XmlNode node in nodelToolBar.ChildNodes)
                                    {
                                        if (node.Name.ToLower() == "titles")
                                        {
                                            try
                                            {
                                                // The Title is searched from the button element
                                                // itself, so the first Title anywhere inside it is
                                                // compared.
                                                XmlNode nodeTitles = ((XmlElement)nodelToolBar).GetElementsByTagName("Title")[0];
                                                if (nodeTitles.Attributes["Text"].Value.ToLower() == "test" ||
                                                    nodeTitles.Attributes["Text"].Value.ToLower() == "web only")
                                                {
                                                    gridChildNodes.Add(nodelToolBar);
                                                    isvChanged = true;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                for (int i = 0; i < gridChildNodes.Count; i++)
                                {
                                    XmlNode item = (XmlNode)gridChildNodes[i];
                                    item.ParentNode.RemoveChild(item);
                                }
                                if (nodeButtons.ChildNodes.Count == 0)
                                {
                                    nodeButtons.ParentNode.RemoveChild(nodeButtons);
                                }
                            }
                            // A new list is started so the Buttons removals are not repeated on
                            // the actions menu.
                            gridChildNodes = new ArrayList();
                            if (actionsmenu != null)
                            {
                                foreach (XmlNode nodelToolBar in actionsmenu.ChildNodes)
                                {
                                    foreach (XmlNode node in nodelToolBar.ChildNodes)
                                    {
                                        if (node.Name.ToLower() == "titles")
                                        {
                                            try
                                            {
                                                XmlNode nodeTitles = ((XmlElement)nodelToolBar).GetElementsByTagName("Title")[0];
                                                if (nodeTitles.Attributes["Text"].Value.ToLower() == "coming soon..." ||
                                                    nodeTitles.Attributes["Text"].Value.ToLower() == "web only" ||
                                                    nodeTitles.Attributes["Text"].Value.ToLower() == "sub test" ||
                                                    nodeTitles.Attributes["Text"].Value.ToLower() == "test sub 1" ||
                                                    nodeTitles.Attributes["Text"].Value.ToLower() == "test sub 2")
                                                {
                                                    gridChildNodes.Add(nodelToolBar);
                                                    isvChanged = true;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                for (int i = 0; i < gridChildNodes.Count; i++)
                                {
                                    XmlNode item = (XmlNode)gridChildNodes[i];
                                    item.ParentNode.RemoveChild(item);
                                }
                                // An actions menu left without children is removed, like the
                                // Buttons element above.
                                if (actionsmenu.ChildNodes.Count == 0)
                                {
                                    actionsmenu.ParentNode.RemoveChild(actionsmenu);
                                }
                            }
                        }
                    }
                }
                if (isvChanged)
                {
                    this.lblISVStatus.Text = "Saving Backup of ISV.Config - Account Test Button Removal";
                    Application.DoEvents();
                    // Numbering works as elsewhere; isv_config_before_AccountButtonRemove_2.xml
                    // gives 2 from part 4.
                    string[] files = Directory.GetFiles(Environment.CurrentDirectory + @"\Backups", "isv_config_before_AccountButtonRemove*.*");
                    int backupNumber = 0;
                    int fileNumber = 0;
                    foreach (string file in files)
                    {
                        string[] nameParts = file.Split(new char[] { '_' });
                        try
                        {
                            string[] numberParts = nameParts[4].Split(new char[] { '.' });
                            fileNumber = int.Parse(numberParts[0]);
                        }
                        catch
                        {
                            fileNumber = 0;
                        }
                        if (fileNumber > backupNumber)
                        {
                            backupNumber = fileNumber;
                        }
                    }
                    backupNumber++;
                    backupXmlDoc.Save(Environment.CurrentDirectory + @"\Backups\isv_config_before_AccountButtonRemove_" + backupNumber + ".xml");
                    this.lblISVStatus.Text = "Importing Modified ISV.Config - No Account Test Buttons";
                    Application.DoEvents();
                    ImportAllXmlRequest importRequest = new ImportAllXmlRequest();
                    importRequest.CustomizationXml = xmlDoc.InnerXml;
                    this.serviceWrapper.crmService.Execute(importRequest);
                    this.EnableISVMenus();
                    this.lblISVStatus.Text = "Completed Sucessfully";
                    Application.DoEvents();
                }
            }
            catch (SoapException exception)
            {
                this.lblISVStatus.Text = exception.Detail.InnerText;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                this.lblISVStatus.Text = ex.Message;
                Application.DoEvents();
            }
        }

    }


    

}
