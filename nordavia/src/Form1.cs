/*
 * Shows a license file's features in a tree and, for each feature the user picks, a group box
 * holding a host/count grid. At startup the last file path is read from a per-user registry key.
 * Loading a file rebuilds the tree, then replays the saved feature list through the selection
 * handler so those boxes reopen. Selecting a feature builds a query string from its child nodes,
 * starts a background thread on Feature.collectUsage, and appends the name to the saved list.
 * displayInConsole moves a box's refresh onto the UI thread before rewriting its grid and caption.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;

namespace nordavia
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Opened relative to HKEY_CURRENT_USER, so each Windows user keeps their own file path and
        /// feature list.
        /// </summary>
        private const string renvobexRegistryKey = "Software\\RENVOBEX\\uniPaaS\\nordavia\\";
        private const string licenseFileVal = "LicenseFile";
        /// <summary>
        /// Stored as names that each end in a semicolon, such as "Web;Client;", so a lookup
        /// prefixes one ";" and searches for ";Name;".
        /// </summary>
        private const string selectedFeaturesVal = "SelectedFeatures";

        /// <summary>
        /// Replaced on every load; the tree is built from it.
        /// </summary>
        private LicenseFile licenseFile;
        internal Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // previously saved license file, if any
            RegistryKey key = Registry.CurrentUser.OpenSubKey(renvobexRegistryKey);
            if (key != null)
            {
                object filename = key.GetValue(licenseFileVal);
                key.Close();
                if (filename != null)
                {
                    // Seeding the dialog's FileName makes both the first load and the dialog's
                    // later start point use the remembered path.
                    this.licenseFileDialog.FileName = (string)filename;
                }
            }
            // open once, valid or not
            openLicenseFileDialog_FileOk(sender, null);
        }

        /// <summary>
        /// Runs on dialog confirm and also directly from load and reset with e null; it never reads
        /// e, so it never cancels the dialog.
        /// </summary>
        private void openLicenseFileDialog_FileOk(object sender, CancelEventArgs e)
        {
            // An empty FileName, as on a first run with no saved path, falls back to license.dat
            // relative to the working directory.
            string filename = this.licenseFileDialog.FileName != "" ? this.licenseFileDialog.FileName : "license.dat";
            this.licenseFile = new LicenseFile(filename);
            this.licenseFile.load();
            // the previous file's boxes go, and their collectors end
            this.featuresUsageGroupBox.Controls.Clear();
            // The tree is built only after the old boxes are cleared, because building it can
            // reopen saved features and add fresh boxes.
            fillLicenseFileTree(this.licenseFile);
            // save
            RegistryKey key = Registry.CurrentUser.OpenSubKey(renvobexRegistryKey, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(renvobexRegistryKey);
            }
            // Remembers the path for the next start; the key is created on first use.
            key.SetValue(licenseFileVal, filename);
            key.Close();

        }

        /// <summary>
        /// Each feature becomes a root node whose children are, in order, type, version, count,
        /// serial and an optional key; licenseFileTree_AfterSelect reads them by that position.
        /// </summary>
        private void fillLicenseFileTree(LicenseFile licenseFile)
        {
            this.licenseFileTreeView.Nodes.Clear();
            string features = null;
        

            RegistryKey key = Registry.CurrentUser.OpenSubKey(renvobexRegistryKey);
            if (key != null)
            {
                object value = key.GetValue(selectedFeaturesVal);
                if (value != null)
                {
                    features = (string)value;
                }
                key.Close();
            }
        

            foreach (LicenseFile.Feature licensedFeature in licenseFile.Features)
            {
                TreeNode featureNode = new TreeNode(licensedFeature.Name);
                featureNode.Nodes.Add(licensedFeature.Type);
                featureNode.Nodes.Add(licensedFeature.Version);
                featureNode.Nodes.Add(licensedFeature.Count.ToString());
                featureNode.Nodes.Add(licensedFeature.SerialNumber);


                if (licensedFeature.EncryptionKey != null)
                {
                    featureNode.Nodes.Add(licensedFeature.EncryptionKey);
                }
                this.licenseFileTreeView.Nodes.Add(featureNode);
                //if node is present then autocheck
                if (features != null && (";" + features).Contains(";" + licensedFeature.Name + ";"))
                {
                    // A synthetic ByMouse event passes the handler's filter, so saved features
                    // reopen as if clicked; saved "Web;" reopens a feature named Web but not one
                    // named Webx.
                    licenseFileTree_AfterSelect(null, new TreeViewEventArgs(featureNode, TreeViewAction.ByMouse));
                }


            }
        }

        /// <summary>
        /// Root node of the last selection that was handled.
        /// </summary>
        private TreeNode currentNode;
        private void licenseFileTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only mouse-driven events act, which also lets in the fill loop's synthetic events.
            if (licenseFileTreeView.Nodes.Count > 0 && e != null && e.Action == TreeViewAction.ByMouse)
            {
                // Clicking a child detail line acts on its feature root.
                currentNode = e.Node.Parent == null ? e.Node : e.Node.Parent;
                // Tag is null on a fresh node and set to false below, so each feature opens one
                // box and one collector per tree build; a reload creates new nodes and allows it
                // again.
                if (currentNode.Tag == null)
                {
                    licenseFileTreeView.CollapseAll();
                    currentNode.Expand();
                    //tag is not to show again
                    currentNode.Tag = false;

                    this.featuresUsageGroupBox.Visible = true;
                    string featureName = currentNode.Text;
                    TreeNode firstTreeNode = currentNode.FirstNode;

                    //first node is feature type
                    string uniqueProcessName = firstTreeNode.Text;
                    //second node is version
                    TreeNode secondNode = firstTreeNode.NextNode;

                    //3rd node is no of licensed users
                    TreeNode thirdNode = secondNode.NextNode;
                    // Throws for a count that is not a whole number from 0 to 65535, since the
                    // target is ushort.
                    ushort maxUsers = ushort.Parse(thirdNode.Text);

                    //4th node is serial number
                    TreeNode fourthNode = thirdNode.NextNode;

                    //optional 5th node is encryption key
                    TreeNode fifthNode = fourthNode.NextNode;

                    
                    // For example version 9.1, key K7, serial 42 and type ENG give 9.1_K7_42_ENG;
                    // with no fifth node the result is 9.1_42_ENG.
                    string query = secondNode.Text + (fifthNode != null ? "_" + fifthNode.Text : "") + "_" +
                                   fourthNode.Text +
                                   "_" + uniqueProcessName;

                    GroupBox targetUsageGroupBox = createGroupBox(featureName);
                    Feature feature = new Feature(featureName, uniqueProcessName, query, maxUsers, this, targetUsageGroupBox);
                    Thread thread = new Thread(new ThreadStart(feature.collectUsage));
                    // As a background thread, an open collector does not keep the process alive
                    // after the form closes.
                    thread.IsBackground = true;
                    thread.Start();

                    //save featureName in settings
                    

                    RegistryKey key = Registry.CurrentUser.OpenSubKey(renvobexRegistryKey, true);
                    if (key == null)
                    {
                        key = Registry.CurrentUser.CreateSubKey(renvobexRegistryKey);
                    }

                    string value = (string)key.GetValue(selectedFeaturesVal);
                    // Appending only when the name is absent keeps the list free of duplicates; a
                    // null value concatenates as empty, giving "Name;".
                    if (value == null || !(";" + value).Contains(";" + featureName + ";"))
                    {
                        key.SetValue(selectedFeaturesVal, value + featureName +";");
                    }
                    key.Close();
                }
            }
        }


        /// <summary>
        /// Starts one new foreground thread per open box, each running that box's collector again;
        /// it casts every child of featuresUsageGroupBox to GroupBox and its Tag to Feature.
        /// </summary>
        private void autoRefreshTimer_Tick(object sender, EventArgs e)
        {
            foreach (GroupBox targetUsageGroupBox in this.featuresUsageGroupBox.Controls)
            {
                Feature feature = (Feature)targetUsageGroupBox.Tag;
                Thread thread = new Thread(new ThreadStart(feature.collectUsage));
                thread.Start();
            }
        }

        /// <summary>
        /// The grid is the box's first control, and displayInConsole reads it at index 0.
        /// </summary>
        private GroupBox createGroupBox(string featureName)
        {
       
            DataGridView dataGridView = new DataGridView();

            // data source
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Host", typeof(string)));
            dt.Columns.Add(new DataColumn("Count", typeof(int)));
            dataGridView.DataSource = dt;
            dataGridView.ScrollBars = ScrollBars.None;
            dataGridView.AllowUserToAddRows=dataGridView.AllowUserToDeleteRows = false;
            dataGridView.Location = new Point(20,20);
            dataGridView.AutoSize = true;           
            
            GroupBox featureUsageGroupBox= new GroupBox();
            // Docked left, each new box lines up beside the earlier ones inside the panel.
            featureUsageGroupBox.Dock= DockStyle.Left;
            featureUsageGroupBox.AutoSize = true;
            featureUsageGroupBox.Text = featureName;
            featureUsageGroupBox.Controls.Add(dataGridView);
            featuresUsageGroupBox.Controls.Add(featureUsageGroupBox);

            return featureUsageGroupBox;
        }

        private delegate void DisplayInConsole(GroupBox targetUsageGroupBox);

        /// <summary>
        /// Callable from any thread: off the UI thread it re-enters itself through this.Invoke,
        /// which waits until the UI thread has run it.
        /// </summary>
        internal void displayInConsole(GroupBox targetUsageGroupBox)
        {
            if (targetUsageGroupBox.InvokeRequired)
            {
                DisplayInConsole dc = displayInConsole;
                this.Invoke(dc, targetUsageGroupBox);
            }
            else
            {
                try
                {
                    DataGridView dataGrid = (DataGridView)targetUsageGroupBox.Controls[0];
                    DataTable dataSource = (DataTable)dataGrid.DataSource;
                    // Rows are rebuilt from the Feature's current EnginesUsage on each call rather
                    // than merged.
                    dataSource.Rows.Clear();
                    Feature feature = (Feature)targetUsageGroupBox.Tag;
                    foreach (Feature.ActiveEngine engine in feature.EnginesUsage)
                    {
                        dataSource.Rows.Add(engine.Address, engine.usageCount);
                    }
                    dataGrid.Sort(dataGrid.Columns[0], ListSortDirection.Ascending);
                    {
                        targetUsageGroupBox.Text = feature.Name + " [" + feature.AccumulatedCount + " / " + feature.MaxUsers + " users]";
                        // Only a strictly greater count turns red; a count equal to MaxUsers, such
                        // as 5 / 5, stays green.
                        if (feature.AccumulatedCount > feature.MaxUsers)
                        {
                            targetUsageGroupBox.ForeColor = Color.Red;
                        }
                        else
                        {
                            targetUsageGroupBox.ForeColor = Color.Green;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures, such as a Tag that is not a Feature, are only printed to the
                    // console, and the box stays as far as the update got.
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Does nothing if the key was never created; otherwise it forgets the feature list, drops
        /// every box and reloads the same file, so the tree returns with nothing selected.
        /// </summary>
        private void resetToDefaultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // remove saved prefs
            RegistryKey key = Registry.CurrentUser.OpenSubKey(renvobexRegistryKey, true);
            if (key != null)
            {
                if (key.GetValue(selectedFeaturesVal) != null)
                {
                    key.DeleteValue(selectedFeaturesVal);
                }
                key.Close();

                // clear any selected feature
                this.featuresUsageGroupBox.Controls.Clear();

                openLicenseFileDialog_FileOk(null,null);
            }
        }

        /// <summary>
        /// On OK, the FileOk handler has already loaded the chosen file before ShowDialog returns.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sets the pattern as the dialog's starting file name; a cancel puts back the file in use.
            string fileName = licenseFileDialog.FileName;
            licenseFileDialog.FileName = "license*.dat";
            if (licenseFileDialog.ShowDialog() != DialogResult.OK)
                licenseFileDialog.FileName = fileName;
        }

        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Turning this on routes edits through the two label-edit handlers below.
            licenseFileTreeView.LabelEdit = true;
        }

        private void licenseFileTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            MessageBox.Show("Not yet implemented");
        }

        private void licenseFileTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            MessageBox.Show("Not yet implemented");
        }
    }
}
