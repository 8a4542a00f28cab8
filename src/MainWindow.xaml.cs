/*
 * Runs the main window of a survey project tool. It keeps one current project and its parcel list,
 * moves them between the user, a DB object, XML files and report generators, and shows or hides
 * panels and buttons to match the step the user is in. Opening, importing and copying a project
 * copy PI, County and Date into the shared projectCur and then call GetProperties, which reloads
 * propertiesCur from db using the search text, sort column and direction kept in fields; creating
 * a project only empties the list. Edits go through the property grid: New leads to Add, Update
 * leads to Confirm, and Cancel returns from either. Save and Refresh commit or discard db's
 * changes, and the report items check that the project exists before passing it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;
using WF = System.Windows.Forms;
using System.ComponentModel;

namespace SurveyStats
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays false until the constructor's last step; UsePW_Click checks it so that nothing
        /// raised while the window is being built writes the setting back.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Result of PW.InitPWSupport, read once at startup and handed to each report generator;
        /// only the constructor assigns it.
        /// </summary>
        private bool pwMode;
        /// <summary>
        /// Column name passed to db.GetProperties. It starts empty, and after a header click it
        /// holds a mapped name such as "Property.Name" taken from the dictionary in GVCHProperty.
        /// </summary>
        private string sort = string.Empty;
        /// <summary>
        /// Sort direction passed along with sort; GVCHProperty flips it on repeated clicks of one
        /// column and resets it to true for a new column.
        /// </summary>
        private bool direction = true;
        /// <summary>
        /// Direction used on the last successful header click; together with lastColumn it decides
        /// whether the next click on the same column flips the order.
        /// </summary>
        private bool lastDirection = true;
        /// <summary>
        /// Font size read in the constructor and used for the first column widths.
        /// </summary>
        private double size;
        /// <summary>
        /// Created once and reused for every Open. Each use calls Initialize and then ShowDialog,
        /// and reads project afterwards, where null is treated as a cancel.
        /// </summary>
        private OpenWindow openWindow;
        /// <summary>
        /// Shared by New, Import and Copy, which pass their own titles; like openWindow it is
        /// created once and its project field is read after ShowDialog.
        /// </summary>
        private NewWindow newWindow;
        /// <summary>
        /// Shared by every handler here; being public and static, it can be reached without a
        /// window reference.
        /// </summary>
        public static DB db;
        /// <summary>
        /// The one Project instance shown in lvProject. Handlers change its fields instead of
        /// replacing it, so the list keeps showing this same object.
        /// </summary>
        public static Project projectCur;
        /// <summary>
        /// The list instance bound as lvProperty's ItemsSource. It is cleared and refilled in
        /// place, never replaced, so the binding stays on it.
        /// </summary>
        public static List<Property> propertiesCur;
        /// <summary>
        /// ID of the parcel opened by btnUpdate_Click. btnUpdateConfirm_Click sends it to
        /// db.UpdateProperty, so Update must set it before Confirm is shown.
        /// </summary>
        public static int propertyIdCur;
        /// <summary>
        /// Header of the last successful sort click. It is null until then, so the first click
        /// always counts as a new column.
        /// </summary>
        private GridViewColumnHeader lastColumn;

        /// <summary>
        /// Sets up state in a fixed order. Controls come from InitializeComponent, then the PW
        /// check, db and both dialogs, then sizing, bindings and a start state where the project
        /// list, search, parcel list, editor and every action button are hidden.
        /// </summary>
        public MainWindow()
        {
            isInitialized = false;

            // Must run before any named control is touched below; until then fields such as
            // lvProject are null.
            InitializeComponent();

            pwMode = PW.InitPWSupport();

            // The window's starting font size becomes the base for every column width that
            // SetWidth computes.
            size = this.FontSize;

            db = new DB();
            projectCur = new Project();
            openWindow = new OpenWindow();
            newWindow = new NewWindow();

            // restore user size
            this.Width = Properties.Settings.Default.frmWidth;
            // Width and Height come from user settings that Window_Closing writes on each exit.
            this.Height = Properties.Settings.Default.frmHeight;

            // SetWidth also sizes newWindow and openWindow, which are created above.
            SetWidth(size);

            // The project list holds only projectCur; later loads change that object's values
            // rather than adding items.
            lvProject.Items.Add(projectCur);

            propertiesCur = new List<Property>();
            lvProperty.ItemsSource = propertiesCur;
            // List<T> raises no change events, so every later change to propertiesCur is followed
            // by Items.Refresh for the view to show it.
            lvProperty.Items.Refresh();

            // Start state: nothing project related is shown until a project is opened, created or
            // imported.
            lvProject.Visibility = Visibility.Hidden;
            wpSearch.Visibility = Visibility.Hidden;
            lvProperty.Visibility = Visibility.Hidden;
            gridProperty.Visibility = Visibility.Hidden;

            // Button sets follow three modes: browse (New, Update, Remove), adding (Add, Cancel)
            // and editing (UpdateConfirm, Cancel). Handlers that change the mode set all six to
            // one of these.
            btnNew.Visibility = Visibility.Hidden;
            btnUpdate.Visibility = Visibility.Hidden;
            btnRemove.Visibility = Visibility.Hidden;
            btnAdd.Visibility = Visibility.Hidden;
            btnUpdateConfirm.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Hidden;

            // Save and Refresh appear once a project is loaded and are hidden again only when
            // Refresh finds no such project in db.
            btnSave.Visibility = Visibility.Hidden;
            btnRefresh.Visibility = Visibility.Hidden;

            // use PW if setting is true
            UsePW.IsChecked = Properties.Settings.Default.UsePW;

            // Set last, so UsePW_Click ignores anything raised before this point.
            isInitialized = true;
        }

        #region menu events

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            // exit
            this.Close();
        }

        /// <summary>
        /// Asks the Open dialog for a project, copies its PI, County and Date into projectCur,
        /// reloads the parcels and moves the window into browse mode. Any exception is swallowed,
        /// and whatever state was reached before the failure stays as it is.
        /// </summary>
        private void miOpen_Click(object sender, RoutedEventArgs e)
        {
            // select existing project
            try
            {
                openWindow.Initialize();
                openWindow.ShowDialog();
                if (openWindow.project == null)
                {
                    // user cancelled
                    return;
                }
                projectCur.PI = openWindow.project.PI;
                projectCur.County = openWindow.project.County;
                projectCur.Date = openWindow.project.Date;

                // The reload uses the current search text, sort and direction, so a search left in
                // the box can give an empty result and hide the list below.
                GetProperties();

                // enable elements again
                lvProject.Visibility = Visibility.Visible;
                wpSearch.Visibility = Visibility.Visible;

                // if no land records found, no view
                if (lvProperty.Items.Count == 0)
                {
                    lvProperty.Visibility = Visibility.Hidden;
                }
                else
                {
                    lvProperty.Visibility = Visibility.Visible;
                }

                // The editor grid is closed so an unfinished add or edit from the previous project
                // does not stay open.
                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;

                btnSave.Visibility = Visibility.Visible;
                btnRefresh.Visibility = Visibility.Visible;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Creates a project through the New dialog. Unlike Open, it does not query db; the parcel
        /// list is simply emptied and kept hidden until parcels are added.
        /// </summary>
        private void miNew_Click(object sender, RoutedEventArgs e)
        {
            // create a new project
            try
            {
                // The same dialog object is reused by Import and Copy with their own titles.
                newWindow.Initialize("Load Project");
                newWindow.ShowDialog();
                if (newWindow.project == null)
                {
                    // user cancelled
                    return;
                }
                projectCur.PI = newWindow.project.PI;
                projectCur.County = newWindow.project.County;
                projectCur.Date = newWindow.project.Date;
                propertiesCur.Clear();
                // Refresh is needed because clearing the bound List<T> alone raises no
                // notification.
                lvProperty.Items.Refresh();

                // enable elements again
                lvProject.Visibility = Visibility.Visible;
                wpSearch.Visibility = Visibility.Visible;
                lvProperty.Visibility = Visibility.Hidden;
                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;

                btnSave.Visibility = Visibility.Visible;
                btnRefresh.Visibility = Visibility.Visible;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Opens an empty editor for a new parcel. Only Add and Cancel stay available, so no other
        /// edit can start meanwhile.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // create a new property
            try
            {
                ClearPropertyFields();

                // enable elements again
                gridProperty.Visibility = Visibility.Visible;

                btnNew.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                btnRemove.Visibility = Visibility.Hidden;
                btnAdd.Visibility = Visibility.Visible;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Visible;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Sends the 18 editor values as typed, with no checks here, together with the current PI
        /// to db.AddProperty. It then reloads the list and returns to browse mode.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // save new property
            try
            {
                db.AddProperty(projectCur.PI, tbDistrict.Text, tbSection.Text, tbLot.Text, tbMap.Text, tbBlock.Text,
                    tbParcel.Text, tbArea.Text, tbDeedBook.Text, tbDeedPage.Text, tbPlatBook.Text, tbPlatPage.Text,
                    tbChain.Text, tbName.Text, tbCare.Text, tbAddress.Text, tbCity.Text, tbState.Text, tbZip.Text);

                GetProperties();

                wpSearch.Visibility = Visibility.Visible;
                // The list is shown here whatever the count, even if the current search hides the
                // new parcel.
                lvProperty.Visibility = Visibility.Visible;
                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // The entered values stay in the boxes, so the step can be tried again.
                MessageBox.Show("The parcel was not added." + Environment.NewLine + ex.Message, "Add Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Serves both the add and the update editor. It empties the boxes and restores the browse
        /// buttons without touching db; propertyIdCur keeps its last value.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // cancel adding a new property
            ClearPropertyFields();

            gridProperty.Visibility = Visibility.Hidden;

            btnNew.Visibility = Visibility.Visible;
            btnUpdate.Visibility = Visibility.Visible;
            btnRemove.Visibility = Visibility.Visible;
            btnAdd.Visibility = Visibility.Hidden;
            btnUpdateConfirm.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Empties all 18 editor boxes; used before a new entry and on cancel.
        /// </summary>
        private void ClearPropertyFields()
        {
            try
            {
                tbDistrict.Text = string.Empty;
                tbSection.Text = string.Empty;
                tbLot.Text = string.Empty;
                tbMap.Text = string.Empty;
                tbBlock.Text = string.Empty;
                tbParcel.Text = string.Empty;
                tbArea.Text = string.Empty;
                tbDeedBook.Text = string.Empty;
                tbDeedPage.Text = string.Empty;
                tbPlatBook.Text = string.Empty;
                tbPlatPage.Text = string.Empty;
                tbChain.Text = string.Empty;
                tbName.Text = string.Empty;
                tbCare.Text = string.Empty;
                tbAddress.Text = string.Empty;
                tbCity.Text = string.Empty;
                tbState.Text = string.Empty;
                tbZip.Text = string.Empty;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Reads a project XML file, lets the user confirm or change its PI, County and Date in the
        /// New dialog, then adds each parcel under the chosen PI and reloads. Parcels are added one
        /// at a time. If a later Property element lacks a field, the earlier parcels have already
        /// gone to db.AddProperty, and projectCur already holds the new values when the error
        /// message appears.
        /// </summary>
        private void miImport_Click(object sender, RoutedEventArgs e)
        {
            // import project
            try
            {
                // file to open
                WF.OpenFileDialog dlg = new WF.OpenFileDialog();

                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.Filter = "XML Files (*.xml)|*.xml";
                dlg.Multiselect = false;
                dlg.ReadOnlyChecked = true;
                dlg.Title = "Import Project";
                dlg.ValidateNames = true;

                WF.DialogResult result = dlg.ShowDialog();

                // Cancel or close ends the import before anything changes.
                if (result != WF.DialogResult.OK) return;

                XDocument xdoc;
                // DTDs are rejected and no external resources are resolved, so an imported file
                // must be plain XML. A file that contains a DOCTYPE fails to load and the import
                // stops with a message.
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                // The using block closes the file once the document is in memory, before any
                // dialog is shown.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(dlg.FileName, settings))
                {
                    xdoc = XDocument.Load(reader);
                }
                // The root element's name is not checked; only its children are read.
                XElement xroot = xdoc.Root;

                // get new project code
                newWindow.Initialize("Import Project");
                // The root must hold PI, County and Date elements. If any is absent, Element
                // returns null, the Value access throws, and the catch ends the import with a
                // message.
                newWindow.Populate(xroot.Element("PI").Value.ToString(), xroot.Element("County").Value.ToString(), xroot.Element("Date").Value.ToString());
                newWindow.ShowDialog();
                if (newWindow.project == null)
                {
                    // user cancelled
                    return;
                }

                projectCur.PI = newWindow.project.PI;
                projectCur.County = newWindow.project.County;
                projectCur.Date = newWindow.project.Date;
                propertiesCur.Clear();

                // A missing Properties element makes xProperties null, so the loop throws after
                // projectCur has already been changed.
                XElement xProperties = xroot.Element("Properties");
                // Elements() takes every child whatever its name, so each child must carry all 18
                // field elements; a missing one throws at its Value access.
                foreach (XElement xProperty in xProperties.Elements())
                {
                    // The Property object only holds the parsed values; db receives them as
                    // separate strings.
                    Property property = new Property();
                    property.District = xProperty.Element("District").Value.ToString();
                    property.Section = xProperty.Element("Section").Value.ToString();
                    property.Lot = xProperty.Element("Lot").Value.ToString();
                    property.Map = xProperty.Element("Map").Value.ToString();
                    property.Block = xProperty.Element("Block").Value.ToString();
                    property.Parcel = xProperty.Element("Parcel").Value.ToString();
                    property.Area = xProperty.Element("Area").Value.ToString();
                    property.DeedBook = xProperty.Element("DeedBook").Value.ToString();
                    property.DeedPage = xProperty.Element("DeedPage").Value.ToString();
                    property.PlatBook = xProperty.Element("PlatBook").Value.ToString();
                    property.PlatPage = xProperty.Element("PlatPage").Value.ToString();
                    property.Chain = xProperty.Element("Chain").Value.ToString();
                    property.Name = xProperty.Element("Name").Value.ToString();
                    property.Care = xProperty.Element("Care").Value.ToString();
                    property.Address = xProperty.Element("Address").Value.ToString();
                    property.City = xProperty.Element("City").Value.ToString();
                    property.State = xProperty.Element("State").Value.ToString();
                    property.Zip = xProperty.Element("Zip").Value.ToString();
                    db.AddProperty(projectCur.PI, property.District, property.Section, property.Lot, property.Map,
                        property.Block, property.Parcel, property.Area, property.DeedBook, property.DeedPage,
                        property.PlatBook, property.PlatPage, property.Chain, property.Name, property.Care,
                        property.Address, property.City, property.State, property.Zip);
                }

                GetProperties();

                // enable elements again
                lvProject.Visibility = Visibility.Visible;
                wpSearch.Visibility = Visibility.Visible;

                // if no land records found, no view
                if (lvProperty.Items.Count == 0)
                {
                    lvProperty.Visibility = Visibility.Hidden;
                }
                else
                {
                    lvProperty.Visibility = Visibility.Visible;
                }

                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;

                btnSave.Visibility = Visibility.Visible;
                btnRefresh.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The import stopped." + Environment.NewLine + ex.Message, "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes projectCur and all its parcels to an XML file in the layout miImport_Click reads:
        /// a Project root holding PI, County and Date, and a Properties element with one Property
        /// element of 18 fields per parcel.
        /// </summary>
        private void miExport_Click(object sender, RoutedEventArgs e)
        {
            // export project
            try
            {
                // With no current PI there is nothing to export, so the handler ends quietly.
                if (string.IsNullOrWhiteSpace(projectCur.PI)) return;

                XDocument xdoc = new XDocument();
                XElement xroot = new XElement("Project");
                xdoc.Add(xroot);

                xroot.Add(new XElement("PI", projectCur.PI));
                xroot.Add(new XElement("County", projectCur.County));
                xroot.Add(new XElement("Date", projectCur.Date));

                XElement xProperties = new XElement("Properties");
                xroot.Add(xProperties);
                // The export takes every parcel of the project, whatever the search shows, in the
                // current sort order.
                foreach (Property property in db.GetProperties(projectCur.PI, null, sort, direction))
                {
                    XElement xProperty = new XElement("Property");
                    xProperty.Add(new XElement("District", property.District));
                    xProperty.Add(new XElement("Section", property.Section));
                    xProperty.Add(new XElement("Lot", property.Lot));
                    xProperty.Add(new XElement("Map", property.Map));
                    xProperty.Add(new XElement("Block", property.Block));
                    xProperty.Add(new XElement("Parcel", property.Parcel));
                    xProperty.Add(new XElement("Area", property.Area));
                    xProperty.Add(new XElement("DeedBook", property.DeedBook));
                    xProperty.Add(new XElement("DeedPage", property.DeedPage));
                    xProperty.Add(new XElement("PlatBook", property.PlatBook));
                    xProperty.Add(new XElement("PlatPage", property.PlatPage));
                    xProperty.Add(new XElement("Chain", property.Chain));
                    xProperty.Add(new XElement("Name", property.Name));
                    xProperty.Add(new XElement("Care", property.Care));
                    xProperty.Add(new XElement("Address", property.Address));
                    xProperty.Add(new XElement("City", property.City));
                    xProperty.Add(new XElement("State", property.State));
                    xProperty.Add(new XElement("Zip", property.Zip));
                    xProperties.Add(xProperty);
                }

                // The file dialog comes after the document is built. A database error therefore
                // shows before any file name is asked for, and cancelling discards the built
                // document.
                WF.SaveFileDialog dlg = new WF.SaveFileDialog();

                dlg.AddExtension = true;
                dlg.DefaultExt = ".xml";
                dlg.Filter = "XML |*.xml";
                // The default file name is the PI. For example, PI "A12" suggests A12.xml once the
                // default extension is added.
                dlg.FileName = projectCur.PI;
                dlg.Title = "Save Project";

                WF.DialogResult result = dlg.ShowDialog();

                if (result != WF.DialogResult.OK) return;

                // Save replaces any file already at that path.
                xdoc.Save(dlg.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The project was not exported." + Environment.NewLine + ex.Message, "Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Duplicates the current project's parcels under a new PI chosen in the New dialog, which
        /// starts filled with the current values; projectCur then switches to the new project.
        /// </summary>
        private void miCopy_Click(object sender, RoutedEventArgs e)
        {
            // copy project
            try
            {
                if (string.IsNullOrWhiteSpace(projectCur.PI)) return;

                // get new project code
                newWindow.Initialize("Copy Project");
                newWindow.Populate(projectCur.PI, projectCur.County, projectCur.Date);
                newWindow.ShowDialog();
                if (newWindow.project == null)
                {
                    // user cancelled
                    return;
                }
                // Every parcel of the source project is copied, whatever the search shows.
                List<Property> properties = db.GetProperties(projectCur.PI, null, sort, direction);

                // The source list was read above while projectCur.PI still named the old project.
                // Moving that read below this point would query the new PI instead.
                projectCur.PI = newWindow.project.PI;
                projectCur.County = newWindow.project.County;
                projectCur.Date = newWindow.project.Date;

                // If an add fails partway, the earlier copies stay, and projectCur already names
                // the new project when the message appears.
                foreach (Property property in properties)
                {
                    db.AddProperty(projectCur.PI, property.District, property.Section, property.Lot, property.Map,
                        property.Block, property.Parcel, property.Area, property.DeedBook, property.DeedPage,
                        property.PlatBook, property.PlatPage, property.Chain, property.Name, property.Care,
                        property.Address, property.City, property.State, property.Zip);
                }

                GetProperties();

                // enable elements again
                lvProject.Visibility = Visibility.Visible;
                wpSearch.Visibility = Visibility.Visible;

                // if no land records found, no view
                if (lvProperty.Items.Count == 0)
                {
                    lvProperty.Visibility = Visibility.Hidden;
                }
                else
                {
                    lvProperty.Visibility = Visibility.Visible;
                }

                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;

                btnSave.Visibility = Visibility.Visible;
                btnRefresh.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Not every parcel was copied." + Environment.NewLine + ex.Message, "Copy Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles clicks on lvProperty's column headers: it picks the direction, maps the header
        /// text to a database column name and reloads the list. Example: a first click on Owner
        /// Name gives sort "Property.Name" and direction true, a second click gives false and a
        /// third gives true again, while clicking another column resets to true.
        /// </summary>
        private void GVCHProperty(object sender, RoutedEventArgs e)
        {
            // sort properties
            try
            {

                // which column?
                GridViewColumnHeader gvch = e.OriginalSource as GridViewColumnHeader;

                // if no column or open space at end of columns is clicked, use descending
                direction = true;
                // Clicks outside a real header end here after direction was already reset to true,
                // while lastColumn and lastDirection stay as they were.
                if (gvch == null || gvch.Role == GridViewColumnHeaderRole.Padding) return;

                // use descending or ascending
                if (gvch != lastColumn)
                {
                    // for a different column, use descending
                    direction = true;
                }
                else
                {
                    // use alternates direction
                    if (lastDirection)
                    {
                        direction = false;
                    }
                    else
                    {
                        direction = true;
                    }
                }

                // use DB names
                sort = gvch.Column.Header.ToString();
                // The keys must match the column header texts exactly, the same strings SetWidth
                // uses. A header with no entry makes the indexer throw, the catch ends the
                // handler, and sort keeps the raw header text.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("Land District", "Property.District");
                dictionary.Add("Land Section", "Property.Section");
                dictionary.Add("Land Lot Number", "Property.Lot");
                dictionary.Add("Tax Map Number", "Property.Map");
                dictionary.Add("Block Number", "Property.Block");
                dictionary.Add("Parcel Number", "Property.Parcel");
                dictionary.Add("Area/Acres", "Property.Area");
                dictionary.Add("Deed Book", "Property.DeedBook");
                dictionary.Add("Deed Page", "Property.DeedPage");
                dictionary.Add("Plat Book", "Property.PlatBook");
                dictionary.Add("Plat Page", "Property.PlatPage");
                dictionary.Add("Chain Number", "Property.Chain");
                dictionary.Add("Owner Name", "Property.Name");
                dictionary.Add("Care of Name", "Property.Care");
                dictionary.Add("Owner Address", "Property.Address");
                dictionary.Add("Owner City", "Property.City");
                dictionary.Add("Owner State", "Property.State");
                dictionary.Add("Owner Zip Code", "Property.Zip");
                sort = dictionary[sort];

                // sort list
                GetProperties();

                // save for next click
                lastColumn = gvch;
                // Reached only when the lookup succeeded, so a failed click does not count toward
                // the next flip.
                lastDirection = direction;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Each text change queries db again with the new text and the current sort and direction;
        /// there is no delay between keystrokes.
        /// </summary>
        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // search properties
            try
            {
                GetProperties();
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Reads menu item headers as whole numbers. For example, a header "14" sets font size 14
        /// on this window, the menu and both dialogs, and then rescales the columns. A header that
        /// is not an integer throws in int.Parse, and nothing changes.
        /// </summary>
        private void miSize_Click(object sender, RoutedEventArgs e)
        {
            // change size
            try
            {
                MenuItem mi = (MenuItem)sender;
                // This local hides the size field, which keeps the startup size.
                double size = int.Parse(mi.Header.ToString());

                // for each window
                this.FontSize = size;
                menuMain.FontSize = size;
                // The dialogs are reused, so a font set here carries over to their next showing.
                newWindow.FontSize = size;
                openWindow.FontSize = size;

                SetWidth(size);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Sets column widths as multiples of the font size so text fits after a size change.
        /// Columns are matched by header text, and any header not listed keeps its width. Example
        /// with size 12: PI Number 180, County 120, Date 84.
        /// </summary>
        private void SetWidth(double size)
        {
            try
            {
                GridView view = (GridView)lvProject.View;
                foreach (GridViewColumn item in view.Columns)
                {
                    switch (item.Header.ToString())
                    {
                        case "PI Number":
                            item.Width = 15 * size;
                            break;
                        case "County":
                            item.Width = 10 * size;
                            break;
                        case "Date":
                            item.Width = 7 * size;
                            break;
                    }
                }

                // Parcel columns use 7 to 25 units; with size 12, Owner Address, the widest,
                // becomes 300.
                view = (GridView)lvProperty.View;
                foreach (GridViewColumn item in view.Columns)
                {
                    switch (item.Header.ToString())
                    {
                        case "Land District":
                            item.Width = 7 * size;
                            break;
                        case "Land Section":
                            item.Width = 7 * size;
                            break;
                        case "Land Lot Number":
                            item.Width = 10 * size;
                            break;
                        case "Tax Map Number":
                            item.Width = 10 * size;
                            break;
                        case "Block Number":
                            item.Width = 10 * size;
                            break;
                        case "Parcel Number":
                            item.Width = 10 * size;
                            break;
                        case "Area/Acres":
                            item.Width = 7 * size;
                            break;
                        case "Deed Book":
                            item.Width = 10 * size;
                            break;
                        case "Deed Page":
                            item.Width = 10 * size;
                            break;
                        case "Plat Book":
                            item.Width = 10 * size;
                            break;
                        case "Plat Page":
                            item.Width = 10 * size;
                            break;
                        case "Chain Number":
                            item.Width = 10 * size;
                            break;
                        case "Owner Name":
                            item.Width = 20 * size;
                            break;
                        case "Care of Name":
                            item.Width = 20 * size;
                            break;
                        case "Owner Address":
                            item.Width = 25 * size;
                            break;
                        case "Owner City":
                            item.Width = 15 * size;
                            break;
                        case "Owner State":
                            item.Width = 10 * size;
                            break;
                        case "Owner Zip Code":
                            item.Width = 10 * size;
                            break;
                    }
                }

                // newWindow's PI box and county list get the same 15 units as the PI Number
                // column.
                newWindow.tbPI.Width = 15 * size;
                newWindow.cbCounty.Width = 15 * size;
                view = (GridView)openWindow.lvProjects.View;
                foreach (GridViewColumn item in view.Columns)
                {
                    switch (item.Header.ToString())
                    {
                        case "PI Number":
                            item.Width = 15 * size;
                            break;
                        case "County":
                            item.Width = 10 * size;
                            break;
                        case "Date":
                            item.Width = 7 * size;
                            break;
                    }
                }
                // 32 is the sum of the three column units 15, 10 and 7, so the dialog fits its
                // columns plus the margin; size 12 gives 414.
                openWindow.Width = 32 * size + 30; // 30 is scrollbar
            }
            catch
            {
                // do nothing
            }
        }

        #endregion menu events

        /// <summary>
        /// Stores the current size for the constructor to restore next time, then closes the two
        /// reused dialogs that were created with this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // save user settings
            Properties.Settings.Default.frmWidth = this.Width;
            Properties.Settings.Default.frmHeight = this.Height;
            // Without Save, the values set above would not be kept for the next start.
            Properties.Settings.Default.Save();
            newWindow.Close();
            openWindow.Close();
        }

        /// <summary>
        /// Deletes every selected parcel by its ID. If a delete throws, the earlier ones are done,
        /// the rest are skipped, and the list is not reloaded before the message.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // remove a property
            try
            {
                // Cast throws if any selected item is not a Property; ToList fixes the selection
                // before the deletes start.
                List<Property> lst = lvProperty.SelectedItems.Cast<Property>().ToList();
                if (lst == null || lst.Count == 0)
                    return;

                foreach (Property property in lst)
                {
                    // Each delete uses the parcel's database ID, so removal does not depend on row
                    // position.
                    db.DeleteProperty(property.ID);
                }

                GetProperties();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Not every parcel was removed." + Environment.NewLine + ex.Message, "Remove Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Loads the selected parcel into the editor and remembers its ID for
        /// btnUpdateConfirm_Click. With several rows selected, SelectedItem gives the first one
        /// selected.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // edit a property
            try
            {
                if (lvProperty.SelectedItem == null)
                    return;

                Property property = (Property)lvProperty.SelectedItem;
                propertyIdCur = property.ID;

                tbDistrict.Text = property.District;
                tbSection.Text = property.Section;
                tbLot.Text = property.Lot;
                tbMap.Text = property.Map;
                tbBlock.Text = property.Block;
                tbParcel.Text = property.Parcel;
                tbArea.Text = property.Area;
                tbDeedBook.Text = property.DeedBook;
                tbDeedPage.Text = property.DeedPage;
                tbPlatBook.Text = property.PlatBook;
                tbPlatPage.Text = property.PlatPage;
                tbChain.Text = property.Chain;
                tbName.Text = property.Name;
                tbCare.Text = property.Care;
                tbAddress.Text = property.Address;
                tbCity.Text = property.City;
                tbState.Text = property.State;
                tbZip.Text = property.Zip;

                gridProperty.Visibility = Visibility.Visible;

                btnNew.Visibility = Visibility.Hidden;
                btnUpdate.Visibility = Visibility.Hidden;
                btnRemove.Visibility = Visibility.Hidden;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Sends the edited values, propertyIdCur as text and the current PI to db.UpdateProperty,
        /// then reloads and returns to browse mode.
        /// </summary>
        private void btnUpdateConfirm_Click(object sender, RoutedEventArgs e)
        {
            // save updated property
            try
            {
                db.UpdateProperty(projectCur.PI, propertyIdCur.ToString(), tbDistrict.Text, tbSection.Text, tbLot.Text, tbMap.Text,
                    tbBlock.Text, tbParcel.Text, tbArea.Text, tbDeedBook.Text, tbDeedPage.Text, tbPlatBook.Text, tbPlatPage.Text,
                    tbChain.Text, tbName.Text, tbCare.Text, tbAddress.Text, tbCity.Text, tbState.Text, tbZip.Text);

                GetProperties();

                wpSearch.Visibility = Visibility.Visible;
                lvProperty.Visibility = Visibility.Visible;
                gridProperty.Visibility = Visibility.Hidden;

                btnNew.Visibility = Visibility.Visible;
                btnUpdate.Visibility = Visibility.Visible;
                btnRemove.Visibility = Visibility.Visible;
                btnAdd.Visibility = Visibility.Hidden;
                btnUpdateConfirm.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // The entered values stay in the boxes, so the step can be tried again.
                MessageBox.Show("The parcel was not updated." + Environment.NewLine + ex.Message, "Update Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Refills propertiesCur in place from db with the current PI, search text, sort and
        /// direction. Every reload in the window goes through here, and the ListView sees the
        /// change only through the Refresh at the end.
        /// </summary>
        private void GetProperties()
        {
            // used for loading, copying and importing
            try
            {
                // clear at first
                propertiesCur.Clear();
                // If this query throws, the catch leaves propertiesCur empty and the view is not
                // refreshed here.
                List<Property> lst = db.GetProperties(projectCur.PI, tbSearch.Text, sort, direction);
                foreach (Property property in lst)
                {
                    propertiesCur.Add(property);
                }
                lvProperty.Items.Refresh();
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Commits db's pending changes and shows the exception text if that fails.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // save changes
            try
            {
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                // The changes stay pending, so Save can be tried again.
                MessageBox.Show("The changes were not saved." + Environment.NewLine + ex.Message, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Drops db's pending changes and reloads projectCur from db by PI, this time including its
        /// ID. If db has no project with that PI, the window returns to its startup state with
        /// projectCur emptied.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // lose changes
            try
            {
                db.DiscardChanges();
                if (db.ProjectExists(projectCur.PI))
                {
                    Project project = db.GetProject(projectCur.PI);
                    projectCur.ID = project.ID;
                    projectCur.PI = project.PI;
                    projectCur.County = project.County;
                    projectCur.Date = project.Date;
                    // GetProperties uses the restored PI, so the list matches db after the
                    // discard.
                    GetProperties();

                    // enable elements again
                    lvProject.Visibility = Visibility.Visible;
                    wpSearch.Visibility = Visibility.Visible;

                    // if no land records found, no view
                    if (lvProperty.Items.Count == 0)
                    {
                        lvProperty.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        lvProperty.Visibility = Visibility.Visible;
                    }

                    gridProperty.Visibility = Visibility.Hidden;

                    btnNew.Visibility = Visibility.Visible;
                    btnUpdate.Visibility = Visibility.Visible;
                    btnRemove.Visibility = Visibility.Visible;
                    btnAdd.Visibility = Visibility.Hidden;
                    btnUpdateConfirm.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;
                }
                else
                {
                    // ID 0 and empty strings blank projectCur, so Export and Copy return early
                    // until another project is loaded.
                    projectCur.ID = 0;
                    projectCur.PI = string.Empty;
                    projectCur.County = string.Empty;
                    projectCur.Date = string.Empty;
                    propertiesCur.Clear();
                    lvProperty.Items.Refresh();
                    lvProject.Visibility = Visibility.Hidden;
                    wpSearch.Visibility = Visibility.Hidden;
                    lvProperty.Visibility = Visibility.Hidden;
                    gridProperty.Visibility = Visibility.Hidden;

                    btnNew.Visibility = Visibility.Hidden;
                    btnUpdate.Visibility = Visibility.Hidden;
                    btnRemove.Visibility = Visibility.Hidden;
                    btnAdd.Visibility = Visibility.Hidden;
                    btnUpdateConfirm.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Hidden;

                    btnSave.Visibility = Visibility.Hidden;
                    btnRefresh.Visibility = Visibility.Hidden;
                }
            }
            catch
            {
                // do nothing
            }
        }

        #region stat reports

        /// <summary>
        /// Runs the Stats report for the current PI with the PW mode chosen at startup, but only
        /// after db confirms the project exists; exceptions from the report are swallowed.
        /// </summary>
        private void miStats_Click(object sender, RoutedEventArgs e)
        {
            // Stats report
            try
            {
                if (!db.ProjectExists(projectCur.PI))
                {
                    MessageBox.Show("No project loaded." + Environment.NewLine +
                        "Load a project before running the Stats report.", "No Projet Loaded", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Report.GenerateStats(projectCur.PI, pwMode);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Same check as Stats, but the whole projectCur is passed rather than just its PI.
        /// </summary>
        private void miSeptic_Click(object sender, RoutedEventArgs e)
        {
            // Septic report
            try
            {
                if (!db.ProjectExists(projectCur.PI))
                {
                    MessageBox.Show("No project loaded." + Environment.NewLine +
                        "Load a project before running the Septic report.", "No Projet Loaded", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Report.GenerateSeptic(projectCur, pwMode);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Opens statshelp.pdf from the application folder through Process.Start; any failure, such
        /// as a missing file, is ignored.
        /// </summary>
        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            // Stats help
            try
            {
                Process.Start(ApplicationFolders.AppExecutable + "\\statshelp.pdf");
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Same flow as the Stats item, calling the second report generator with the PI and PW
        /// mode.
        /// </summary>
        private void miStatsV2_Click(object sender, RoutedEventArgs e)
        {
            // Stats v2 report
            try
            {
                if (!db.ProjectExists(projectCur.PI))
                {
                    MessageBox.Show("No project loaded." + Environment.NewLine +
                        "Load a project before running the Stats report.", "No Projet Loaded", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Report.GenerateStatsV2(projectCur.PI, pwMode);
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Stores the checkbox state in user settings and saves it at once. pwMode is not changed
        /// here, so reports in this session keep using the value from PW.InitPWSupport.
        /// </summary>
        private void UsePW_Click(object sender, RoutedEventArgs e)
        {
            // change pw setting
            if (!isInitialized) return;
            // IsChecked is a nullable bool, so comparing it with true treats null as unchecked.
            if (UsePW.IsChecked == true)
            {
                Properties.Settings.Default.UsePW = true;
            }
            else
            {
                Properties.Settings.Default.UsePW = false;
            }
            Properties.Settings.Default.Save();
        }

        #endregion stat reports
    }
}
