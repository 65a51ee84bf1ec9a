/*
 * A Windows Forms dialog for editing which smart card readers are listed in an XML configuration
 * file, and for reading and setting reader settings. The constructor argument picks the mode. If
 * it contains "/snr", only the SAM config tab remains, with one row per reader showing its SAM
 * serial number, applet name and reader name. Otherwise the Config and Tools tabs remain. The
 * system readers are listed first, then the contactless and contact reader names are loaded from
 * the XML into two list boxes. Saving writes those list boxes back to the same file path that
 * loading found.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace EPT_configurator
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set by LoadSettings to whichever config path exists and reused by SaveSettings, so
		/// saving depends on an earlier successful load. In "/snr" mode it is never set.
		/// </summary>
		private string m_configPath;

		
		/// <summary>
		/// The "/snr" test is a substring match, so any argument containing it selects SAM mode. A
		/// null argument throws inside the inner try and is only shown as a message.
		/// </summary>
		public Form1(string arg)
		{
			// The inner catch absorbs loading errors, so this flag stays false only when
			// InitializeComponent throws. The finally block then disposes the half-built form
			// before the exception propagates.
			bool constructed=false;
			//
			// Required for Windows Form Designer support
			//
			try
			{

			InitializeComponent();

			try
			{

				if(arg.Contains("/snr"))
				{
					this.tabPageConfig.Visible = false;
					// Setting Visible to false does not remove a tab header, so the page is also
					// removed from the tab control's Controls.
					this.tabControlConfig.Controls.Remove(this.tabPageConfig);
					this.tabPageTools.Visible = false;
					this.tabControlConfig.Controls.Remove(this.tabPageTools);
					this.tabPageSamNrConfig.Visible = true;
					this.ReadSamSnrAndAppletNames();
				}
				else
				{
					this.tabPageConfig.Visible = true;
					this.tabPageTools.Visible = true;
					this.tabPageSamNrConfig.Visible = false;
					this.tabControlConfig.Controls.Remove(this.tabPageSamNrConfig);
					// LoadReaders runs before LoadSettings, so a missing config file still leaves
					// the system readers listed before the error is shown.
					this.LoadReaders();
					this.LoadSettings();
				}
			}
			catch(Exception ex) 
			{
				// A loading error does not stop construction. The form opens with whatever was
				// filled in before the failure.
				MessageBox.Show(ex.Message);
			}
			constructed=true;
			}
			finally
			{
				if(!constructed)
				{
					base.Dispose(true);
				}
			}

				}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
    private void Release()
		{
			if( components != null )
				components.Dispose();
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
      this.tabControlConfig = new System.Windows.Forms.TabControl();
      this.tabPageConfig = new System.Windows.Forms.TabPage();
      this.listBoxCL = new System.Windows.Forms.ListBox();
      this.listView1 = new System.Windows.Forms.ListView();
      this.btnCLClear = new System.Windows.Forms.Button();
      this.btnSAMdel = new System.Windows.Forms.Button();
      this.btnSAMadd = new System.Windows.Forms.Button();
      this.btnCLSet = new System.Windows.Forms.Button();
      this.btnRefresh = new System.Windows.Forms.Button();
      this.btnQuit = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.listBoxSAM = new System.Windows.Forms.ListBox();
      this.btnSave = new System.Windows.Forms.Button();
      this.tabPageTools = new System.Windows.Forms.TabPage();
      this.label5 = new System.Windows.Forms.Label();
      this.textBoxBuzzer = new System.Windows.Forms.TextBox();
      this.btnSetBuzzer = new System.Windows.Forms.Button();
      this.btnGetBuzzer = new System.Windows.Forms.Button();
      this.butGetGuardTime = new System.Windows.Forms.Button();
      this.butGetVersionFW = new System.Windows.Forms.Button();
      this.butSetGuardTime = new System.Windows.Forms.Button();
      this.textBoxGuardTime = new System.Windows.Forms.TextBox();
      this.textBoxVersionFW = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.tabPageSamNrConfig = new System.Windows.Forms.TabPage();
      this.listView2 = new System.Windows.Forms.ListView();
      this.headerSamSnr = new System.Windows.Forms.ColumnHeader();
      this.headerAppletName = new System.Windows.Forms.ColumnHeader();
      this.headerReaderName = new System.Windows.Forms.ColumnHeader();
      this.headerApplication = new System.Windows.Forms.ColumnHeader();
      this.buttonSamNrConfigSave = new System.Windows.Forms.Button();
      this.buttonSamNrConfigReload = new System.Windows.Forms.Button();
      this.tabControlConfig.SuspendLayout();
      this.tabPageConfig.SuspendLayout();
      this.tabPageTools.SuspendLayout();
      this.tabPageSamNrConfig.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabControlConfig
      // 
      this.tabControlConfig.Controls.Add(this.tabPageConfig);
      this.tabControlConfig.Controls.Add(this.tabPageTools);
      this.tabControlConfig.Controls.Add(this.tabPageSamNrConfig);
      this.tabControlConfig.Location = new System.Drawing.Point(12, 12);
      this.tabControlConfig.Name = "tabControlConfig";
      this.tabControlConfig.SelectedIndex = 0;
      this.tabControlConfig.Size = new System.Drawing.Size(653, 278);
      this.tabControlConfig.TabIndex = 23;
      // 
      // tabPageConfig
      // 
      this.tabPageConfig.Controls.Add(this.listBoxCL);
      this.tabPageConfig.Controls.Add(this.listView1);
      this.tabPageConfig.Controls.Add(this.btnCLClear);
      this.tabPageConfig.Controls.Add(this.btnSAMdel);
      this.tabPageConfig.Controls.Add(this.btnSAMadd);
      this.tabPageConfig.Controls.Add(this.btnCLSet);
      this.tabPageConfig.Controls.Add(this.btnRefresh);
      this.tabPageConfig.Controls.Add(this.btnQuit);
      this.tabPageConfig.Controls.Add(this.label3);
      this.tabPageConfig.Controls.Add(this.label2);
      this.tabPageConfig.Controls.Add(this.label1);
      this.tabPageConfig.Controls.Add(this.listBoxSAM);
      this.tabPageConfig.Controls.Add(this.btnSave);
      this.tabPageConfig.Location = new System.Drawing.Point(4, 22);
      this.tabPageConfig.Name = "tabPageConfig";
      this.tabPageConfig.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageConfig.Size = new System.Drawing.Size(645, 252);
      this.tabPageConfig.TabIndex = 0;
      this.tabPageConfig.Text = "Config";
      this.tabPageConfig.UseVisualStyleBackColor = true;
      // 
      // listBoxCL
      // 
      this.listBoxCL.FormattingEnabled = true;
      this.listBoxCL.Location = new System.Drawing.Point(352, 30);
      this.listBoxCL.Name = "listBoxCL";
      this.listBoxCL.Size = new System.Drawing.Size(279, 69);
      this.listBoxCL.TabIndex = 35;
      // 
      // listView1
      // 
      this.listView1.HideSelection = false;
      this.listView1.Location = new System.Drawing.Point(10, 36);
      this.listView1.Name = "listView1";
      this.listView1.Size = new System.Drawing.Size(257, 171);
      this.listView1.TabIndex = 34;
      this.listView1.UseCompatibleStateImageBehavior = false;
      // 
      // btnCLClear
      // 
      this.btnCLClear.Location = new System.Drawing.Point(285, 59);
      this.btnCLClear.Name = "btnCLClear";
      this.btnCLClear.Size = new System.Drawing.Size(58, 23);
      this.btnCLClear.TabIndex = 33;
      this.btnCLClear.Text = "<= Del";
      this.btnCLClear.UseVisualStyleBackColor = true;
      this.btnCLClear.Click += new System.EventHandler(this.btnCLClear_Click);
      // 
      // btnSAMdel
      // 
      this.btnSAMdel.Location = new System.Drawing.Point(287, 150);
      this.btnSAMdel.Name = "btnSAMdel";
      this.btnSAMdel.Size = new System.Drawing.Size(59, 23);
      this.btnSAMdel.TabIndex = 32;
      this.btnSAMdel.Text = "<= Del";
      this.btnSAMdel.UseVisualStyleBackColor = true;
      this.btnSAMdel.Click += new System.EventHandler(this.btnSAMdel_Click);
      // 
      // btnSAMadd
      // 
      this.btnSAMadd.Location = new System.Drawing.Point(286, 120);
      this.btnSAMadd.Name = "btnSAMadd";
      this.btnSAMadd.Size = new System.Drawing.Size(60, 23);
      this.btnSAMadd.TabIndex = 31;
      this.btnSAMadd.Text = "Add =>";
      this.btnSAMadd.UseVisualStyleBackColor = true;
      this.btnSAMadd.Click += new System.EventHandler(this.btnSAMadd_Click);
      // 
      // btnCLSet
      // 
      this.btnCLSet.Location = new System.Drawing.Point(284, 30);
      this.btnCLSet.Name = "btnCLSet";
      this.btnCLSet.Size = new System.Drawing.Size(59, 23);
      this.btnCLSet.TabIndex = 30;
      this.btnCLSet.Text = "Add =>";
      this.btnCLSet.UseVisualStyleBackColor = true;
      this.btnCLSet.Click += new System.EventHandler(this.btnCLSet_Click);
      // 
      // btnRefresh
      // 
      this.btnRefresh.Location = new System.Drawing.Point(208, 9);
      this.btnRefresh.Name = "btnRefresh";
      this.btnRefresh.Size = new System.Drawing.Size(59, 23);
      this.btnRefresh.TabIndex = 29;
      this.btnRefresh.Text = "Refresh";
      this.btnRefresh.UseVisualStyleBackColor = true;
      this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
      // 
      // btnQuit
      // 
      this.btnQuit.Location = new System.Drawing.Point(514, 207);
      this.btnQuit.Name = "btnQuit";
      this.btnQuit.Size = new System.Drawing.Size(117, 23);
      this.btnQuit.TabIndex = 28;
      this.btnQuit.Text = "Quit without saving";
      this.btnQuit.UseVisualStyleBackColor = true;
      this.btnQuit.Click += new System.EventHandler(this.btnQuit_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(7, 14);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(93, 13);
      this.label3.TabIndex = 27;
      this.label3.Text = "Readers in system";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(349, 103);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(68, 13);
      this.label2.TabIndex = 26;
      this.label2.Text = "SAM readers";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(349, 17);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(95, 13);
      this.label1.TabIndex = 25;
      this.label1.Text = "Contactless reader";
      // 
      // listBoxSAM
      // 
      this.listBoxSAM.FormattingEnabled = true;
      this.listBoxSAM.Location = new System.Drawing.Point(352, 119);
      this.listBoxSAM.Name = "listBoxSAM";
      this.listBoxSAM.Size = new System.Drawing.Size(279, 82);
      this.listBoxSAM.TabIndex = 24;
      // 
      // btnSave
      // 
      this.btnSave.Location = new System.Drawing.Point(416, 207);
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new System.Drawing.Size(92, 23);
      this.btnSave.TabIndex = 23;
      this.btnSave.Text = "Save and quit";
      this.btnSave.UseVisualStyleBackColor = true;
      this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // tabPageTools
      // 
      this.tabPageTools.Controls.Add(this.label5);
      this.tabPageTools.Controls.Add(this.textBoxBuzzer);
      this.tabPageTools.Controls.Add(this.btnSetBuzzer);
      this.tabPageTools.Controls.Add(this.btnGetBuzzer);
      this.tabPageTools.Controls.Add(this.butGetGuardTime);
      this.tabPageTools.Controls.Add(this.butGetVersionFW);
      this.tabPageTools.Controls.Add(this.butSetGuardTime);
      this.tabPageTools.Controls.Add(this.textBoxGuardTime);
      this.tabPageTools.Controls.Add(this.textBoxVersionFW);
      this.tabPageTools.Controls.Add(this.label4);
      this.tabPageTools.Location = new System.Drawing.Point(4, 22);
      this.tabPageTools.Name = "tabPageTools";
      this.tabPageTools.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageTools.Size = new System.Drawing.Size(645, 252);
      this.tabPageTools.TabIndex = 1;
      this.tabPageTools.Text = "ACS tools";
      this.tabPageTools.UseVisualStyleBackColor = true;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(181, 61);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(26, 13);
      this.label5.TabIndex = 32;
      this.label5.Text = "Hex";
      // 
      // textBoxBuzzer
      // 
      this.textBoxBuzzer.Location = new System.Drawing.Point(150, 58);
      this.textBoxBuzzer.Name = "textBoxBuzzer";
      this.textBoxBuzzer.Size = new System.Drawing.Size(25, 20);
      this.textBoxBuzzer.TabIndex = 31;
      // 
      // btnSetBuzzer
      // 
      this.btnSetBuzzer.Location = new System.Drawing.Point(296, 55);
      this.btnSetBuzzer.Margin = new System.Windows.Forms.Padding(2);
      this.btnSetBuzzer.Name = "btnSetBuzzer";
      this.btnSetBuzzer.Size = new System.Drawing.Size(70, 22);
      this.btnSetBuzzer.TabIndex = 30;
      this.btnSetBuzzer.Text = "Set Buzzer";
      this.btnSetBuzzer.UseVisualStyleBackColor = true;
      this.btnSetBuzzer.Click += new System.EventHandler(this.btnSetBuzzer_Click);
      // 
      // btnGetBuzzer
      // 
      this.btnGetBuzzer.Location = new System.Drawing.Point(212, 55);
      this.btnGetBuzzer.Margin = new System.Windows.Forms.Padding(2);
      this.btnGetBuzzer.Name = "btnGetBuzzer";
      this.btnGetBuzzer.Size = new System.Drawing.Size(70, 23);
      this.btnGetBuzzer.TabIndex = 29;
      this.btnGetBuzzer.Text = "Get Buzzer";
      this.btnGetBuzzer.UseVisualStyleBackColor = true;
      this.btnGetBuzzer.Click += new System.EventHandler(this.btnGetBuzzer_Click);
      // 
      // butGetGuardTime
      // 
      this.butGetGuardTime.Location = new System.Drawing.Point(204, 27);
      this.butGetGuardTime.Name = "butGetGuardTime";
      this.butGetGuardTime.Size = new System.Drawing.Size(86, 23);
      this.butGetGuardTime.TabIndex = 27;
      this.butGetGuardTime.Text = "Get Guard time";
      this.butGetGuardTime.UseVisualStyleBackColor = true;
      this.butGetGuardTime.Click += new System.EventHandler(this.butGetGuardTime_Click);
      // 
      // butGetVersionFW
      // 
      this.butGetVersionFW.Location = new System.Drawing.Point(317, 107);
      this.butGetVersionFW.Name = "butGetVersionFW";
      this.butGetVersionFW.Size = new System.Drawing.Size(92, 22);
      this.butGetVersionFW.TabIndex = 28;
      this.butGetVersionFW.Text = "Get Version FW";
      this.butGetVersionFW.UseVisualStyleBackColor = true;
      this.butGetVersionFW.Click += new System.EventHandler(this.butGetVersionFW_Click);
      // 
      // butSetGuardTime
      // 
      this.butSetGuardTime.Location = new System.Drawing.Point(296, 27);
      this.butSetGuardTime.Name = "butSetGuardTime";
      this.butSetGuardTime.Size = new System.Drawing.Size(85, 23);
      this.butSetGuardTime.TabIndex = 23;
      this.butSetGuardTime.Text = "Set Guard time";
      this.butSetGuardTime.UseVisualStyleBackColor = true;
      this.butSetGuardTime.Click += new System.EventHandler(this.butSetGuardTime_Click);
      // 
      // textBoxGuardTime
      // 
      this.textBoxGuardTime.Location = new System.Drawing.Point(150, 29);
      this.textBoxGuardTime.Name = "textBoxGuardTime";
      this.textBoxGuardTime.Size = new System.Drawing.Size(25, 20);
      this.textBoxGuardTime.TabIndex = 24;
      // 
      // textBoxVersionFW
      // 
      this.textBoxVersionFW.Location = new System.Drawing.Point(150, 107);
      this.textBoxVersionFW.Name = "textBoxVersionFW";
      this.textBoxVersionFW.ReadOnly = true;
      this.textBoxVersionFW.Size = new System.Drawing.Size(161, 20);
      this.textBoxVersionFW.TabIndex = 26;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(181, 32);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(26, 13);
      this.label4.TabIndex = 25;
      this.label4.Text = "Hex";
      // 
      // tabPageSamNrConfig
      // 
      this.tabPageSamNrConfig.Controls.Add(this.buttonSamNrConfigReload);
      this.tabPageSamNrConfig.Controls.Add(this.buttonSamNrConfigSave);
      this.tabPageSamNrConfig.Controls.Add(this.listView2);
      this.tabPageSamNrConfig.Location = new System.Drawing.Point(4, 22);
      this.tabPageSamNrConfig.Name = "tabPageSamNrConfig";
      this.tabPageSamNrConfig.Size = new System.Drawing.Size(645, 252);
      this.tabPageSamNrConfig.TabIndex = 2;
      this.tabPageSamNrConfig.Text = "SAM config";
      this.tabPageSamNrConfig.UseVisualStyleBackColor = true;
      // 
      // listView2
      // 
      this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.headerSamSnr,
            this.headerAppletName,
            this.headerReaderName,
            this.headerApplication});
      this.listView2.HideSelection = false;
      this.listView2.Location = new System.Drawing.Point(3, 3);
      this.listView2.Name = "listView2";
      this.listView2.Size = new System.Drawing.Size(639, 184);
      this.listView2.TabIndex = 8;
      this.listView2.UseCompatibleStateImageBehavior = false;
      // 
      // headerSamSnr
      // 
      this.headerSamSnr.Text = "SAM SNR";
      // 
      // headerAppletName
      // 
      this.headerAppletName.Text = "AppletName";
      // 
      // headerReaderName
      // 
      this.headerReaderName.Text = "Reader";
      // 
      // headerApplication
      // 
      this.headerApplication.Text = "Application";
      // 
      // buttonSamNrConfigSave
      // 
      this.buttonSamNrConfigSave.Location = new System.Drawing.Point(566, 226);
      this.buttonSamNrConfigSave.Name = "buttonSamNrConfigSave";
      this.buttonSamNrConfigSave.Size = new System.Drawing.Size(75, 23);
      this.buttonSamNrConfigSave.TabIndex = 9;
      this.buttonSamNrConfigSave.Text = "&Save";
      this.buttonSamNrConfigSave.UseVisualStyleBackColor = true;
      // 
      // buttonSamNrConfigReload
      // 
      this.buttonSamNrConfigReload.Location = new System.Drawing.Point(485, 225);
      this.buttonSamNrConfigReload.Name = "buttonSamNrConfigReload";
      this.buttonSamNrConfigReload.Size = new System.Drawing.Size(75, 23);
      this.buttonSamNrConfigReload.TabIndex = 10;
      this.buttonSamNrConfigReload.Text = "&Reload";
      this.buttonSamNrConfigReload.UseVisualStyleBackColor = true;
      this.buttonSamNrConfigReload.Click += new System.EventHandler(this.buttonSamNrConfigReload_Click);
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(677, 302);
      this.Controls.Add(this.tabControlConfig);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "Form1";
      this.Text = "SmartCardService Configurator";
      this.tabControlConfig.ResumeLayout(false);
      this.tabPageConfig.ResumeLayout(false);
      this.tabPageConfig.PerformLayout();
      this.tabPageTools.ResumeLayout(false);
      this.tabPageTools.PerformLayout();
      this.tabPageSamNrConfig.ResumeLayout(false);
      this.ResumeLayout(false);

		}

#endregion

		/// <summary>
		/// Exit runs only after SaveSettings succeeds. On failure the message is shown and the form
		/// stays open, so the user can retry or quit.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.SaveSettings();
				Application.Exit();
			}
			catch(Exception ex) 
			{
				MessageBox.Show(ex.Message);
			}

		}
		private TabPage tabPageSamNrConfig;
		private ListView listView2;
		private ColumnHeader headerSamSnr;
		private ColumnHeader headerAppletName;
		private ColumnHeader headerReaderName;
		private ColumnHeader headerApplication;
		private Button buttonSamNrConfigSave;
		private Button buttonSamNrConfigReload;

		private void LoadSettings()
		{
			string fileFolder=Path.GetDirectoryName(Application.ExecutablePath);
			// The config file is looked for in PTconf beside the executable, then in PTconf one
			// folder up. m_configPath keeps the path that was found, and SaveSettings reuses it.
			this.m_configPath=fileFolder+"\\"+"\\PTconf\\PTReaders.xml";
			if (System.IO.File.Exists(m_configPath)==false)
			{
				this.m_configPath=fileFolder+"\\"+"..\\PTconf\\PTReaders.xml";
				if (System.IO.File.Exists(m_configPath)==false)
				{
					// Thrown from the constructor path, this is caught there and shown, leaving
					// both list boxes empty.
					throw new ApplicationException("config file not exist");
				}
			}

			
			XmlDocument doc=new XmlDocument();
			doc.Load(m_configPath);

			// Load CL readers
			XmlNodeList nodeListCL=doc.SelectNodes("/PTerminal/PTReaders/CLReader");

			
			// Names are appended in document order without a duplicate check. A CLReader node
			// lacking a Name attribute makes the indexer return null and throws
			// NullReferenceException.
			for(int i=0;i<nodeListCL.Count;i++)
			{
				XmlNode node=nodeListCL[i];
				string nameCL=node.Attributes["Name"].InnerText;
				this.listBoxCL.Items.Add(nameCL);
			}

			// Load Contact readers
			XmlNodeList nodeListContact=doc.SelectNodes("/PTerminal/PTReaders/ContactReaders/ContactReader");

			
			for(int i=0;i<nodeListContact.Count;i++)
			{
				XmlNode node=nodeListContact[i];
				string nameContact=node.Attributes["Name"].InnerText;
				this.listBoxSAM.Items.Add(nameContact);
			}

			


		}


		/// <summary>
		/// Rebuilds both reader sections from the list boxes. Every existing entry is removed, then
		/// one element is appended per list box item in list order. Other nodes in the file are
		/// kept.
		/// </summary>
		private void SaveSettings()
		{
			if (System.IO.File.Exists(m_configPath)==false)
			{
				throw new ApplicationException("config file not exist");
			}
			
			XmlDocument doc=new XmlDocument();
			doc.Load(this.m_configPath);

			// Save CL reader names
			XmlNodeList nodeListCL=doc.SelectNodes("/PTerminal/PTReaders/CLReader");
			// Removing from the last index to the first keeps each remaining index valid while
			// nodes are detached.
			for(int i=nodeListCL.Count-1;i>=0;i--)
			{
				nodeListCL[i].ParentNode.RemoveChild(nodeListCL[i]);
			}
			
			for(int i=0;i<this.listBoxCL.Items.Count;i++)
			{
				// New CLReader elements go directly under PTReaders. If that element is missing,
				// SelectSingleNode returns null, AppendChild throws, and btnSave_Click reports it.
				XmlNode node=doc.SelectSingleNode("/PTerminal/PTReaders");
				XmlNode nodeCL=doc.CreateNode(XmlNodeType.Element, "CLReader", null);
				XmlAttribute attrib=doc.CreateAttribute("Name");
				attrib.Value=this.listBoxCL.Items[i].ToString();
				nodeCL.Attributes.Append(attrib);
				node.AppendChild(nodeCL);
			}

						// Save Contact reader names
			XmlNodeList nodeListContact=doc.SelectNodes("/PTerminal/PTReaders/ContactReaders/ContactReader");
			for(int i=nodeListContact.Count-1;i>=0;i--)
			{
				nodeListContact[i].ParentNode.RemoveChild(nodeListContact[i]);
			}
			
			for(int i=0;i<this.listBoxSAM.Items.Count;i++)
			{
				// Contact readers are appended under an existing ContactReaders element, which
				// must already be in the file for the same reason.
				XmlNode node=doc.SelectSingleNode("/PTerminal/PTReaders/ContactReaders");
				XmlNode nodeContact=doc.CreateNode(XmlNodeType.Element, "ContactReader", null);
				XmlAttribute attrib=doc.CreateAttribute("Name");
				attrib.Value=this.listBoxSAM.Items[i].ToString();
				nodeContact.Attributes.Append(attrib);
				node.AppendChild(nodeContact);
			}

			// Save any changes
			doc.Save(m_configPath);



		}



		/// <summary>
		/// Splits the '|'-separated name string into one list item per name. For example, "A|B"
		/// gives two items. An empty string still yields one item with an empty name. The list is
		/// cleared first, so Refresh replaces rather than appends.
		/// </summary>
		private void LoadReaders()
		{
			string namesList=this.ListReadersNames();
			
			string[] names=namesList.Split('|' );
			ListViewItem item;

			string name;

			this.listView1.Items.Clear();

			this.listView1.View=View.List;

			for (int i=0;i<names.Length;i++)
			{
				name=names[i];
				item=new ListViewItem();

				
				if( this.GetReaderState(name))
				{
					item.ForeColor=Color.Green;
				}
				else 
				{
					item.ForeColor=Color.Black;
				}

				item.Text=name;

				this.listView1.Items.Add(item);
				
			}
		
		}

		/// <summary>
		/// Builds one detail row per reader name: SAM serial number, applet name, reader name, and
		/// the application column fixed to "SmartCardService". Rows for readers whose state check
		/// returns true are green.
		/// </summary>
		private void ReadSamSnrAndAppletNames()
		{
			string namesList=this.ListReadersNames();
			
			string[] names=namesList.Split('|' );

			string name;

			this.listView2.Items.Clear();
			this.listView2.View=View.Details;
			this.listView2.LabelEdit = true;
            this.listView2.AllowColumnReorder = false;
            this.listView2.FullRowSelect = true;
            this.listView2.GridLines = true;
			System.Windows.Forms.ComboBox listview_ComboBox = new System.Windows.Forms.ComboBox();
            listview_ComboBox.Items.Add("SmartCardService");
            listview_ComboBox.Items.Add("StudentPass");
			listview_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listView2.Controls.Add(listview_ComboBox);

			for (int i=0;i<names.Length;i++)
			{
				name=names[i];
				bool state=this.GetReaderState(name);

				uint snr=ReadSamSnr(name);
				string appletName=ReadAppletName(name);
				string[] columns=new string [4];
				// The serial number is shown in decimal. For example, 0x12345678 displays as
				// 305419896.
				columns[0]=Convert.ToString(snr);
				columns[1]=appletName;
				columns[2]=name;
				columns[3] = "SmartCardService";
				ListViewItem  item =new ListViewItem(columns) ;

				if( state)
				{
					item.ForeColor=Color.Green;
				}
				else 
				{
					item.ForeColor=Color.Black;
				}


				this.listView2.Items.Add(item);
				// Widths are re-fitted after each row, so the final widths fit the widest content
				// of all rows.
				this.listView2.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
				
			}
		
		}




		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			try
			{
				LoadReaders();
			}
			catch(Exception ex) 
			{
				MessageBox.Show(ex.Message);
			}
		
		}

		/// <summary>
		/// The same reader can be added repeatedly. SaveSettings then writes one CLReader element
		/// per entry.
		/// </summary>
		private void btnCLSet_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("No contactless reader selected!", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return ;
			}
			
			string name=this.listView1.SelectedItems[0].Text;

			this.listBoxCL.Items.Add(name);
		
		
		}

		private void btnSAMadd_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("No SAM module reader selected!", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return ;
			}
			
			string name=this.listView1.SelectedItems[0].Text;

			this.listBoxSAM.Items.Add(name);
		
		
		}

		private void btnSAMdel_Click(object sender, System.EventArgs e)
		{

			// SelectedIndex is -1 when nothing is selected, which the check below rejects.
			int index=this.listBoxSAM.SelectedIndex;


			if (index==-1)
			{
				MessageBox.Show("No SAM module reader selected!", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return ;
			}
			

			this.listBoxSAM.Items.RemoveAt(index);
			
		
		
		}

		private void btnCLClear_Click(object sender, System.EventArgs e)
		{
			int index=this.listBoxCL.SelectedIndex;
            
			if (index==-1)
			{
				MessageBox.Show("No CL reader selected!", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return ;
			}
			

			this.listBoxCL.Items.RemoveAt(index);
		
		}

		private void btnQuit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void butSetGuardTime_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("Reader is not selected");
				return;
			}


			// The text is read as hex, for example "1A" gives 26. Empty text throws
			// ArgumentOutOfRangeException and non-hex text FormatException; this handler catches neither.
			int gt=Convert.ToInt32(this.textBoxGuardTime.Text,16);
			
			// A nonzero result is treated as failure.
			int result=this.SetGuardTime(this.listView1.SelectedItems[0].Text, gt);
			if (result!=0) 
			{
				MessageBox.Show("Error: Guard time set!");
			}
		}

		private void butGetGuardTime_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("Reader is not selected");
				return;
			}


			int gt;
			
			gt=this.GetGuardTime(this.listView1.SelectedItems[0].Text);
			
			// A negative result means failure. Otherwise the value is shown as two uppercase hex
			// digits, so 26 becomes "1A", the same form the set handler parses.
			if (gt<0) 
			{
				MessageBox.Show("Error: Guard time get!");
			}
			else
			{
				this.textBoxGuardTime.Text=string.Format("{0:X2}",gt);
			}
		}

		private void butGetVersionFW_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("Reader is not selected");
				return;
			}


			// Whatever string is returned is shown unchanged in the read-only box.
			this.textBoxVersionFW.Text=this.GetVersionFW(this.listView1.SelectedItems[0].Text);
			
		}

		private void btnGetBuzzer_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("Reader is not selected");
				return;
			}


			int buzzer;
			
			buzzer=this.GetBuzzer(this.listView1.SelectedItems[0].Text);
			
			if (buzzer<0) 
			{
				MessageBox.Show("Error: Buzzer status get!");
			}
			else
			{
				this.textBoxBuzzer.Text=string.Format("{0:X2}",buzzer);
			}
		}

		private void btnSetBuzzer_Click(object sender, System.EventArgs e)
		{
			if (this.listView1.SelectedItems.Count==0)
			{
				MessageBox.Show("Reader is not selected");
				return;
			}


			// Parsed as hex like the guard time. Base-16 parsing accepts two's complement, so
			// "FFFFFFFF" gives -1.
			int buzzer=Convert.ToInt32(this.textBoxBuzzer.Text,16);
			
			int result=this.SetBuzzer(this.listView1.SelectedItems[0].Text, buzzer);
			// As with the guard time, only a zero result counts as success.
			if (result!=0) 
			{
				MessageBox.Show("Error: Buzzer status set!");
			}
		}

		private void buttonSamNrConfigReload_Click(object sender, System.EventArgs e)
		{
			// The list is cleared inside the call, so reloading replaces the rows instead of
			// duplicating them.
			this.ReadSamSnrAndAppletNames();
		}

        #region IDisposable Members

        /// <summary>
        /// Release runs only when disposing managed resources. The finally block makes base.Dispose
        /// run even if Release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {

                    Release();
                }
                finally
                {
                    base.Dispose(true );
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #endregion
        #region Fields
        private Container components;
        private TabControl tabControlConfig;
        private TabPage tabPageConfig;
        private TabPage tabPageTools;
        private ListBox listBoxCL;
        private ListView listView1;
        private Button btnCLClear;
        private Button btnSAMdel;
        private Button btnSAMadd;
        private Button btnCLSet;
        private Button btnRefresh;
        private Button btnQuit;
        private Label label3;
        private Label label2;
        private Label label1;
        private ListBox listBoxSAM;
        private Button btnSave;
        private Button btnSetBuzzer;
        private Button btnGetBuzzer;
        private Button butGetGuardTime;
        private Button butGetVersionFW;
        private Button butSetGuardTime;
        private TextBox textBoxGuardTime;
        private TextBox textBoxVersionFW;
        private Label label4;
        private Label label5;
        private TextBox textBoxBuzzer;
        #endregion
	}
}
