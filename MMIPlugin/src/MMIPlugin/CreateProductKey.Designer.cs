using System.ComponentModel;
using System.Windows.Forms;

namespace MMIPlugin {
    partial class CreateProductKey {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateProductKey));
            this.encrypt_tabpage = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.Create_button = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.AutoGenerate_checkBox = new System.Windows.Forms.CheckBox();
            this.Encrypt_checkBox = new System.Windows.Forms.CheckBox();
            this.Download_checkBox = new System.Windows.Forms.CheckBox();
            this.Permanent_checkBox = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.class16_checkBox = new System.Windows.Forms.CheckBox();
            this.class15_checkBox = new System.Windows.Forms.CheckBox();
            this.class14_checkBox = new System.Windows.Forms.CheckBox();
            this.class13_checkBox = new System.Windows.Forms.CheckBox();
            this.class12_checkBox = new System.Windows.Forms.CheckBox();
            this.class11_checkBox = new System.Windows.Forms.CheckBox();
            this.class10_checkBox = new System.Windows.Forms.CheckBox();
            this.class9_checkBox = new System.Windows.Forms.CheckBox();
            this.class8_checkBox = new System.Windows.Forms.CheckBox();
            this.class7_checkBox = new System.Windows.Forms.CheckBox();
            this.class6_checkBox = new System.Windows.Forms.CheckBox();
            this.class5_checkBox = new System.Windows.Forms.CheckBox();
            this.class4_checkBox = new System.Windows.Forms.CheckBox();
            this.class3_checkBox = new System.Windows.Forms.CheckBox();
            this.class2_checkBox = new System.Windows.Forms.CheckBox();
            this.class1_checkBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.subType_textBox = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.ApplicationName_comboBox = new System.Windows.Forms.ComboBox();
            this.ModelName_comboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.VersionId_comboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.TypeId_comboBox = new System.Windows.Forms.ComboBox();
            this.Password_textBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.encrypt_button = new System.Windows.Forms.Button();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.subType2_textBox = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.ApplicationName2_comboBox = new System.Windows.Forms.ComboBox();
            this.ModelName2_comboBox = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.Password2_textBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.VersionId2_comboBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.TypeId2_comboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.File_button = new System.Windows.Forms.Button();
            this.Path_textbox = new System.Windows.Forms.TextBox();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.encrypt_tabpage.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // encrypt_tabpage
            // 
            this.encrypt_tabpage.Controls.Add(this.tabPage1);
            this.encrypt_tabpage.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.encrypt_tabpage, "encrypt_tabpage");
            this.encrypt_tabpage.Name = "encrypt_tabpage";
            this.encrypt_tabpage.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.Create_button);
            this.tabPage1.Controls.Add(this.groupBox4);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // Create_button
            // 
            resources.ApplyResources(this.Create_button, "Create_button");
            this.Create_button.Name = "Create_button";
            this.Create_button.UseVisualStyleBackColor = true;
            this.Create_button.Click += new System.EventHandler(this.Create_button_Click);
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.AutoGenerate_checkBox);
            this.groupBox4.Controls.Add(this.Encrypt_checkBox);
            this.groupBox4.Controls.Add(this.Download_checkBox);
            this.groupBox4.Controls.Add(this.Permanent_checkBox);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // AutoGenerate_checkBox
            // 
            resources.ApplyResources(this.AutoGenerate_checkBox, "AutoGenerate_checkBox");
            this.AutoGenerate_checkBox.Checked = true;
            this.AutoGenerate_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AutoGenerate_checkBox.Name = "AutoGenerate_checkBox";
            this.AutoGenerate_checkBox.UseVisualStyleBackColor = true;
            // 
            // Encrypt_checkBox
            // 
            resources.ApplyResources(this.Encrypt_checkBox, "Encrypt_checkBox");
            this.Encrypt_checkBox.Name = "Encrypt_checkBox";
            this.Encrypt_checkBox.UseVisualStyleBackColor = true;
            // 
            // Download_checkBox
            // 
            resources.ApplyResources(this.Download_checkBox, "Download_checkBox");
            this.Download_checkBox.Name = "Download_checkBox";
            this.Download_checkBox.UseVisualStyleBackColor = true;
            // 
            // Permanent_checkBox
            // 
            resources.ApplyResources(this.Permanent_checkBox, "Permanent_checkBox");
            this.Permanent_checkBox.Checked = true;
            this.Permanent_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Permanent_checkBox.Name = "Permanent_checkBox";
            this.Permanent_checkBox.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.class16_checkBox);
            this.groupBox3.Controls.Add(this.class15_checkBox);
            this.groupBox3.Controls.Add(this.class14_checkBox);
            this.groupBox3.Controls.Add(this.class13_checkBox);
            this.groupBox3.Controls.Add(this.class12_checkBox);
            this.groupBox3.Controls.Add(this.class11_checkBox);
            this.groupBox3.Controls.Add(this.class10_checkBox);
            this.groupBox3.Controls.Add(this.class9_checkBox);
            this.groupBox3.Controls.Add(this.class8_checkBox);
            this.groupBox3.Controls.Add(this.class7_checkBox);
            this.groupBox3.Controls.Add(this.class6_checkBox);
            this.groupBox3.Controls.Add(this.class5_checkBox);
            this.groupBox3.Controls.Add(this.class4_checkBox);
            this.groupBox3.Controls.Add(this.class3_checkBox);
            this.groupBox3.Controls.Add(this.class2_checkBox);
            this.groupBox3.Controls.Add(this.class1_checkBox);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // class16_checkBox
            // 
            resources.ApplyResources(this.class16_checkBox, "class16_checkBox");
            this.class16_checkBox.Name = "class16_checkBox";
            this.class16_checkBox.UseVisualStyleBackColor = true;
            // 
            // class15_checkBox
            // 
            resources.ApplyResources(this.class15_checkBox, "class15_checkBox");
            this.class15_checkBox.Name = "class15_checkBox";
            this.class15_checkBox.UseVisualStyleBackColor = true;
            // 
            // class14_checkBox
            // 
            resources.ApplyResources(this.class14_checkBox, "class14_checkBox");
            this.class14_checkBox.Name = "class14_checkBox";
            this.class14_checkBox.UseVisualStyleBackColor = true;
            // 
            // class13_checkBox
            // 
            resources.ApplyResources(this.class13_checkBox, "class13_checkBox");
            this.class13_checkBox.Name = "class13_checkBox";
            this.class13_checkBox.UseVisualStyleBackColor = true;
            // 
            // class12_checkBox
            // 
            resources.ApplyResources(this.class12_checkBox, "class12_checkBox");
            this.class12_checkBox.Name = "class12_checkBox";
            this.class12_checkBox.UseVisualStyleBackColor = true;
            // 
            // class11_checkBox
            // 
            resources.ApplyResources(this.class11_checkBox, "class11_checkBox");
            this.class11_checkBox.Name = "class11_checkBox";
            this.class11_checkBox.UseVisualStyleBackColor = true;
            // 
            // class10_checkBox
            // 
            resources.ApplyResources(this.class10_checkBox, "class10_checkBox");
            this.class10_checkBox.Name = "class10_checkBox";
            this.class10_checkBox.UseVisualStyleBackColor = true;
            // 
            // class9_checkBox
            // 
            resources.ApplyResources(this.class9_checkBox, "class9_checkBox");
            this.class9_checkBox.Name = "class9_checkBox";
            this.class9_checkBox.UseVisualStyleBackColor = true;
            // 
            // class8_checkBox
            // 
            resources.ApplyResources(this.class8_checkBox, "class8_checkBox");
            this.class8_checkBox.Name = "class8_checkBox";
            this.class8_checkBox.UseVisualStyleBackColor = true;
            // 
            // class7_checkBox
            // 
            resources.ApplyResources(this.class7_checkBox, "class7_checkBox");
            this.class7_checkBox.Name = "class7_checkBox";
            this.class7_checkBox.UseVisualStyleBackColor = true;
            // 
            // class6_checkBox
            // 
            resources.ApplyResources(this.class6_checkBox, "class6_checkBox");
            this.class6_checkBox.Name = "class6_checkBox";
            this.class6_checkBox.UseVisualStyleBackColor = true;
            // 
            // class5_checkBox
            // 
            resources.ApplyResources(this.class5_checkBox, "class5_checkBox");
            this.class5_checkBox.Name = "class5_checkBox";
            this.class5_checkBox.UseVisualStyleBackColor = true;
            // 
            // class4_checkBox
            // 
            resources.ApplyResources(this.class4_checkBox, "class4_checkBox");
            this.class4_checkBox.Name = "class4_checkBox";
            this.class4_checkBox.UseVisualStyleBackColor = true;
            // 
            // class3_checkBox
            // 
            resources.ApplyResources(this.class3_checkBox, "class3_checkBox");
            this.class3_checkBox.Name = "class3_checkBox";
            this.class3_checkBox.UseVisualStyleBackColor = true;
            // 
            // class2_checkBox
            // 
            resources.ApplyResources(this.class2_checkBox, "class2_checkBox");
            this.class2_checkBox.Name = "class2_checkBox";
            this.class2_checkBox.UseVisualStyleBackColor = true;
            // 
            // class1_checkBox
            // 
            resources.ApplyResources(this.class1_checkBox, "class1_checkBox");
            this.class1_checkBox.Name = "class1_checkBox";
            this.class1_checkBox.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.subType_textBox);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.ApplicationName_comboBox);
            this.groupBox1.Controls.Add(this.ModelName_comboBox);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.VersionId_comboBox);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.TypeId_comboBox);
            this.groupBox1.Controls.Add(this.Password_textBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // subType_textBox
            // 
            resources.ApplyResources(this.subType_textBox, "subType_textBox");
            this.subType_textBox.Name = "subType_textBox";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // ApplicationName_comboBox
            // 
            this.ApplicationName_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ApplicationName_comboBox, "ApplicationName_comboBox");
            this.ApplicationName_comboBox.Name = "ApplicationName_comboBox";
            this.ApplicationName_comboBox.SelectedIndexChanged += new System.EventHandler(this.ApplicationName_comboBox_SelectedIndexChanged);
            // 
            // ModelName_comboBox
            // 
            this.ModelName_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ModelName_comboBox, "ModelName_comboBox");
            this.ModelName_comboBox.Name = "ModelName_comboBox";
            this.ModelName_comboBox.SelectedIndexChanged += new System.EventHandler(this.ModelName_comboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // VersionId_comboBox
            // 
            resources.ApplyResources(this.VersionId_comboBox, "VersionId_comboBox");
            this.VersionId_comboBox.FormattingEnabled = true;
            this.VersionId_comboBox.Name = "VersionId_comboBox";
            this.VersionId_comboBox.SelectedIndexChanged += new System.EventHandler(this.VersionId_comboBox_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // TypeId_comboBox
            // 
            resources.ApplyResources(this.TypeId_comboBox, "TypeId_comboBox");
            this.TypeId_comboBox.FormattingEnabled = true;
            this.TypeId_comboBox.Name = "TypeId_comboBox";
            this.TypeId_comboBox.SelectedIndexChanged += new System.EventHandler(this.TypeId_comboBox_SelectedIndexChanged);
            this.TypeId_comboBox.DropDown += new System.EventHandler(this.TypeId_comboBox_DropDown);
            // 
            // Password_textBox
            // 
            resources.ApplyResources(this.Password_textBox, "Password_textBox");
            this.Password_textBox.Name = "Password_textBox";
            this.Password_textBox.UseSystemPasswordChar = true;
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
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.encrypt_button);
            this.tabPage2.Controls.Add(this.groupBox5);
            this.tabPage2.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // encrypt_button
            // 
            resources.ApplyResources(this.encrypt_button, "encrypt_button");
            this.encrypt_button.Name = "encrypt_button";
            this.encrypt_button.UseVisualStyleBackColor = true;
            this.encrypt_button.Click += new System.EventHandler(this.encrypt_button_Click);
            // 
            // groupBox5
            // 
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Controls.Add(this.subType2_textBox);
            this.groupBox5.Controls.Add(this.label12);
            this.groupBox5.Controls.Add(this.ApplicationName2_comboBox);
            this.groupBox5.Controls.Add(this.ModelName2_comboBox);
            this.groupBox5.Controls.Add(this.label9);
            this.groupBox5.Controls.Add(this.Password2_textBox);
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.label10);
            this.groupBox5.Controls.Add(this.VersionId2_comboBox);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Controls.Add(this.TypeId2_comboBox);
            this.groupBox5.Controls.Add(this.label8);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // subType2_textBox
            // 
            resources.ApplyResources(this.subType2_textBox, "subType2_textBox");
            this.subType2_textBox.Name = "subType2_textBox";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // ApplicationName2_comboBox
            // 
            this.ApplicationName2_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ApplicationName2_comboBox, "ApplicationName2_comboBox");
            this.ApplicationName2_comboBox.Name = "ApplicationName2_comboBox";
            this.ApplicationName2_comboBox.SelectedIndexChanged += new System.EventHandler(this.ApplicationName2_comboBox_SelectedIndexChanged);
            // 
            // ModelName2_comboBox
            // 
            this.ModelName2_comboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ModelName2_comboBox, "ModelName2_comboBox");
            this.ModelName2_comboBox.Name = "ModelName2_comboBox";
            this.ModelName2_comboBox.SelectedIndexChanged += new System.EventHandler(this.ModelName2_comboBox_SelectedIndexChanged);
            this.ModelName2_comboBox.DropDown += new System.EventHandler(this.ModelName1_comboBox_DropDown);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // Password2_textBox
            // 
            resources.ApplyResources(this.Password2_textBox, "Password2_textBox");
            this.Password2_textBox.Name = "Password2_textBox";
            this.Password2_textBox.UseSystemPasswordChar = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // VersionId2_comboBox
            // 
            resources.ApplyResources(this.VersionId2_comboBox, "VersionId2_comboBox");
            this.VersionId2_comboBox.FormattingEnabled = true;
            this.VersionId2_comboBox.Name = "VersionId2_comboBox";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // TypeId2_comboBox
            // 
            resources.ApplyResources(this.TypeId2_comboBox, "TypeId2_comboBox");
            this.TypeId2_comboBox.FormattingEnabled = true;
            this.TypeId2_comboBox.Name = "TypeId2_comboBox";
            this.TypeId2_comboBox.SelectedIndexChanged += new System.EventHandler(this.TypeId2_comboBox_SelectedIndexChanged);
            this.TypeId2_comboBox.DropDown += new System.EventHandler(this.TypeId2_comboBox_DropDown);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.File_button);
            this.groupBox2.Controls.Add(this.Path_textbox);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // File_button
            // 
            resources.ApplyResources(this.File_button, "File_button");
            this.File_button.Name = "File_button";
            this.File_button.UseVisualStyleBackColor = true;
            this.File_button.Click += new System.EventHandler(this.File_button_Click);
            // 
            // Path_textbox
            // 
            resources.ApplyResources(this.Path_textbox, "Path_textbox");
            this.Path_textbox.Name = "Path_textbox";
            this.Path_textbox.ReadOnly = true;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // CreateProductKey
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.encrypt_tabpage);
            this.Name = "CreateProductKey";
            this.encrypt_tabpage.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private TabControl encrypt_tabpage;
        private TabPage tabPage1;
        private GroupBox groupBox1;
        private Label label2;
        private Label label1;
        private TextBox Password_textBox;
        private OpenFileDialog openFileDialog1;
        private ComboBox TypeId_comboBox;
        private TabPage tabPage2;
        private GroupBox groupBox2;
        private Button File_button;
        private TextBox Path_textbox;
        private GroupBox groupBox3;
        private CheckBox class16_checkBox;
        private CheckBox class15_checkBox;
        private CheckBox class14_checkBox;
        private CheckBox class13_checkBox;
        private CheckBox class12_checkBox;
        private CheckBox class11_checkBox;
        private CheckBox class10_checkBox;
        private CheckBox class9_checkBox;
        private CheckBox class8_checkBox;
        private CheckBox class7_checkBox;
        private CheckBox class6_checkBox;
        private CheckBox class5_checkBox;
        private CheckBox class4_checkBox;
        private CheckBox class3_checkBox;
        private CheckBox class2_checkBox;
        private CheckBox class1_checkBox;
        private GroupBox groupBox4;
        private CheckBox Download_checkBox;
        private CheckBox Permanent_checkBox;
        private CheckBox Encrypt_checkBox;
        private Button Create_button;
        private ComboBox VersionId_comboBox;
        private Label label5;
        private GroupBox groupBox5;
        private ComboBox VersionId2_comboBox;
        private Label label7;
        private ComboBox TypeId2_comboBox;
        private TextBox Password2_textBox;
        private Label label6;
        private Label label8;
        private Button encrypt_button;
        private FolderBrowserDialog folderBrowserDialog1;
        private SaveFileDialog saveFileDialog1;
        private Label label4;
        private Label label3;
        private Label label9;
        private Label label10;
        private ComboBox ModelName2_comboBox;
        private ComboBox ModelName_comboBox;
        private ComboBox ApplicationName_comboBox;
        private ComboBox ApplicationName2_comboBox;
        private CheckBox AutoGenerate_checkBox;
        private Label label11;
        private TextBox subType_textBox;
        private TextBox subType2_textBox;
        private Label label12;
    }
}
