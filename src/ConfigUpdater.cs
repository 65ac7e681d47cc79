/*
 * Lets a user pick an XML adapter configuration file and makes sure it holds the Integration
 * Framework transport entries: five global variables, one transport service template and one
 * transport service. Browse fills the file text box, and Update loads that file and walks Adapter,
 * then GlobalVariables and TransportServices. It records in a flag array which entries already
 * exist and appends the missing ones, built by the Create helpers. If any flag is still false, it
 * saves a timestamped copy of the file as it is on disk and then overwrites the file. Every
 * generated node comes from the loaded document so it can be appended there. Each node takes the
 * namespace of the section that receives it.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework.Configuration
{
	/// <summary>
	/// A class for adding the sections required by the new IntegrationFramework Transport.
	/// </summary>
	public class ConfigUpdater : System.Windows.Forms.Form
	{
		/// <summary>
		/// Designer container; Dispose releases it only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Form Fields

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _txtFile;
		private System.Windows.Forms.Button _btnBrowse;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel _lblStatus;
		private System.Windows.Forms.Button _btnAdd;

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Wrapped in CDATA so that, when assigned to InnerXml, the transport settings are stored
		/// as one character-data node rather than parsed child elements. The %%...%% tokens stay
		/// literal; nothing in this file replaces them.
		/// </summary>
		private readonly string _customDataString = 
			"<![CDATA[" + 
            "<IntegrationFrameworkTransport>\n" +
            "<MessageSourceWorkspace AllowEdit=\"true\">%%MessageSourceWorkspace%%</MessageSourceWorkspace>\n" +
            "<MessageSourceAliasingDomain AllowEdit=\"true\">%%MessageSourceAliasingDomain%%</MessageSourceAliasingDomain>\n" +
            "<MessageSourceUseOther AllowEdit=\"true\">false</MessageSourceUseOther>\n" +
            "<MessageSourceOther AllowEdit=\"true\">%%MessageSourceOther%%</MessageSourceOther>\n" +
            "<CertifiedTransport AllowEdit=\"true\">false</CertifiedTransport>\n" +
            "<GuaranteedMessageName AllowEdit=\"true\">%%GuaranteedMessageName%%</GuaranteedMessageName>\n" +
            "<SendToRepository AllowEdit=\"true\">false</SendToRepository>\n" +
            "<AutoExpireInRepository AllowEdit=\"true\">false</AutoExpireInRepository>\n" +
            "<ExpirationInDays AllowEdit=\"true\">false</ExpirationInDays>\n" +
            "<ExpirationInMonths AllowEdit=\"true\">true</ExpirationInMonths>\n" +
            "<ExpirationInYears AllowEdit=\"true\">false</ExpirationInYears>\n" +
            "<ExpirationDuration AllowEdit=\"true\">1</ExpirationDuration>\n" +
            "</IntegrationFrameworkTransport>" +
			"]]>\n";


		#endregion

		public ConfigUpdater()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The dialog accepts only existing .xml files. Cancelling leaves the current path in the
		/// text box unchanged.
		/// </summary>
		private void _btnBrowse_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;
			dialog.DefaultExt="*.xml";
			dialog.Filter = "Adapter Configuration File|*.xml";
			if( dialog.ShowDialog() == DialogResult.OK )
			{
				_txtFile.Text = dialog.FileName;
			}
		}

		/// <summary>
		/// Each flag becomes true when the matching entry is found. Missing entries are appended as
		/// the scan goes, so afterwards any false flag means the document was changed in memory.
		/// </summary>
		private void _btnAdd_Click(object sender, System.EventArgs e)
		{
			_lblStatus.Text = "Processing file...";
			// 0 - Workspace
			// 1 - Domain
			// 2 - Other
			// 3 - Name
			// 4 - Library
			// 5 - Template
			// 6 - Service
			bool[] exists = new bool[] {false, false, false, false, false, false, false};
			// Loading, editing, backup and save all sit in this try. An exception before
			// document.Save leaves the original file on disk untouched.
			try
			{
				XmlDocument document = new XmlDocument();
				document.Load(_txtFile.Text);

				// Only top-level nodes named Adapter are scanned. If there is none, no flag is set
				// and no entry is appended, yet the file is still backed up and rewritten below.
				foreach(XmlNode node in document.ChildNodes)
				{
					if(node.Name=="Adapter")
					{
						foreach(XmlNode child in node.ChildNodes)
						{
							if(child.Name=="GlobalVariables")
							{
								// Check for existence of the variables.
								foreach(XmlNode global in child.ChildNodes)
								{
									// Each GlobalVariable is expected to have its Name as its
									// first child. A child with no children yields a null first
									// node, and the resulting exception goes to the catch.
									switch(global.ChildNodes[0].InnerText)
									{
										case "MessageSourceWorkspace":
											exists[0] = true;
											break;
										case "MessageSourceAliasingDomain":
											exists[1] = true;
											break;
										case "MessageSourceOther":
											exists[2] = true;
											break;
										case "GuaranteedMessageName":
											exists[3] = true;
											break;
										case "IntegrationFrameworkTransportPath":
											exists[4] = true;
											break;
										default:
											break;
									}
								}
								// Missing variables are appended at the end of GlobalVariables in
								// this fixed order. Passing child.NamespaceURI keeps them in the
								// section's namespace.
								if(!exists[0])
								{
									child.AppendChild(CreateGlobalVariable("MessageSourceWorkspace", "The Integration Framework messaging source.", child.NamespaceURI, "MessageSourceWorkspace", document));
								}
								if(!exists[1])
								{
									child.AppendChild(CreateGlobalVariable("MessageSourceAliasingDomain", "The Integration Framework Aliasing Domain.", child.NamespaceURI, "MessageSourceAliasingDomain", document));
								}
								if(!exists[2])
								{
									child.AppendChild(CreateGlobalVariable("MessageSourceOther", "The Integration Framework other messaging source.", child.NamespaceURI, "MessageSourceOther", document));
								}
								if(!exists[3])
								{
									// The default value is unique per machine; on a machine named
									// HOST1 it becomes "HOST1/%%AdapterInstance%%".
									child.AppendChild(CreateGlobalVariable("GuaranteedMessageName", "The Integration Framework messaging name (must be unique on the system).", child.NamespaceURI, Environment.MachineName + "/%%AdapterInstance%%", document));
								}
								if(!exists[4])
								{
									// This value is what the %%IntegrationFrameworkTransportPath%%
									// token names in the generated Library elements.
									child.AppendChild(CreateGlobalVariable("IntegrationFrameworkTransportPath", "The path to the Integration Framework Library", child.NamespaceURI, "Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework", document));
								}
							}
							else if(child.Name=="TransportServices")
							{
								// A child of TransportServices is either the
								// TransportServiceTemplates container or a single service, and a
								// service is recognised by the text of its first child.
								foreach(XmlNode service in child.ChildNodes)
								{
									if(service.Name=="TransportServiceTemplates")
									{
										foreach(XmlNode template in service.ChildNodes)
										{
											// The first matching template name stops the scan.
											// Templates created by CreateTransportServiceTemplate
											// put TemplateName first, so a second run finds them
											// here.
											if(template.ChildNodes[0].InnerText=="IntegrationFrameworkTransportTemplate")
											{
												exists[5] = true;
												break;
											}
										}
										if(!exists[5])
										{
											// The namespace comes from TransportServices (child),
											// not from the templates container.
											service.AppendChild(CreateTransportServiceTemplate("IntegrationFrameworkTransportTemplate", "The Aspen Enterprise Integration Framework Transport.", child.NamespaceURI, document));
										}
									}
									else if(service.ChildNodes[0].InnerText=="IntegrationFrameworkTransportService")
									{
										// Recognises an existing service by its first child, which
										// is ServiceName in services built by
										// CreateTransportService.
										exists[6] = true;
									}
								}
								
								// The new service goes directly under TransportServices. It names
								// its template through the Template attribute.
								if(!exists[6])
								{
									child.AppendChild(CreateTransportService("IntegrationFrameworkTransportService", "The Aspen Enterprise Integration Framework Transport.", "IntegrationFrameworkTransportTemplate", child.NamespaceURI, document));
								}
							}
						}
					}
				}
			
				// Sections that are absent leave their flags false. A file with no
				// TransportServices is therefore still saved even though no template or service
				// was added.
				bool modify = false;
				foreach(bool foundIt in exists)
				{
					if(!foundIt)
					{
						modify = true;
						break;
					}
				}

				if(modify)
				{
					// Reloaded from disk because document already holds the in-memory edits, so
					// only a fresh load gives the unmodified content.
					XmlDocument backup = new XmlDocument();
					backup.Load(_txtFile.Text);
					System.IO.FileInfo fi = new System.IO.FileInfo(_txtFile.Text);
					// The base name is everything before the last dot. A name without a dot makes
					// LastIndexOf return -1, and Substring then throws into the catch.
					string backupName = fi.Name.Substring(0, fi.Name.LastIndexOf("."));
					// Month and day are not zero-padded, and TotalMinutes is fractional. For
					// adapter.xml saved at 14:30:30, the name becomes adapter, then the year,
					// month and day joined by dashes, then -870.5.
					backupName = backupName + System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Day + "-" + System.DateTime.Now.TimeOfDay.TotalMinutes; 
					// The original extension is re-appended after the timestamp, e.g. ".xml".
					backupName += fi.Name.Substring(fi.Name.LastIndexOf("."));
					fi = new System.IO.FileInfo(fi.DirectoryName + "/" + backupName);
					backup.Save(fi.FullName);

					// Overwrites the chosen file with the edited document after the backup is
					// written.
					document.Save(_txtFile.Text);
					MessageBox.Show(String.Format("Completed Successfully. \n\nRenamed original file to \n{0}.", backupName), "Completed", MessageBoxButtons.OK, MessageBoxIcon.Information);
					_lblStatus.Text = "Completed successfully. Click 'Update' to process another file.";
				}
				else
				{
					// Reached only when all seven flags are true, in which case nothing is written
					// to disk.
					_lblStatus.Text = "All exist, no modifications made. Click 'Update' to process another file.";
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("An error occurred in adding. Message: " + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				_lblStatus.Text = "Error occurred. Please correct the problem and click 'Update' again.";
			}
		}

		/// <summary>
		/// Created without a namespace, so the attributes are unqualified even on namespaced
		/// elements.
		/// </summary>
		private System.Xml.XmlAttribute CreateAttribute(string name, string value, System.Xml.XmlDocument document)
		{
			System.Xml.XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value;

			return attribute;
		}

		/// <summary>
		/// Builds a GlobalVariable with fixed permission attributes and Name, Description and Value
		/// children in that order. Name must stay first because the scan identifies variables by
		/// ChildNodes[0].
		/// </summary>
		private System.Xml.XmlNode CreateGlobalVariable(string name, string description, string namespaceURI, string value, System.Xml.XmlDocument document)
		{
			System.Xml.XmlNode variable = document.CreateNode(System.Xml.XmlNodeType.Element, "GlobalVariable", namespaceURI);
			variable.Attributes.Append(CreateAttribute("AllowCopy", "false", document));
			variable.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			variable.Attributes.Append(CreateAttribute("AllowDelete", "false", document));
			variable.Attributes.Append(CreateAttribute("AllowSave", "true", document));
			variable.Attributes.Append(CreateAttribute("Visible", "true", document));

			System.Xml.XmlNode newNode = document.CreateNode(System.Xml.XmlNodeType.Element, "Name", namespaceURI);
			newNode.InnerText = name;
			variable.AppendChild(newNode);

			newNode = document.CreateNode(System.Xml.XmlNodeType.Element, "Description", namespaceURI);
			newNode.InnerText = description;
			variable.AppendChild(newNode);

			newNode = document.CreateNode(System.Xml.XmlNodeType.Element, "Value", namespaceURI);
			newNode.InnerText = value;
			variable.AppendChild(newNode);

			return variable;
		}

		/// <summary>
		/// Builds the template that services refer to by name: TemplateName first (the scan checks
		/// this), a Description, a ServiceClass naming the library token and transport class, and a
		/// ServiceName, followed by its own CustomConfiguration.
		/// </summary>
		private System.Xml.XmlNode CreateTransportServiceTemplate(string name, string description, string namespaceURI, System.Xml.XmlDocument document)
		{
			System.Xml.XmlNode template = document.CreateNode(System.Xml.XmlNodeType.Element, "TransportServiceTemplate", namespaceURI);
			template.Attributes.Append(CreateAttribute("AllowCopy", "true", document));
			template.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			template.Attributes.Append(CreateAttribute("AllowDelete", "true", document));
			template.Attributes.Append(CreateAttribute("AllowSave", "true", document));
			template.Attributes.Append(CreateAttribute("Visible", "true", document));
			template.Attributes.Append(CreateAttribute("Enabled", "true", document));

			template.AppendChild(CreateBasicElement("TemplateName", name, namespaceURI, document));

			System.Xml.XmlNode newNode = CreateBasicElement("Description", description, namespaceURI, document);
			newNode.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			template.AppendChild(newNode);

			// A null value leaves ServiceClass empty so that it serves only as a container for
			// Library and Class.
			newNode = CreateBasicElement("ServiceClass", null, namespaceURI, document);
			newNode.AppendChild(CreateBasicElement("Library", "%%IntegrationFrameworkTransportPath%%", namespaceURI, document));
			newNode.AppendChild(CreateBasicElement("Class", "Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework.IntegrationFrameworkTransport", namespaceURI, document));
			template.AppendChild(newNode);

			newNode = CreateBasicElement("ServiceName", "IntegrationFrameworkTransportTemplate_", namespaceURI, document);
			newNode.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			template.AppendChild(newNode);

			template.AppendChild(CreateCustomConfigurationSection(namespaceURI, document));

			return template;
		}

		/// <summary>
		/// Builds a service that points at templateName through its Template attribute. ServiceName
		/// comes first so that a later run recognises it.
		/// </summary>
		private System.Xml.XmlNode CreateTransportService(string name, string description, string templateName, string namespaceURI, System.Xml.XmlDocument document)
		{
			System.Xml.XmlNode service = document.CreateNode(System.Xml.XmlNodeType.Element, "TransportService", namespaceURI);
			service.Attributes.Append(CreateAttribute("AllowCopy", "true", document));
			service.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			service.Attributes.Append(CreateAttribute("AllowDelete", "true", document));
			service.Attributes.Append(CreateAttribute("AllowSave", "true", document));
			service.Attributes.Append(CreateAttribute("Visible", "true", document));
			service.Attributes.Append(CreateAttribute("Enabled", "true", document));
			service.Attributes.Append(CreateAttribute("Template", templateName, document));

			service.AppendChild(CreateBasicElement("ServiceName", name, namespaceURI, document));

			System.Xml.XmlNode newNode = CreateBasicElement("Description", description, namespaceURI, document);
			newNode.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			service.AppendChild(newNode);

			service.AppendChild(CreateCustomConfigurationSection(namespaceURI, document));

			return service;
		}

		/// <summary>
		/// Each call builds a new subtree, because a node can have only one parent; the template
		/// and the service each get their own copy.
		/// </summary>
		private System.Xml.XmlNode CreateCustomConfigurationSection(string namespaceURI, System.Xml.XmlDocument document)
		{
			System.Xml.XmlNode customConfigSection = CreateBasicElement("CustomConfiguration", null, namespaceURI, document);

			System.Xml.XmlNode customSection = CreateBasicElement("CustomSection", null, namespaceURI, document);
			customSection.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			customSection.Attributes.Append(CreateAttribute("Visible", "true", document));
			customSection.AppendChild(CreateBasicElement("Name", "Transport", namespaceURI, document));

			System.Xml.XmlNode iconIndex = CreateBasicElement("IconIndex", "1", namespaceURI, document);
			iconIndex.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			customSection.AppendChild(iconIndex);

			System.Xml.XmlNode customEditor = CreateBasicElement("CustomEditor", null, namespaceURI, document);
			customEditor.AppendChild(CreateBasicElement("Library", "%%IntegrationFrameworkTransportPath%%", namespaceURI, document));
			customEditor.AppendChild(CreateBasicElement("Class", "Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework.CustomControl.IntegrationFrameworkTransportCtrl", namespaceURI, document));
			customSection.AppendChild(customEditor);

			System.Xml.XmlNode customData = CreateBasicElement("CustomData", null, namespaceURI, document);
			customData.Attributes.Append(CreateAttribute("AllowEdit", "true", document));
			// Parsing the CDATA string as InnerXml yields a CDATA node, so the string must stay a
			// well-formed XML fragment.
			customData.InnerXml = _customDataString;
			customSection.AppendChild(customData);

			customConfigSection.AppendChild(customSection);

			return customConfigSection;
		}

		/// <summary>
		/// Creates an element in the given namespace. A null value leaves it empty for use as a
		/// container, and InnerText escapes any markup characters in the value.
		/// </summary>
		private System.Xml.XmlNode CreateBasicElement(string name, string value, string namespaceURI, System.Xml.XmlDocument document)
		{
			System.Xml.XmlNode element = document.CreateNode(System.Xml.XmlNodeType.Element, name, namespaceURI);
			if(value!=null)
			{
				element.InnerText = value;
			}
			
			return element;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only on explicit disposal, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigUpdater));
			this.label1 = new System.Windows.Forms.Label();
			this._txtFile = new System.Windows.Forms.TextBox();
			this._btnBrowse = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this._lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this._btnAdd = new System.Windows.Forms.Button();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(26, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "File:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// _txtFile
			// 
			this._txtFile.Location = new System.Drawing.Point(44, 12);
			this._txtFile.Name = "_txtFile";
			this._txtFile.Size = new System.Drawing.Size(320, 20);
			this._txtFile.TabIndex = 1;
			// 
			// _btnBrowse
			// 
			this._btnBrowse.Location = new System.Drawing.Point(370, 10);
			this._btnBrowse.Name = "_btnBrowse";
			this._btnBrowse.Size = new System.Drawing.Size(75, 23);
			this._btnBrowse.TabIndex = 2;
			this._btnBrowse.Text = "Browse";
			this._btnBrowse.UseVisualStyleBackColor = true;
			this._btnBrowse.Click += new System.EventHandler(this._btnBrowse_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._lblStatus});
			this.statusStrip1.Location = new System.Drawing.Point(0, 100);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(457, 22);
			this.statusStrip1.TabIndex = 3;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// _lblStatus
			// 
			this._lblStatus.Name = "_lblStatus";
			this._lblStatus.Size = new System.Drawing.Size(431, 17);
			this._lblStatus.Text = "Click \'Update\' to add the Integration Framework Transport to a configuration file";
			// 
			// _btnAdd
			// 
			this._btnAdd.Location = new System.Drawing.Point(370, 57);
			this._btnAdd.Name = "_btnAdd";
			this._btnAdd.Size = new System.Drawing.Size(75, 23);
			this._btnAdd.TabIndex = 4;
			this._btnAdd.Text = "Update";
			this._btnAdd.UseVisualStyleBackColor = true;
			this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);
			// 
			// ConfigUpdater
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(457, 122);
			this.Controls.Add(this._btnAdd);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this._btnBrowse);
			this.Controls.Add(this._txtFile);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigUpdater";
			this.Text = "Aspen Integration Adapter - EIF Configuration Updater";
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
