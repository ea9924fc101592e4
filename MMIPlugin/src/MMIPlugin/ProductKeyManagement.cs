/*
 * Shows the stored product keys in a dialog and lets the user add or delete them. The constructor
 * takes the shared key store from the factory registry and fills the list view from it. Adding
 * checks the typed text with ProductKey before storing it. Deleting removes each selected key and
 * raises a bus event for each one. Both actions then rebuild the list. The Delete button follows
 * the selection: a rebuild or focusing the text box disables it, and selecting a row enables it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MMIPlugin
{
    public class ProductKeyManagement : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button AddKey_button;
        private TextBox AddKey_textBox;
        private Button Delete_button;
        private TabControl productKeys_tabControl;
        private TabPage tabPage1;
        private Label label1;
        private ListView ActiveKeys_listview;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        /// <summary>
        /// Every handler reads and writes keys through this store, so it is set in the constructor
        /// before the first PopulateListBox call.
        /// </summary>
        private CoreModules.ProductKeys m_keys;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductKeyManagement));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.AddKey_button = new System.Windows.Forms.Button();
            this.AddKey_textBox = new System.Windows.Forms.TextBox();
            this.Delete_button = new System.Windows.Forms.Button();
            this.productKeys_tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.ActiveKeys_listview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.productKeys_tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.AddKey_button);
            this.groupBox1.Controls.Add(this.AddKey_textBox);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // AddKey_button
            // 
            this.AddKey_button.AccessibleDescription = null;
            this.AddKey_button.AccessibleName = null;
            resources.ApplyResources(this.AddKey_button, "AddKey_button");
            this.AddKey_button.BackgroundImage = null;
            this.AddKey_button.Font = null;
            this.AddKey_button.Name = "AddKey_button";
            this.AddKey_button.UseVisualStyleBackColor = true;
            this.AddKey_button.Click += new System.EventHandler(this.AddKey_button_Click);
            // 
            // AddKey_textBox
            // 
            this.AddKey_textBox.AccessibleDescription = null;
            this.AddKey_textBox.AccessibleName = null;
            resources.ApplyResources(this.AddKey_textBox, "AddKey_textBox");
            this.AddKey_textBox.BackgroundImage = null;
            this.AddKey_textBox.Font = null;
            this.AddKey_textBox.Name = "AddKey_textBox";
            this.AddKey_textBox.TextChanged += new System.EventHandler(this.AddKey_textBox_TextChanged);
            this.AddKey_textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.AddKey_textBox_KeyPress);
            this.AddKey_textBox.Enter += new System.EventHandler(this.AddKey_textBox_Enter);
            // 
            // Delete_button
            // 
            this.Delete_button.AccessibleDescription = null;
            this.Delete_button.AccessibleName = null;
            resources.ApplyResources(this.Delete_button, "Delete_button");
            this.Delete_button.BackgroundImage = null;
            this.Delete_button.Font = null;
            this.Delete_button.Name = "Delete_button";
            this.Delete_button.UseVisualStyleBackColor = true;
            this.Delete_button.Click += new System.EventHandler(this.Delete_button_Click);
            // 
            // productKeys_tabControl
            // 
            this.productKeys_tabControl.AccessibleDescription = null;
            this.productKeys_tabControl.AccessibleName = null;
            resources.ApplyResources(this.productKeys_tabControl, "productKeys_tabControl");
            this.productKeys_tabControl.BackgroundImage = null;
            this.productKeys_tabControl.Controls.Add(this.tabPage1);
            this.productKeys_tabControl.Font = null;
            this.productKeys_tabControl.Name = "productKeys_tabControl";
            this.productKeys_tabControl.SelectedIndex = 0;
            this.productKeys_tabControl.SelectedIndexChanged += new System.EventHandler(this.productKeys_tabControl_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.AccessibleDescription = null;
            this.tabPage1.AccessibleName = null;
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.BackgroundImage = null;
            this.tabPage1.Controls.Add(this.ActiveKeys_listview);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Controls.Add(this.Delete_button);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Font = null;
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // ActiveKeys_listview
            // 
            this.ActiveKeys_listview.AccessibleDescription = null;
            this.ActiveKeys_listview.AccessibleName = null;
            resources.ApplyResources(this.ActiveKeys_listview, "ActiveKeys_listview");
            this.ActiveKeys_listview.BackgroundImage = null;
            this.ActiveKeys_listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.ActiveKeys_listview.Font = null;
            this.ActiveKeys_listview.FullRowSelect = true;
            this.ActiveKeys_listview.Name = "ActiveKeys_listview";
            this.ActiveKeys_listview.UseCompatibleStateImageBehavior = false;
            this.ActiveKeys_listview.View = System.Windows.Forms.View.Details;
            this.ActiveKeys_listview.SelectedIndexChanged += new System.EventHandler(this.ActiveKeys_listview_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // ProductKeyManagement
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.productKeys_tabControl);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ProductKeyManagement";
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.productKeys_tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion


        public ProductKeyManagement()
        {
            InitializeComponent();

            m_keys = Renrenia.FactoryRegistry.GetObject("ProductKeys") as CoreModules.ProductKeys;

            PopulateListBox();
        }
        /// <summary>
        /// Rebuilds the rows from the store. Each row shows the dictionary value in its first
        /// column and the dictionary key in its second, which Delete_button_Click reads back.
        /// </summary>
        private void PopulateListBox()
        {
            ActiveKeys_listview.Items.Clear();

            ListViewItem lvItem;

            // Copying into a SortedDictionary orders the rows by key, so keys "B" and "A" are
            // listed as A, then B.
            var sortedKeys = new SortedDictionary<string, string>(m_keys.List());

            foreach (string key in sortedKeys.Keys)
            {
                lvItem = new ListViewItem(new string[] { sortedKeys[key], key });
                ActiveKeys_listview.Items.Add(lvItem);
            }

            // If no item in the listview is selected make sure 
            // that the delete button is grayed out
            if (ActiveKeys_listview.SelectedIndices.Count == 0)
            {
                // Items.Clear leaves no row selected, so this branch runs after every rebuild.
                Delete_button.Enabled = false;
            }
        }

        private void AddKey_button_Click(object sender, EventArgs e)
        {
            // The text is normalized before it is validated, so " ab-12 " is checked and stored as
            // "AB-12".
            string keyString = AddKey_textBox.Text.Trim().ToUpper();

            CoreModules.ProductKey pk = new CoreModules.ProductKey(keyString);

            if (pk.Valid)
            {
                m_keys.Add(pk.ProductType, keyString);
                PopulateListBox();
                // Clearing the text fires TextChanged, which disables the Add button until
                // something new is typed. On an invalid key the text is kept so it can be edited.
                AddKey_textBox.Text = "";
            }
            else
            {
                MessageBox.Show(this, MMIPlugin.Resources.MMIPlug_in.PK_KeyExpected, MMIPlugin.Resources.MMIPlug_in.PK_InvalidKey, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void AddKey_textBox_TextChanged(object sender, EventArgs e)
        {
            string keyString = AddKey_textBox.Text.Trim();

            // Whitespace-only input counts as empty, so "   " leaves Add disabled.
            AddKey_button.Enabled = !String.IsNullOrEmpty(keyString);
        }

        private void ActiveKeys_listview_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This only enables the button. Deselecting every row leaves it enabled until the text
            // box gains focus or the list is rebuilt.
            if (ActiveKeys_listview.SelectedIndices.Count > 0)
            {
                Delete_button.Enabled = true;
            }
        }

        private void AddKey_textBox_Enter(object sender, EventArgs e)
        {
            // Focusing the text box drops the selection, so Delete cannot act on rows chosen
            // before typing began.
            ActiveKeys_listview.SelectedIndices.Clear();
            ActiveKeys_listview.SelectedItems.Clear();
            Delete_button.Enabled = false;
        }

        private void Delete_button_Click(object sender, EventArgs e)
        {

            // The list view is not rebuilt until after the loop, so SelectedItems keeps the same
            // count and order while keys are deleted from the store.
            for(int i = 0 ;i<ActiveKeys_listview.SelectedIndices.Count ;i++)
            {
                ListViewItem selectedItem = ActiveKeys_listview.SelectedItems[i];
                // The second column holds the dictionary key that PopulateListBox wrote.
                string key = selectedItem.SubItems[1].Text;
                m_keys.Delete(key);

                // The event is raised once per deleted key, so deleting three rows raises it three
                // times.
                ALRATO.EventBus.GetObject("ProductKey").Event("List").Raise(this, null);
            }
               
            PopulateListBox();
        }

        private void OK_button_Click(object sender, EventArgs e)
        {
            Close();
        }


        private void AddKey_textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // '\r' is the character Enter produces. Empty or blank text is ignored, matching the
            // disabled state of the Add button.
            if ((int)e.KeyChar == '\r')
            {
                string keyString = AddKey_textBox.Text.Trim().ToUpper();

                if (keyString.Length > 0)
                {
                    AddKey_button_Click(sender, e);
                }
            }
        }

        private void productKeys_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }
    }
}
