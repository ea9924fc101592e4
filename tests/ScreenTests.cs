using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ALRATO;
using CoreModules;
using MMIPlugin;
using Renrenia;
using Xunit;

/// <summary>
/// Screen jobs that need no network (J19, J20, J23), driven through their controls on a UI thread
/// of their own, with the factories the loader registers. Modal windows the code opens are
/// answered by a timer as a user would. User data goes to a fresh temporary folder.
/// </summary>
public class ScreenTests
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "ScreenTests" + Guid.NewGuid().ToString("N"));

    static ScreenTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    internal static void OnUi(Action body)
    {
        Exception error = null;
        Thread ui = new Thread(() =>
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<moduleloader>" +
                "<module assembly='CoreModules.dll' class='CoreModules.ConfigurationFactory'/>" +
                "<module assembly='CoreModules.dll' class='CoreModules.ProductKeysFactory'/>" +
                "</moduleloader>");
            ModuleLoader loader = new ModuleLoader(new ModuleLoaderConfiguration(doc.DocumentElement));
            ManualResetEvent finished = new ManualResetEvent(false);
            EventHandler done = (s, e) => { if (s == loader) finished.Set(); };
            EventBus.GetObject("ModuleLoader").Event("Finished").Add(done);
            loader.Start();
            finished.WaitOne(10000);
            EventBus.GetObject("ModuleLoader").Event("Finished").Remove(done);
            try { body(); } catch (Exception ex) { error = ex; }
            loader.Terminate();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(60000));
        if (error != null) throw new Exception("on the UI thread", error);
    }

    internal static string Text(string key)
    {
        return new System.Resources.ResourceManager("MMIPlugin.Resources.MMIPlug-in", typeof(ProductKeyManagement).Assembly).GetString(key);
    }

    internal static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// Runs act while each modal window it opens is answered: a file dialog gets the next of files
    /// typed into its name box (null keeps the name offered), then Save, Open or OK is pressed.
    /// Returns the captions of the windows answered.
    /// </summary>
    internal static List<string> Answering(Action act, params string[] files)
    {
        List<string> captions = new List<string>();
        Queue<string> names = new Queue<string>(files);
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (modal == null) return;
            timer.Stop();
            captions.Add(modal.Text);
            ComboBox name = modal.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            string typed = name != null && names.Count > 0 ? names.Dequeue() : null;
            if (typed != null) name.Text = typed;
            modal.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open" || b.Text == "OK").PerformClick();
            timer.Start();
        };
        timer.Start();
        act();
        timer.Dispose();
        return captions;
    }

    [Fact]
    public void J19_KeyDialogListsTheFactorysKeysDeletesTheSelectedOneAndRefusesAMalformedKey()
    {
        OnUi(() =>
        {
            ProductKeys keys = (ProductKeys)FactoryRegistry.GetObject("ProductKeys");
            using (ProductKeyManagement dialog = new ProductKeyManagement())
            {
                dialog.Show();
                ListView list = Field<ListView>(dialog, "ActiveKeys_listview");
                Button delete = Field<Button>(dialog, "Delete_button"), add = Field<Button>(dialog, "AddKey_button");
                TextBox text = Field<TextBox>(dialog, "AddKey_textBox");
                Dictionary<string, string> listed = keys.List();
                Assert.Equal(listed.OrderBy(k => k.Key).Select(k => k.Value + "|" + k.Key),
                    list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text));

                Assert.False(delete.Enabled);
                list.Items[1].Selected = true;
                string type = list.Items[1].SubItems[1].Text;
                Assert.True(delete.Enabled);
                delete.PerformClick();
                Assert.False(keys.List().ContainsKey(type));
                Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text == type);

                // No valid key is made or added here; a malformed one is refused and nothing changes.
                text.Text = "  ";
                Assert.False(add.Enabled);
                text.Text = "not a key";
                Assert.True(add.Enabled);
                Assert.Equal(new[] { Text("PK_InvalidKey") }, Answering(add.PerformClick));
                Assert.Equal(listed.Count - 1, keys.List().Count);
                Assert.Equal(listed.Count - 1, list.Items.Count);
            }
        });
    }

    [Fact]
    public void J20_CreatedKeyDecodesToTheChoicesAndTheFileEncryptedWithItsPasswordLoads()
    {
        string dir = Path.Combine(Root, "parmfiles");
        Directory.CreateDirectory(dir);
        string plain = Path.Combine(dir, "def.xml");
        File.WriteAllText(plain, "<ECC><GROUP><GROUP name='Motor'><PM name='Speed' address='1'/></GROUP></GROUP></ECC>");
        OnUi(() =>
        {
            SystemConfiguration config = (SystemConfiguration)FactoryRegistry.GetObject("SystemConfiguration");
            config.SetElement("parmfile", "dst", dir);
            using (Form host = new Form())
            {
                CreateProductKey page = new CreateProductKey();
                host.ClientSize = page.Size;
                host.Controls.Add(page);
                host.Show();
                Field<ComboBox>(page, "TypeId_comboBox").Text = "999X0001";
                Field<ComboBox>(page, "VersionId_comboBox").Text = "01.00";
                Field<TextBox>(page, "Password_textBox").Text = "pw-of-test";
                Field<CheckBox>(page, "Download_checkBox").Checked = true;
                Field<CheckBox>(page, "AutoGenerate_checkBox").Checked = false;
                Button create = Field<Button>(page, "Create_button");
                Clipboard.SetText("none");
                Assert.Equal(new[] { Text("CP_AccessMissing") }, Answering(create.PerformClick));
                Assert.Equal("none", Clipboard.GetText());

                Field<CheckBox>(page, "class1_checkBox").Checked = true;
                Field<CheckBox>(page, "class3_checkBox").Checked = true;
                Assert.Equal(new[] { Text("CP_KeyCreatedHeader") }, Answering(create.PerformClick));
                ProductKey created = new ProductKey(Clipboard.GetText());
                Assert.True(created.Valid);
                Assert.Equal("999X0001V01.00", created.ProductType);
                Assert.Equal("pw-of-test", created.ProductPassword);
                Assert.Equal(5, created.Access);
                Assert.True(created.PermanentProductKey && created.DownloadParameterDefinitions);
                Assert.False(created.ImportXmlDefinitions || created.IndividualType);

                // The type list is read back from the configuration when it drops down.
                ComboBox types = Field<ComboBox>(page, "TypeId_comboBox");
                types.DroppedDown = true;
                types.DroppedDown = false;
                Assert.Equal(new object[] { "999X0001" }, types.Items.Cast<object>());

                // The second tab offers the type and version just used; the user gives the password.
                TabControl tabs = Field<TabControl>(page, "encrypt_tabpage");
                tabs.SelectedIndex = 1;
                ComboBox type2 = Field<ComboBox>(page, "TypeId2_comboBox"), version2 = Field<ComboBox>(page, "VersionId2_comboBox");
                version2.DroppedDown = true;
                version2.DroppedDown = false;
                Assert.Equal("999X0001", type2.SelectedItem);
                Assert.Equal("01.00", version2.SelectedItem);
                Field<TextBox>(page, "Password2_textBox").Text = "pw-of-test";
                Assert.Equal(new[] { Text("CP_ParamFileFilterHeader"), Text("CP_EncFileDst") },
                    Answering(Field<Button>(page, "encrypt_button").PerformClick, plain, null));

                Tools.Parameters loaded = new Tools.Parameters();
                loaded.Load(Path.Combine(dir, "999X0001V01.00.enc"), created.Key);
                Assert.NotNull(loaded.Parameter.Attributes.Object("Motor.Speed"));
            }
        });
    }

    [Fact]
    public void J23_StartPageChosenInTheMenuDialogIsSavedAndPresetWhenItOpensAgain()
    {
        const string type = "999X0001V01.00", file = "C:\\T4C\\AuotoCheckConfigFile.xml";
        Dictionary<string, string> menus = new Dictionary<string, string> { { "Motor", "Motor page" }, { "Logger", "Settings > Logger" } };
        string shipped = File.ReadAllText(file);
        Func<string, string> choose = page =>
        {
            string preset = null;
            OnUi(() =>
            {
                ConfigureAutoDataCollectionMenu dialog = new ConfigureAutoDataCollectionMenu(menus, type);
                dialog.Show();
                RadioButton[] pages = Field<TableLayoutPanel>(dialog, "ConfigureAutoData_panel").Controls.OfType<RadioButton>().ToArray();
                Assert.Equal(menus.Values, pages.Select(r => r.Text));
                preset = string.Join(",", pages.Where(r => r.Checked).Select(r => r.Name));
                pages.First(r => r.Name == page).PerformClick();
                Field<Button>(dialog, "OK_button").PerformClick();
                Assert.True(dialog.IsDisposed);
            });
            return preset;
        };
        try
        {
            Assert.Equal("", choose("Logger"));
            Assert.Equal("Logger", choose("Motor"));
            Assert.Equal("Motor", choose("Motor"));
            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal("<Motor>Motor page</Motor>", saved.SelectSingleNode("Configuration/AutoDataCollection/_" + type).InnerXml);
            Assert.Equal("True", saved.SelectSingleNode("Configuration/AutoDataCollection/Menu").InnerText);
        }
        finally
        {
            File.WriteAllText(file, shipped);
        }
    }
}
