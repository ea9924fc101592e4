/*
 * Lets the user pick an auto data collection menu entry for one product type and records the
 * choice in an XML file on disk. The constructor builds one radio button per entry in a table
 * panel and pre-checks it from the file's product node. The checked-changed handler mirrors the
 * user's choice into selectedMenuList. The OK handler first resets the product node through
 * AddTypeNode, then writes the chosen entries into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using System.Windows.Forms;


using Renrenia;
using Xceed.Chart.Core;
using CoreModules;
using MMIPlugin.Resources;

namespace MMIPlugin
{
    public partial class ConfigureAutoDataCollectionMenu : Form
    {
        bool isChecked;
        String productType = string.Empty;
      /// <summary>
      /// Holds the current selection. The key is the radio button's text and the value is the
      /// button's name with spaces removed; OK_button_Click turns each pair into an XML element.
      /// </summary>
      Dictionary<String, String> selectedMenuList = new Dictionary<string, string>();
         public ConfigureAutoDataCollectionMenu()
         {
            InitializeComponent();
         }
       /// <summary>
       /// menuList maps a button name (key) to its caption (value). pType selects the "_"-prefixed
       /// product node that every later read and write targets.
       /// </summary>
       public ConfigureAutoDataCollectionMenu( Dictionary<String, String> menuList, string pType)
        {
           
            InitializeComponent();
            productType = pType;
            try
            {
                
                    if (menuList.Count > 0)
                    {
                        // i is the panel row for the next button, so buttons stack one per row in
                        // the dictionary's enumeration order.
                        int i=0;
                      
                       
                        
                        RadioButton radiom;
                        foreach (string cbkey in menuList.Keys)
                        {   
                            string cbvalue = menuList[cbkey];
                            
                             radiom = new RadioButton();

                            radiom.Text = menuList[cbkey];
                            radiom.Name = cbkey;
                             radiom.Width = 300;
                            
                            
                             XmlDataDocument xmldoc = new XmlDataDocument();

                              FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                              xmldoc.Load(fs);
                              xmldoc.GetElementsByTagName("AutoDataCollection");
                              XmlNodeList list;
                              list = xmldoc.GetElementsByTagName("_" + productType);
                             
                               // Each matching product node is checked in turn and overwrites
                               // Checked, so the last one decides; with no product node the button
                               // stays unchecked. A node matches when its first child's element
                               // name equals the key ignoring case, e.g. key "MenuA" matches a
                               // first child <menua>.
                               for (int k = 0; k <= list.Count - 1; k++)
                               {

                                   if (list[k].ChildNodes.Count > 0)
                                   {
                                      
                                       if (cbkey.ToUpper() == list[k].ChildNodes.Item(0).Name.ToUpper())
                                       {
                                           string settingName = list[k].ChildNodes.Item(0).Name;
                                           radiom.Checked = true;
                                          
                                       }
                                       else
                                       {
                                           radiom.Checked = false;

                                       }



                                   }
                               }
                              
                               fs.Close();
                            
                          // The handler is attached only after Checked was set from the file, so a
                          // pre-checked button never enters selectedMenuList. OK then leaves the
                          // product node as it is unless the user picks a button.
                          radiom.CheckedChanged += new EventHandler(settings_CheckedChanged);
                      ConfigureAutoData_panel.Controls.Add(radiom, 0, i);
                              i++; 
                        }
                    }
              
               
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex);
            }

        }




        /// <summary>
        /// Radio buttons sharing the panel are mutually exclusive, so one click raises this twice:
        /// for the newly checked button (added) and for the previously checked one (removed). This
        /// keeps the dictionary at the current choice.
        /// </summary>
        private void settings_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                RadioButton radiob = sender as RadioButton;
                string isCheck = radiob.Checked.ToString();
                if (isCheck == "True")
                {


                    // Spaces are stripped because the value becomes an XML element name, and
                    // element names cannot contain spaces. A second button with the same text
                    // makes Add throw, which the catch below absorbs.
                    selectedMenuList.Add(radiob.Text, radiob.Name.Replace(" ", ""));
                    isChecked = true;
                }
                else
                {
                    isChecked = false;
                    if (selectedMenuList.ContainsKey(radiob.Text))
                    {
                        selectedMenuList.Remove(radiob.Text);


                    }
                   
                }
            }
            catch (Exception ex)
            {
           

            }
           

        }

        /// <summary>
        /// Order matters: AddTypeNode saves the product node first, so the document reloaded below
        /// finds it through the XPath. With an empty selection, the file is only reloaded and saved
        /// back.
        /// </summary>
        private void OK_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedMenuList.Count > 0)
                {
                    AddTypeNode();
                }
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.Load(fs);
                xmldoc.GetElementsByTagName("AutoDataCollection");
                XmlElement el;
                foreach (string s in selectedMenuList.Keys)
                {
                    // Each selection becomes an element named after the stored value, holding the
                    // button text, and is inserted as the first child of the product node. The
                    // constructor matches that child's name against the button names the next time
                    // the menu opens.
                    el = xmldoc.CreateElement(selectedMenuList[s]);
                    el.InnerText = s;
                    string xpath = "Configuration/AutoDataCollection/_" + productType;

                    XmlNode root = xmldoc.SelectSingleNode(xpath);
                    root.InsertBefore(el, root.FirstChild);
                }
                // The read stream is closed before Save reopens the same path for writing.
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex);

            }
            finally
            {
                // The dialog closes whether or not the file was written; any error is shown
                // first.
                Close();
            }
        }

        /// <summary>
        /// Prepares the product node for new entries and saves the file. An existing
        /// "_"+productType node has all its children and attributes removed; otherwise an empty one
        /// is inserted first under Configuration/AutoDataCollection. It also sets the first Menu
        /// element's text to "True". Errors are discarded here; OK_button_Click's XPath then
        /// returns null, and its own catch shows the error.
        /// </summary>
        private void AddTypeNode()
        {

            try
            {
                FileStream fs = new FileStream("C:\\T4C\\AuotoCheckConfigFile.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                XmlDataDocument xmldoc = new XmlDataDocument();
                xmldoc.Load(fs);
                XmlNodeList list = xmldoc.GetElementsByTagName("Menu");
                XmlElement el = xmldoc.CreateElement("_" + productType);
                XmlNode root = xmldoc.SelectSingleNode("Configuration/AutoDataCollection");
                XmlNodeList productlist;
                productlist = xmldoc.GetElementsByTagName("_" + productType);
                if (productlist.Count > 0)
                {
                    for (int j = 0; j <= productlist.Count - 1; j++)
                    {
                        productlist[j].RemoveAll();
                    }
                }
                else
                {
                    root.InsertBefore(el, root.FirstChild);
                }
                if (list != null)
                {
                    for (int i = 0; i <= list.Count - 1; i++)
                    {
                        if (list.Item(0).Name.ToUpper() == "MENU")
                        {

                            list.Item(0).InnerText = "True";
                        }

                    }
                }
                fs.Close();
                xmldoc.Save("C:\\T4C\\AuotoCheckConfigFile.xml");
            }
            catch (Exception ex)
            {

            }
        }
    }

}
