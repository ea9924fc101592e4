/*
 * Builds product keys from the form's inputs and uses them either to produce an encrypted key
 * string or to encrypt a parameter file. The first tab reads type id, version, model, application,
 * sub-type, password, sixteen access check boxes and four property check boxes; GetProductKey
 * validates these, stores the access and property bits per type/model/application in
 * SystemConfiguration, and returns a ProductKey that Create_button_Click encrypts to the
 * clipboard. The second tab builds a key without access bits and encrypts a chosen parameter file
 * with it, then reloads the output to check it. Every combo-box list is saved in
 * SystemConfiguration as a comma-joined string, and selection handlers reload the dependent lists
 * in a cascade: type id, then version and model, then application.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Renrenia;
using CoreModules;

namespace MMIPlugin
{
    using System;
    using MMIPlugin.Resources;

    public partial class CreateProductKey : UserControl
    {
        /// <summary>
        /// Section names passed to SystemConfiguration.GetElement/SetElement; the element name
        /// inside each section is built from the type id and, for some sections, the model and
        /// application names.
        /// </summary>
        private const string XML_PROD_ACCESS = "prodaccess";
        private const string XML_PRODUCT_TYPE = "prodtype";
        private const string XML_PRODUCT_VERSION = "prodversions";
        private const string XML_PRODUCT_SPECIAL = "prodspecial";
        private const string XML_MODEL_NAME = "modelname";
        private const string XML_APPLICATION_NAME = "applicationname";

        public CreateProductKey()
        {
            InitializeComponent();
        }

        #region Program-specific functions

    /// <summary>
    /// Returns "typeidMmodelAapplication" with every '?' turned into '_'; for example typeid "_T1",
    /// model "X" and application "" give "_T1MXA". Model and application are read from the first
    /// tab's boxes, so the same name is built from GetAccess and GetProductKey.
    /// </summary>
    private string GetTypeConfigName(string typeid)
    {
        string appname = ApplicationName_comboBox.Text.Trim();
        string modname = ModelName_comboBox.Text.Trim();

        // The typed text wins; the selected item is used only when the text is empty after
        // trimming.
        if (string.IsNullOrEmpty(appname) && ApplicationName_comboBox.SelectedItem != null)
        {
            appname = ApplicationName_comboBox.SelectedItem.ToString();
        }

        if (string.IsNullOrEmpty(modname) && ModelName_comboBox.SelectedItem != null)
        {
            modname = ModelName_comboBox.SelectedItem.ToString();
        }

        return string.Format("{0}M{1}A{2}",
               typeid.Replace('?', '_'),
               modname.Replace('?', '_'),
               appname.Replace('?', '_'));
    }

    /// <summary>
    /// Loads the stored access and property masks for the current type/model/application and ticks
    /// the check boxes to match. It prepends "_" before building the name, which gives the same
    /// "_T1MXA" form that GetProductKey writes. It does nothing without a type id selection, and
    /// any exception is swallowed so the boxes stay unchanged.
    /// </summary>
    private void GetAccess(string typeid)
    {
        typeid = typeid.Insert(0, "_");
        if (TypeId_comboBox.SelectedItem != null)
        {
            try
            {
                string typeconfigname = GetTypeConfigName(typeid);
                SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
                int access_right = 0;

                // A missing entry defaults to "0", which clears all sixteen access boxes.
                string result = brimevel_System.GetElement(XML_PROD_ACCESS, typeconfigname, "0");
                if (Int32.TryParse(result, out access_right))
                {
                    // Bit n-1 of the mask drives classN; a stored value of 5 (0x1 | 0x4) ticks
                    // class1 and class3 and clears the rest.
                    class1_checkBox.Checked = (access_right & 0x1) == 0x1;
                    class2_checkBox.Checked = (access_right & 0x2) == 0x2;
                    class3_checkBox.Checked = (access_right & 0x4) == 0x4;
                    class4_checkBox.Checked = (access_right & 0x8) == 0x8;
                    class5_checkBox.Checked = (access_right & 0x10) == 0x10;
                    class6_checkBox.Checked = (access_right & 0x20) == 0x20;
                    class7_checkBox.Checked = (access_right & 0x40) == 0x40;
                    class8_checkBox.Checked = (access_right & 0x80) == 0x80;
                    class9_checkBox.Checked = (access_right & 0x100) == 0x100;
                    class10_checkBox.Checked = (access_right & 0x200) == 0x200;
                    class11_checkBox.Checked = (access_right & 0x400) == 0x400;
                    class12_checkBox.Checked = (access_right & 0x800) == 0x800;
                    class13_checkBox.Checked = (access_right & 0x1000) == 0x1000;
                    class14_checkBox.Checked = (access_right & 0x2000) == 0x2000;
                    class15_checkBox.Checked = (access_right & 0x4000) == 0x4000;
                    class16_checkBox.Checked = (access_right & 0x8000) == 0x8000;
                }

                // The default here is "", which TryParse rejects, so without a stored entry the
                // four property boxes keep their current state. Bits: 0x1 Permanent, 0x2 Download,
                // 0x4 Encrypt, 0x8 AutoGenerate.
                string special_props = brimevel_System.GetElement(XML_PRODUCT_SPECIAL, typeconfigname, "");
                if (Int32.TryParse(special_props, out access_right))
                {
                    Permanent_checkBox.Checked = (access_right & 0x1) == 0x1;
                    Download_checkBox.Checked = (access_right & 0x2) == 0x2;
                    Encrypt_checkBox.Checked = (access_right & 0x4) == 0x4;
                    AutoGenerate_checkBox.Checked = (access_right & 0x8) == 0x8;
                } 
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Reads a comma-separated list stored under "_item" (with '?' as '_') in the given section and
    /// appends its entries to the combo box. The menu is not cleared here, so callers clear it
    /// first to avoid duplicates.
    /// </summary>
    private void GetMenu(string menuName, string item,  ComboBox menu)
    {
         SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
         string itemname = string.Format("_{0}", item);
         string items = brimevel_System.GetElement(menuName, itemname.Replace('?', '_'), "");

         if (!string.IsNullOrEmpty(items))
         {
             // Split keeps empty entries, so a stored "a,,b" adds an empty item between a and b.
             menu.Items.AddRange(items.Split(new char[] {','}));
             
             if(menu.Items.Count > 0)
             {
                // Setting the index raises the box's SelectedIndexChanged, so loading a model list
                // can cascade into loading the application list and access boxes.
                menu.SelectedIndex = 0;              
             }
         }
    }

    /// <summary>
    /// Unlike GetMenu, this clears the menu first, so calling it on every drop-down rereads the
    /// stored "idlist" without piling up entries.
    /// </summary>
    private void GetIdMenu( ComboBox menu)
    {
        SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
        string typeid = brimevel_System.GetElement(XML_PRODUCT_TYPE, "idlist", "");
        
        menu.Items.Clear();
        if (!string.IsNullOrEmpty(typeid))
        {
            menu.Items.AddRange(typeid.Split(new char[] { ',' }));
        }
    }

    /// <summary>
    /// Moves itemName to the top of the menu, most recent first: every exact match is removed, then
    /// one trimmed copy is inserted at index 0. Items [a, b, a] with "a" become [a, b]. A null name
    /// leaves the menu untouched; an empty string is still inserted.
    /// </summary>
    private void UpdateMenuItem(string itemName, ComboBox menu)
    {
        if(itemName != null)
        {
            itemName = itemName.Trim();
            int findindex = menu.FindStringExact(itemName);
            // FindStringExact finds one match at a time, so the loop repeats until none is left.
            while(findindex != -1)
            {
                menu.Items.RemoveAt(findindex);
                findindex = menu.FindStringExact(itemName);
            }

            menu.Items.Insert(0, itemName);
        }
    }

    /// <summary>
    /// Writes all current menu entries as one comma-joined string under "_item"; an entry that
    /// itself contains a comma will be read back by GetMenu as separate entries.
    /// </summary>
    private void SaveMenu(string menuName, string item, ComboBox menu)
    {
        SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
        string[] menuItems = new string[menu.Items.Count];
        menu.Items.CopyTo(menuItems, 0);

        string itemname = string.Format("_{0}", item.Replace('?', '_'));
        brimevel_System.SetElement(menuName, itemname, string.Join(",", menuItems));
    }

    /// <summary>
    /// Validates the first tab, stores its access and property bits and menus, and returns a
    /// ProductKey, or null after a warning when type id, version, password or every access box is
    /// missing. Steps run in this order: resolve fields, validate, fill empty menus, build masks,
    /// save masks, build key, update and save menus, then reselect the first type id.
    /// </summary>
    private ProductKey GetProductKey()
    {
        string typeid = TypeId_comboBox.Text.Trim();
        string version = VersionId_comboBox.Text.Trim();
        string password = Password_textBox.Text;
        string molecule = subType_textBox.Text.Trim();
        int props = 0;
        int access = 0;

        string appname = ApplicationName_comboBox.Text.Trim();
        string modname = ModelName_comboBox.Text.Trim();
        SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

        // Each field falls back from the typed text to the selected item only when the text is
        // empty.
        if (string.IsNullOrEmpty(appname) && ApplicationName_comboBox.SelectedItem != null)
        {
            appname = ApplicationName_comboBox.SelectedItem.ToString();
        }

        if (string.IsNullOrEmpty(modname) && ModelName_comboBox.SelectedItem != null)
        {
            modname = ModelName_comboBox.SelectedItem.ToString();
        }

        if(string.IsNullOrEmpty(typeid) && TypeId_comboBox.SelectedItem != null)
        {
            typeid = TypeId_comboBox.SelectedItem.ToString();
        }

        if (string.IsNullOrEmpty(typeid))
        {
            MessageBox.Show(this, MMIPlug_in.CP_ExpectedProdType, MMIPlug_in.CP_TypeMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            TypeId_comboBox.Focus();
            return null;
        }

        if (string.IsNullOrEmpty(version) && VersionId_comboBox.SelectedItem != null)
        {
            version = VersionId_comboBox.SelectedItem.ToString();
        }

        if (string.IsNullOrEmpty(version))
        {
            MessageBox.Show(this, MMIPlug_in.CP_ExpectedVersionType, MMIPlug_in.CP_VersionMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            TypeId_comboBox.Focus();
            return null;
        }

        if (string.IsNullOrEmpty(password))
        {
            MessageBox.Show(this, MMIPlug_in.CP_ExpectedPassword, MMIPlug_in.CP_PasswordMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Password_textBox.Focus();
            return null;
        }

        // Empty menus are loaded from storage before UpdateMenuItem runs, so the lists saved below
        // keep earlier entries instead of holding only the current value.
        if (TypeId_comboBox.Items.Count == 0)
        {
            GetIdMenu(TypeId_comboBox);
        }

        if (VersionId_comboBox.Items.Count == 0)
        {
            GetMenu(XML_PRODUCT_VERSION, typeid, VersionId_comboBox);
        }

        if (ModelName_comboBox.Items.Count == 0)
        {
            GetMenu(XML_MODEL_NAME, typeid, ModelName_comboBox);
        }

        if (ApplicationName_comboBox.Items.Count == 0)
        {
            GetMenu(XML_APPLICATION_NAME, typeid, ApplicationName_comboBox);
        }

        // Sums the ticked boxes into a 16-bit mask; class1 and class16 ticked give 0x8001 = 32769.
        access |= class1_checkBox.Checked ? 0x1 : 0;
        access |= class2_checkBox.Checked ? 0x2 : 0;
        access |= class3_checkBox.Checked ? 0x4 : 0;
        access |= class4_checkBox.Checked ? 0x8 : 0;
        access |= class5_checkBox.Checked ? 0x10 : 0;
        access |= class6_checkBox.Checked ? 0x20 : 0;
        access |= class7_checkBox.Checked ? 0x40 : 0;
        access |= class8_checkBox.Checked ? 0x80 : 0;
        access |= class9_checkBox.Checked ? 0x100 : 0;
        access |= class10_checkBox.Checked ? 0x200 : 0;
        access |= class11_checkBox.Checked ? 0x400 : 0;
        access |= class12_checkBox.Checked ? 0x800 : 0;
        access |= class13_checkBox.Checked ? 0x1000 : 0;
        access |= class14_checkBox.Checked ? 0x2000 : 0;
        access |= class15_checkBox.Checked ? 0x4000 : 0;
        access |= class16_checkBox.Checked ? 0x8000 : 0;

        // A key with no access class is refused.
        if (access == 0)
        {
            MessageBox.Show(this, MMIPlug_in.CP_ExpectedAccessRights, MMIPlug_in.CP_AccessMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            class1_checkBox.Focus();
            return null;
        }

        // With the designer defaults (Permanent and AutoGenerate ticked) props is 0x1 | 0x8 = 9.
        props |= Permanent_checkBox.Checked ? 0x1 : 0;
        props |= Download_checkBox.Checked ? 0x2 : 0;
        props |= Encrypt_checkBox.Checked ? 0x4 : 0;
        props |= AutoGenerate_checkBox.Checked ? 0x8 : 0;

        // Save configuration
        string typeconfigname = GetTypeConfigName(typeid);
        // The "_" prefix makes this name match the one GetAccess reads, e.g. "_T1MXA".
        typeconfigname = typeconfigname.Insert(0, "_");

        brimevel_System.SetElement(XML_PROD_ACCESS, typeconfigname, access.ToString());
        brimevel_System.SetElement(XML_PRODUCT_SPECIAL, typeconfigname, props.ToString());
        // The masks are saved before the key is built, so they persist even if encrypting the key
        // later fails.
        brimevel_System.Save();

        // Create product key
        ProductKey productkey = new ProductKey();

        string applicationName = appname;
        string modelName = modname;

        if (!string.IsNullOrEmpty(appname))
        {
            applicationName = appname.Insert(0, "A");
        }

        if (!string.IsNullOrEmpty(modname))
        {
            modelName = modname.Insert(0, "M");
        }

        // ProductType is typeid, "V", version, then model with an "M" prefix and application with
        // an "A" prefix only when non-empty, then the sub-type; T1, 2, X, empty application and
        // sub-type "s" give "T1V2MXs".
        productkey.ProductType = string.Format("{0}V{1}{2}{3}{4}", typeid, version, modelName, applicationName, molecule);
        productkey.ProductPassword = password;
        productkey.Access = access;
        productkey.DownloadParameterDefinitions = Download_checkBox.Checked;
        productkey.PermanentProductKey = Permanent_checkBox.Checked;
        // The Encrypt box maps to ImportXmlDefinitions and the AutoGenerate box to IndividualType.
        productkey.ImportXmlDefinitions = Encrypt_checkBox.Checked;
        productkey.IndividualType = AutoGenerate_checkBox.Checked;

        // Add or update menu items
        UpdateMenuItem(typeid, TypeId_comboBox);
        UpdateMenuItem(version, VersionId_comboBox);
        UpdateMenuItem(modname, ModelName_comboBox);
        UpdateMenuItem(appname, ApplicationName_comboBox);

        // The second tab's menus get the same values, so both tabs offer what was just used.
        UpdateMenuItem(typeid, TypeId2_comboBox);
        UpdateMenuItem(modname, ModelName2_comboBox);
        UpdateMenuItem(version, VersionId2_comboBox);
        UpdateMenuItem(appname, ApplicationName2_comboBox);

        // The type id list is shared by both tabs and stored as a single "idlist" element.
        string [] typeIds = new string[TypeId_comboBox.Items.Count];
        TypeId_comboBox.Items.CopyTo(typeIds, 0);
        brimevel_System.SetElement(XML_PRODUCT_TYPE, "idlist", string.Join(",", typeIds));
        SaveMenu(XML_PRODUCT_VERSION, typeid, VersionId_comboBox);
        SaveMenu(XML_MODEL_NAME, typeid, ModelName_comboBox);

        // Application names are stored per type and model ("T1MX"), while versions and models are
        // stored per type id only.
        typeconfigname = string.Format("{0}M{1}",
               typeid.Replace('?', '_'),
               modname.Replace('?', '_'));
        SaveMenu(XML_APPLICATION_NAME, typeconfigname, ApplicationName_comboBox);

        brimevel_System.Save();

        // UpdateMenuItem put the used type id at index 0, so this reselects it and its
        // SelectedIndexChanged handler reloads the dependent menus and check boxes from what was
        // just saved.
        TypeId_comboBox.SelectedIndex = 0;
        TypeId2_comboBox.SelectedIndex = 0;
        return productkey;
    }

        #endregion

        #region Event handlers

        /// <summary>
        /// Lets the user pick the parameter file, starting in the folder remembered under
        /// parmfile/src. It is also called from encrypt_button_Click when no file has been chosen
        /// yet.
        /// </summary>
        private void File_button_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;
            string dir = brimevel_System.GetElement("parmfile", "src", "");
            if (!string.IsNullOrEmpty(dir))
            {
                openFileDialog.InitialDirectory = dir;
            }

            openFileDialog.Title = MMIPlug_in.CP_ParamFileFilterHeader;
            openFileDialog.Filter = MMIPlug_in.CP_ParamFileFilter;
            openFileDialog.FilterIndex = 0;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.AddExtension = true;
            openFileDialog.ValidateNames = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                dir = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                // Only the folder is remembered, saved as a full path, so the next dialog opens in
                // it.
                brimevel_System.SetElement("parmfile", "src", System.IO.Path.GetFullPath(dir));
                brimevel_System.Save();

                // encrypt_button_Click checks this text box to see whether a file was chosen; a
                // cancelled dialog leaves it unchanged.
                Path_textbox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The id list is reread on every drop-down so ids saved from either tab show up.
        /// </summary>
        private void TypeId_comboBox_DropDown(object sender, EventArgs e)
        {
            GetIdMenu(TypeId_comboBox);
        }

        private void TypeId2_comboBox_DropDown(object sender, EventArgs e)
        {
            GetIdMenu(TypeId2_comboBox);
        }

        /// <summary>
        /// Shows nothing if GetProductKey rejected the input, since it has already warned the user.
        /// </summary>
        private void Create_button_Click(object sender, EventArgs e)
        {
            ProductKey productkey = GetProductKey();
            if (productkey != null)
            {
                try
                {
                    // Any failure from Encrypt or the clipboard is swallowed, so in that case no
                    // message appears.
                    Clipboard.SetText(productkey.Encrypt());
                    MessageBox.Show(this, MMIPlug_in.CP_KeyCreated, MMIPlug_in.CP_KeyCreatedHeader, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch 
                { }
            }
        }

        /// <summary>
        /// Switching type id clears the version, model and application menus and their text, then
        /// reloads the access boxes and all three lists stored for the new id.
        /// </summary>
        private void TypeId_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TypeId_comboBox.SelectedItem != null)
            {
                try
                {
                    // Clearing first is needed because GetMenu only appends.
                    VersionId_comboBox.Items.Clear();
                    VersionId_comboBox.Text = "";
                    ModelName_comboBox.Items.Clear();
                    ModelName_comboBox.Text = "";
                    ApplicationName_comboBox.Items.Clear();
                    ApplicationName_comboBox.Text = "";

                    string typekey = TypeId_comboBox.SelectedItem.ToString();
                    GetAccess(typekey);
                    GetMenu(XML_PRODUCT_VERSION, typekey, VersionId_comboBox);
                    // Loading models selects the first one, which can raise
                    // ModelName_comboBox_SelectedIndexChanged and load an application list before
                    // the line below runs.
                    GetMenu(XML_MODEL_NAME, typekey, ModelName_comboBox);

                    // The application list is keyed by type and the current model text, e.g.
                    // "T1MX".
                    string appName = string.Format("{0}M{1}",
                           typekey.Replace('?', '_'),
                           ModelName_comboBox.Text.Replace('?', '_'));

                    GetMenu(XML_APPLICATION_NAME, appName, ApplicationName_comboBox);
                }
                catch { }
            }
        }

        /// <summary>
        /// Second-tab counterpart of the type-id handler; it has no access boxes to load, and the
        /// application list is loaded later by ModelName2_comboBox_SelectedIndexChanged.
        /// </summary>
        private void TypeId2_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TypeId2_comboBox.SelectedItem != null)
            {
                try
                {
                    VersionId2_comboBox.Items.Clear();
                    VersionId2_comboBox.Text = "";
                    ModelName2_comboBox.Items.Clear();
                    ModelName2_comboBox.Text = "";
                    ApplicationName2_comboBox.Items.Clear();
                    ApplicationName2_comboBox.Text = "";

                    string typekey = TypeId2_comboBox.SelectedItem.ToString();
                    GetMenu(XML_PRODUCT_VERSION, typekey, VersionId2_comboBox);
                    GetMenu(XML_MODEL_NAME, typekey, ModelName2_comboBox);
                    // applicationname has to wait until model name ready.
                }
                catch { }
            }
        }

        /// <summary>
        /// Empty, but the designer subscribes it to the version box's SelectedIndexChanged, so it
        /// cannot be removed without changing InitializeComponent.
        /// </summary>
        private void VersionId_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a key from the second tab and encrypts the selected parameter file with it into a
        /// user-chosen ".enc" file. It validates type, version and password, saves the menus, asks
        /// for a parameter file if none is set, builds the key, asks where to save, encrypts, then
        /// loads the result with the same key to verify it.
        /// </summary>
        private void encrypt_button_Click(object sender, EventArgs e)
        {
            string appName;

            string typeid = TypeId2_comboBox.Text;
            string version = VersionId2_comboBox.Text;
            string password = Password2_textBox.Text;
            string molecule = subType2_textBox.Text.Trim();
            string appname = ApplicationName2_comboBox.Text.Trim();
            string modname = ModelName2_comboBox.Text.Trim();
            SystemConfiguration brimevel_System = FactoryRegistry.GetObject("SystemConfiguration") as SystemConfiguration;

            // Same fallback as on the first tab: the selected item is used only when the text is
            // empty.
            if (string.IsNullOrEmpty(appname) && ApplicationName2_comboBox.SelectedItem != null)
            {
                appname = ApplicationName2_comboBox.SelectedItem.ToString();
            }

            if (string.IsNullOrEmpty(modname) && ModelName2_comboBox.SelectedItem != null)
            {
                modname = ModelName2_comboBox.SelectedItem.ToString();
            }

            if (string.IsNullOrEmpty(typeid) && TypeId2_comboBox.SelectedItem != null)
            {
                typeid = TypeId2_comboBox.SelectedItem.ToString();
            }

            if (string.IsNullOrEmpty(typeid))
            {
                MessageBox.Show(this, MMIPlug_in.CP_ExpectedProdType, MMIPlug_in.CP_TypeMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                TypeId2_comboBox.Focus();
                return;
            }

            if (string.IsNullOrEmpty(version) && VersionId2_comboBox.SelectedItem != null)
            {
                version = VersionId2_comboBox.SelectedItem.ToString();
            }

            if (string.IsNullOrEmpty(version))
            {
                MessageBox.Show(this, MMIPlug_in.CP_ExpectedVersionType, MMIPlug_in.CP_VersionMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                VersionId2_comboBox.Focus();
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                MessageBox.Show(this, MMIPlug_in.CP_ExpectedPassword, MMIPlug_in.CP_PasswordMissing, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Password2_textBox.Focus();
                return;
            }

            // Check model name menu
            if (TypeId2_comboBox.Items.Count == 0)
            {
                GetIdMenu(TypeId2_comboBox);
            }

            // Empty menus are filled from storage first so the saved lists keep their earlier
            // entries.
            if (VersionId2_comboBox.Items.Count == 0)
            {
                GetMenu(XML_PRODUCT_VERSION, typeid, VersionId2_comboBox);
            }

            if (ModelName2_comboBox.Items.Count == 0)
            {
                GetMenu(XML_MODEL_NAME, typeid, ModelName2_comboBox);
            }

            if (ApplicationName2_comboBox.Items.Count == 0)
            {
                GetMenu(XML_APPLICATION_NAME, typeid, ApplicationName2_comboBox);
            }

            // Add new menu items
            UpdateMenuItem(typeid, TypeId2_comboBox);
            UpdateMenuItem(version, VersionId2_comboBox);
            UpdateMenuItem(modname, ModelName2_comboBox);
            UpdateMenuItem(appname, ApplicationName2_comboBox);

            // If the file dialog is cancelled the text stays empty and the method returns, after
            // the menus were updated but before anything is saved.
            if (string.IsNullOrEmpty(Path_textbox.Text.Trim()))
            {
                // No parameter file selected.
                File_button_Click(this, e);

                if (string.IsNullOrEmpty(Path_textbox.Text.Trim()))
                {
                    // Selection abandoned
                    return;
                }
            }

            // Saves the second tab's menus under the same names the first tab uses, so both tabs
            // share one stored set.
            string[] typeIds = new string[TypeId2_comboBox.Items.Count];
            TypeId2_comboBox.Items.CopyTo(typeIds, 0);
            brimevel_System.SetElement(XML_PRODUCT_TYPE, "idlist", string.Join(",", typeIds));

            SaveMenu(XML_PRODUCT_VERSION, typeid, VersionId2_comboBox);
            SaveMenu(XML_MODEL_NAME, typeid, ModelName2_comboBox);

            appName = string.Format("{0}M{1}",
                   typeid.Replace('?', '_'),
                   modname.Replace('?', '_'));
            SaveMenu(XML_APPLICATION_NAME, appName, ApplicationName2_comboBox);

            brimevel_System.Save();

            // Create product key
            ProductKey prodkey = new ProductKey();

            // The same "A" and "M" prefixes and field order as GetProductKey, so equal inputs give
            // equal ProductType strings; this key carries no access or property bits.
            if(!string.IsNullOrEmpty(appname))
            {
                appname = appname.Insert(0, "A");
            }
            
            if(!string.IsNullOrEmpty(modname))
            {
                modname = modname.Insert(0, "M");
            }

            prodkey.ProductType = string.Format("{0}V{1}{2}{3}{4}", typeid, version, modname, appname, molecule);
            prodkey.ProductPassword = password;

            // Reselecting index 0 fires the type handler, which clears and reloads the menus;
            // prodkey is already built from the locals, so it is not affected.
            TypeId2_comboBox.SelectedIndex = 0;
            VersionId2_comboBox.SelectedIndex = 0;

            // Ask user where to encrypt
            string dir = brimevel_System.GetElement("parmfile", "dst", "");
            if (!string.IsNullOrEmpty(dir))
            {
                saveFileDialog1.InitialDirectory = dir;
            }

            saveFileDialog1.Title = MMIPlug_in.CP_EncFileDst;
            // The default file name is the ProductType with '?' as '_' plus ".enc", e.g.
            // "T1V2MX.enc".
            string fileName = prodkey.ProductType.Replace('?', '_') + ".enc";
            saveFileDialog1.FileName = fileName;
            DialogResult diagres = saveFileDialog1.ShowDialog();
            if (diagres == DialogResult.OK)
            {
                // The folder of the chosen output is remembered under parmfile/dst for the next
                // save dialog.
                dir = System.IO.Path.GetDirectoryName(saveFileDialog1.FileName);

                brimevel_System.SetElement("parmfile", "dst", dir);
                brimevel_System.Save();

                // Save file
                Tools.Parameters param = new Tools.Parameters();
                try
                {
                    
                    // Reads the file shown in Path_textbox and writes the encrypted copy; on
                    // failure the message is shown and nothing is checked or deleted.
                    param.Encrypt(Path_textbox.Text, saveFileDialog1.FileName, prodkey.Key);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, MMIPlug_in.CP_SaveError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Make sure output file is OK
                try
                {
                    // Reloading with the same key checks that the written file can be read back.
                    param.Load(saveFileDialog1.FileName, prodkey.Key);
                }
                catch
                {
                    MessageBox.Show(this, MMIPlug_in.IPF_LoadError, MMIPlug_in.IPF_LoadErrorHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // An output that cannot be read back is deleted so no unusable file is left
                    // behind.
                    System.IO.File.Delete(saveFileDialog1.FileName);
                }

            }
        }

        /// <summary>
        /// Runs when the second tab's model list drops down with type, version and model selected.
        /// It passes the second tab's type id to GetAccess, which builds the name from the first
        /// tab's model and application boxes and sets the first tab's check boxes.
        /// </summary>
        private void ModelName1_comboBox_DropDown(object sender, EventArgs e)
        {
            if (TypeId2_comboBox.SelectedItem != null && VersionId2_comboBox.SelectedItem != null && ModelName2_comboBox.SelectedItem != null)
            {
                try
                {
                    GetAccess(TypeId2_comboBox.SelectedItem.ToString());
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Needs type, version and model all selected; it then rebuilds the application list for
        /// "typeMmodel" and refreshes the access boxes.
        /// </summary>
        private void ModelName_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TypeId_comboBox.SelectedItem != null && VersionId_comboBox.SelectedItem != null && ModelName_comboBox.SelectedItem != null)
            {
                // No '?' replacement is needed here because GetMenu applies it and adds the "_"
                // prefix, giving "_T1MX".
                string applicationName = string.Format("{0}M{1}", TypeId_comboBox.SelectedItem.ToString(), ModelName_comboBox.SelectedItem.ToString());
                ApplicationName_comboBox.Items.Clear();
                ApplicationName_comboBox.Text = "";
                GetAccess(TypeId_comboBox.SelectedItem.ToString());
                // Loading selects the first application, which raises
                // ApplicationName_comboBox_SelectedIndexChanged and reloads the access boxes for
                // the full type/model/application name.
                GetMenu(XML_APPLICATION_NAME, applicationName, ApplicationName_comboBox);
            }
        }

        /// <summary>
        /// Reloads the stored access and property boxes whenever the application changes, since
        /// they are stored per type, model and application.
        /// </summary>
        private void ApplicationName_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TypeId_comboBox.SelectedItem != null && VersionId_comboBox.SelectedItem != null && ModelName_comboBox.SelectedItem != null)
            {
                GetAccess(TypeId_comboBox.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Second-tab counterpart: refills the application list for the selected type and model;
        /// there are no access boxes to refresh.
        /// </summary>
        private void ModelName2_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TypeId2_comboBox.SelectedItem != null && VersionId2_comboBox.SelectedItem != null && ModelName2_comboBox.SelectedItem != null)
            {
                string applicationName = string.Format("{0}M{1}", TypeId2_comboBox.SelectedItem.ToString(), ModelName2_comboBox.SelectedItem.ToString());
                ApplicationName2_comboBox.Items.Clear();
                ApplicationName2_comboBox.Text = "";

                GetMenu(XML_APPLICATION_NAME, applicationName, ApplicationName2_comboBox);
            }
        }

        /// <summary>
        /// Empty, but the designer subscribes it to the second application box, so it must stay
        /// unless InitializeComponent changes.
        /// </summary>
        private void ApplicationName2_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
           
        }
        #endregion

        }
}
