/*
 * Lets the user pick a product key and one of its named configurations, then writes that
 * configuration's section into a new XML file. The constructor gets ParameterFileNames from
 * FactoryRegistry and fills the product box with its keys in sorted order. Choosing a product
 * loads that product's TestAndConfiguration into m_Configure and lists its names, and choosing a
 * name enables Export. Export asks for a path, stores its folder in SystemConfiguration under
 * "export_config"/"path", then builds a fresh TestAndConfiguration at that path holding a copy of
 * the section, so export relies on m_Configure from the last product selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CoreModules;
using Renrenia;

namespace MMIPlugin
{
    public class ExportConfigurationDlg : Form
    {
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private Button Export_button;
        private ComboBox Configuration_comboBox;
        private Label label2;
        private Label label1;
        private ComboBox ProductKey_comboBox;
	private readonly ParameterFileNames m_keys;
        /// <summary>
        /// Set in the product handler and read by Export_button_Click.
        /// </summary>
        private TestAndConfiguration m_Configure;
        private readonly string m_unitType;

        /// <summary>
        ///   Constructor fills the product list and preselects the passed unit type
        /// </summary>
        /// <param name="m_UnitType">unit type to show (for the main part of the dialog box, the available list is filtered)</param>
        public ExportConfigurationDlg(String m_UnitType)
        {
            m_unitType = m_UnitType;
            InitializeComponent();
	    // Must be set before PopulateListBox, which calls m_keys.List().
	    m_keys = FactoryRegistry.GetObject("ParameterFileNames") as ParameterFileNames;
            PopulateListBox(m_unitType);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportConfigurationDlg));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.Export_button = new Button();
            this.Configuration_comboBox = new ComboBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.ProductKey_comboBox = new ComboBox();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.Export_button);
            this.tabPage1.Controls.Add(this.Configuration_comboBox);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.ProductKey_comboBox);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // Export_button
            // 
            resources.ApplyResources(this.Export_button, "Export_button");
            this.Export_button.Name = "Export_button";
            this.Export_button.UseVisualStyleBackColor = true;
            this.Export_button.Click += new EventHandler(this.Export_button_Click);
            // 
            // Configuration_comboBox
            // 
            this.Configuration_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.Configuration_comboBox, "Configuration_comboBox");
            this.Configuration_comboBox.FormattingEnabled = true;
            this.Configuration_comboBox.Name = "Configuration_comboBox";
            this.Configuration_comboBox.SelectedIndexChanged += new EventHandler(this.Configuration_comboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ProductKey_comboBox
            // 
            this.ProductKey_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ProductKey_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ProductKey_comboBox, "ProductKey_comboBox");
            this.ProductKey_comboBox.Name = "ProductKey_comboBox";
            this.ProductKey_comboBox.SelectedIndexChanged += new EventHandler(this.ProductKey_comboBox_SelectedIndexChanged);
            // 
            // ExportConfigurationDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ExportConfigurationDlg";
            this.ShowInTaskbar = false;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void PopulateListBox(string unit)
        {
            // get the different product specific xml files
            Dictionary<String, String> myKeys = m_keys.List();
            ProductKey_comboBox.Items.Clear();
            List<string> sorted = new List<String>(myKeys.Keys);
            sorted.Sort();
            foreach (String myKey in sorted)
            {
                ProductKey_comboBox.Items.Add(myKey);
            }
            if (unit != "")
            {
                // FindStringExact returns -1 for an unknown unit, which leaves nothing selected; a
                // match raises SelectedIndexChanged here, so its configurations load at once.
                ProductKey_comboBox.SelectedIndex = ProductKey_comboBox.FindStringExact(unit);
            }
        }

        private void ProductKey_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            String pKey = ProductKey_comboBox.SelectedItem as String;
            Configuration_comboBox.Items.Clear();
            // The configuration list is rebuilt with nothing selected, so Export waits for a new
            // configuration choice.
            Export_button.Enabled = false;

            // Get the configurations available for the chosen product type
	    String[] configs2;   
            try
            {
                m_Configure = FactoryRegistry.GetObject("TestAndConfiguration", pKey) as TestAndConfiguration;
		configs2 = m_Configure.GetNameList();
            }
            catch (Exception)
	    {
		// Any failure, including a null from the cast making GetNameList throw, yields an empty
		// configuration list instead of an error.
		configs2 = new String[0];
	    }

	    foreach (String config in configs2)
            {
                Configuration_comboBox.Items.Add(config);
            }

            Configuration_comboBox.Enabled = true;
        }

        private void Configuration_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Export is enabled only after a name is picked from a non-empty list.
            if (Configuration_comboBox.Items.Count > 0)
            {
                Export_button.Enabled = true;
            }
        }

        private void Export_button_Click(object sender, EventArgs e)
        {

            // Ask the user for the name of the file 
            SaveFileDialog exportDlg = new SaveFileDialog();

            try
            {
                exportDlg.AddExtension = true;
                // Also used to build the suggested name: "My Config" becomes "My_Config.XML".
                exportDlg.DefaultExt = "XML";
                exportDlg.SupportMultiDottedExtensions = true;
                exportDlg.Filter = Resources.MMIPlug_in.EC_Filter;
                exportDlg.Title = Resources.MMIPlug_in.EC_Header;

                // grab the currently selected configuration name 
                // create the default file name out of that
                String configName = Configuration_comboBox.SelectedItem as String;
                SystemConfiguration cfg = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                String location = cfg.GetElement("export_config", "path", "");

                // A stored folder that no longer exists is ignored and the dialog opens at its
                // default location.
                if (!String.IsNullOrEmpty(location) && System.IO.Directory.Exists(location))
                {
                    exportDlg.InitialDirectory = location;
                }
                exportDlg.FileName = configName.Replace(' ', '_') + "." + exportDlg.DefaultExt;

                if (exportDlg.ShowDialog(this) == DialogResult.OK)
                {
                    // if the filename does not come with the "XML" extension
                    // the add it
                    if ( (exportDlg.FileName.Length >= 4 && exportDlg.FileName.Substring(exportDlg.FileName.Length - 4, 4).ToUpper() != ".XML") 
                        || exportDlg.FileName.Length < 4)
                    {
                        // Checks the last four characters ignoring case: "out.xml" is kept,
                        // "out.txt" becomes "out.txt.XML", and a name shorter than four
                        // characters, such as "ab", also gets ".XML".
                        exportDlg.FileName += ".XML";
                    }

                    // save the path to the config
                    cfg.SetElement("export_config", "path", System.IO.Path.GetDirectoryName(exportDlg.FileName));
                    cfg.Save();

                    string productName = ProductKey_comboBox.SelectedItem as String;

                    // After selecting the location to save the file to
                    // save the file
                    System.Xml.XmlElement sct =  m_Configure.GetSection(configName);

                    // If the section is not found, nothing is written, but the dialog still
                    // closes. File.Delete does nothing when the file does not exist.
                    if (sct != null)
                    {
						// Delete the file if it exists (thus overwriting it)
		                System.IO.File.Delete(exportDlg.FileName);

		                // Create a new configuration
						var newConfigure = new TestAndConfiguration(productName, exportDlg.FileName);

						// Only the inner XML is copied, so attributes on the source section
						// element are not carried over.
						System.Xml.XmlElement newSct = newConfigure.CreateSection(configName);
						// Copy contents of current configuration to the newly created empty configuration
						newSct.InnerXml = sct.InnerXml;
						// save the new config
						newConfigure.Save();
                    }
                }
                // Reached on OK and on cancel; after an exception the dialog stays open, so the
                // user can try again.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, String.Format(Resources.MMIPlug_in.EC_Fail, ex.Message), Resources.MMIPlug_in.EC_Header, MessageBoxButtons.OK, MessageBoxIcon.Error );
                ALRATO.EventBus.Log("Error", "ExportConfigurationDlg", "Save Configuration failed!", ex);
            }

            // Every exception is caught above, so the save dialog is disposed on each path.
            exportDlg.Dispose();
        }
    }
}
