using System;
using System.AddIn;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Ixmebex.KnxPanel.Properties;
using Ixmebex.KnxPanel.Service;
using Ixmebex.KnxPanel.View;
using Ixmebex.KnxPanel.ViewModel;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.AddIns.AddInViews;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel
{
    /// <summary>
    /// Root class for the Add-in. 
    /// </summary>
    [AddIn("KNX IQ IXMEBEX", Version = "0.0.1.4", Publisher = "CALRONOR GmbH")]
    public class KnxPanelIxmebexApp : IDeviceConfigurationAddIn, IDeviceConfigurationLifeCycleEvent, IServiceProvider
    {
        /// <summary>
        /// internal Logger class to handle log entries from the IXMEBEX.
        /// </summary>
        public static Logger Logger = new Logger("KNX IQ IXMEBEX");

        /// <summary>
        /// private field (IInitializationContext) to store initialization context from ETS during IXMEBEX start.
        /// </summary>
        private IInitializationContext _initializationContext;

        /// <summary>
        /// private field (IxmebexAppUi) to store the IXMEBEX user interface.
        /// </summary>
        private IxmebexAppUi _ixmebexAppUi;
        /// <summary>
        /// private field (DialogService) to store the dialog service of the IXMEBEX user interface.
        /// </summary>
        private DialogService _dialogService;
        /// <summary>
        /// private field (EtsCommonResources) to store the common resources of the IXMEBEX.
        /// </summary>
        private EtsCommonResources _commonResources;
        /// <summary>
        /// private field (XmlDocument) to store configuration document from ETS during IXMEBEX start.
        /// </summary>
        private XmlDocument _configuration;
        /// <summary>
        /// private field (XmlDocument) to store user configuration document from ETS during IXMEBEX start.
        /// </summary>
        private XmlDocument _userConfiguration;
        /// <summary>
        /// private field (Project) to store project from ETS during IXMEBEX start.
        /// </summary>
        private Project _project;
        /// <summary>
        /// private field (IEnumerable&lt;Device&gt;) to store the devices selected when the IXMEBEX UI is opened.
        /// </summary>

        private IEnumerable<Device> _devices;
        /// <summary>
        /// Gets the application identifier.
        /// </summary>
        public string AppId => Id;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        private string Title { get; set; }
        /// <summary>
        /// Gets the application identifier.
        /// </summary>
        /// <value>
        /// The application identifier.
        /// </value>
        public static string Id => "M020D-A0167";

        /// <summary>
        /// public constructor <see cref="KnxPanelIxmebexApp"/>
        /// </summary>
        public KnxPanelIxmebexApp()
        {
            // The title starts with the same text as the add-in name and is replaced by the stored
            // AppTitle once SetTitle finds one.
            Title = "KNX IQ IXMEBEX";
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Key under which a placeholder entry is put into the project's add-in data when that data
        /// is empty.
        /// </summary>
        public static string ProjectNotesId { get; } = "ProjectNotes";


        /// <summary>
        /// Gets the XML configuration document.
        /// </summary>
        /// <remarks>
        /// The configuration document contains the application specific xml settings
        /// as they are stored for the current project.
        /// They should be modified during the execution of the
        /// <see cref="IDeviceConfigurationAddIn.ShowConfigurationDialog(XmlDocument, XmlDocument)"/> method.
        /// The modified document should be returned from the <see cref="IInitializationContext.Configuration"/> to be
        /// persisted with the project.
        /// </remarks>
        public XmlDocument Configuration
        {
            // Built lazily, so a null from the host yields a fresh document with only the
            // declaration and an empty AppId root.
            get { return _configuration ?? (_configuration = CreateDoc()); }
        }

        /// <summary>
        /// Gets the XML user configuration document.
        /// </summary>
        /// <remarks>
        /// The user configuration document contains the application specific xml user settings.
        /// They should be modified during the execution of the
        /// <see cref="IDeviceConfigurationAddIn.ShowConfigurationDialog(XmlDocument, XmlDocument)"/> method.
        /// The modified document should be returned from the <see cref="IInitializationContext.UserConfiguration"/> to be
        /// persisted as application and user specific setting.
        /// </remarks>
        public XmlDocument UserConfiguration
        {
            get
            {
                // A document supplied by the host is returned as is; the default AppTitle child is
                // added only to a document created here.
                if (_userConfiguration == null)
                {
                    _userConfiguration = CreateDoc();
                    // A freshly created document always has the AppId root, so AppTitle is seeded
                    // with the current Title.
                    var elem = _userConfiguration.SelectSingleNode(string.Format("//{0}", AppId));
                    if (elem != null)
                    {
                        var userChild = _userConfiguration.CreateElement(string.Empty, "AppTitle", string.Empty);
                        userChild.InnerText = Title;
                        elem.AppendChild(userChild);
                    }
                }

                return _userConfiguration;
            }
        }

        /// <summary>
        /// Produces an XML declaration plus one empty root element named after AppId; both
        /// configuration properties rely on that root name for their XPath lookups.
        /// </summary>
        private XmlDocument CreateDoc()
        {
            var xmlDoc = new XmlDocument();
            var xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // DocumentElement is still null here, so InsertBefore with a null reference appends
            // the declaration as the first node.
            var root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);
            var top = xmlDoc.CreateElement(string.Empty, AppId, string.Empty);
            xmlDoc.AppendChild(top);
            return xmlDoc;
        }

        private void SetTitle()
        {
            // Reading through UserConfiguration means a null host document is replaced by a
            // default one before the lookup, so the lookup always has a document.
            var child = UserConfiguration.SelectSingleNode(string.Format("//{0}/AppTitle", AppId));
            if (child != null)
            {
                Title = child.InnerText;
            }
        }

        /// <summary>
        /// Gets the add-in UI.
        /// </summary>
        /// <remarks>
        /// If available is called after the add-in was initialized.
        /// The call in pass context menu or start page view mode.
        /// </remarks>
        /// <returns>
        /// Returns a <see cref="FrameworkElement"/> that must contain the UI of the add-in.
        /// </returns>
        public FrameworkElement GetAddInUI()
        {
            return null;
        }

        /// <summary>
        /// Processes selection changes in the ETS main view.
        /// </summary>
        /// <param name="selectedObjects">List of the selected <see cref="DomObject"/>.</param>
        public void Ets4SelectionChanged(IEnumerable<DomObject> selectedObjects)
        {
        }

        /// <summary>
        /// Processes toolbar clicks that are defined by the add-in.
        /// </summary>
        /// <param name="itemIdentifier">Identifier of the clicked toolbar item.</param>
        public void ToolbarItemClick(string itemIdentifier)
        {
        }

        /// <summary>
        /// Host documents are stored before SetTitle so the title is read from the persisted user
        /// settings rather than a default.
        /// </summary>
        public void Initialize(IInitializationContext initializationContext)
        {
            _configuration = initializationContext.Configuration;
            _userConfiguration = initializationContext.UserConfiguration;
            _project = initializationContext.Project;
            _initializationContext = initializationContext;
            SetTitle();
            // Only adds the placeholder when no add-in data exists at all, so existing entries are
            // never overwritten.
            if (!initializationContext.Project.AddinData.Any())
            {
                initializationContext.Project.AddinData.Add(ProjectNotesId, new byte[] { }); // need at least dummy content to persist the project
            }
        }
        /// <summary>
        /// Gets the side bar control of the <see cref="IEts4AddIn"/>.
        /// </summary>
        /// <remarks>
        /// Returns a <c>Control</c> that is able to provide VSTS information (order number, version) in its <c>ContextProperty</c>.
        /// </remarks>
        /// <returns>Control defined by the add-in.</returns>
        public FrameworkElement GetSidebarControl(IEnumerable<object> selectedObjects)
        {
            return null;
        }

        /// <summary>
        /// Shows the configuration dialog with the given <c>XmlDocument</c>.
        /// </summary>
        /// <remarks>
        /// Shows the configuration dialog in which the <see cref="IDeviceConfigurationAddIn.Configuration"/>
        /// and <see cref="IDeviceConfigurationAddIn.UserConfiguration"/> can be edited. The edited documents
        /// should be stored to the <see cref="IInitializationContext.Configuration"/>
        /// and the <see cref="IInitializationContext.UserConfiguration"/>.
        /// </remarks>
        /// <param name="configuration">Editable project specific settings.</param>
        /// <param name="userConfiguration">Editable application specific settings.</param>
        /// <returns>
        /// <c>True</c> if the changes should be applied; otherwise, <c>false</c>.
        /// </returns>
        public bool ShowConfigurationDialog(XmlDocument configuration, XmlDocument userConfiguration)
        {

            // The dialog edits the host's documents in place through the UserConfiguration
            // property, which binds to these instances.
            var previousConfiguration = _configuration;
            var previousUserConfiguration = _userConfiguration;
            _configuration = configuration;
            _userConfiguration = userConfiguration;

            var view = new IxmebexAppConfigurationDialog
            {
                DataContext = UserConfiguration,
                Owner = Application.Current.MainWindow
            };

            if (view.ShowDialog() != true)
            {
                // On cancel both fields get back the documents held before the dialog, so the
                // host's stored settings are not replaced by defaults.
                _configuration = previousConfiguration;
                _userConfiguration = previousUserConfiguration;
                return false;
            }

            // Title is refreshed only after a confirmed dialog, so the view models' title delegate
            // picks up the new AppTitle.
            SetTitle();
            return true;
        }

        /// <summary>
        /// Gets the property control of the <see cref="IEts4AddIn"/>.
        /// </summary>
        /// <returns>Control defined by the add-in.</returns>
        public FrameworkElement GetSidebarProperties(IEnumerable<object> selectedObjects)
        {
            return null;
        }
        private void EnforceWriteAccess(IEnumerable<Device> devices)
        {
            foreach (var device in devices)
                Model.Utils.CheckETSFileAccess(device.ParentProject, Logger);
        }


        /// <summary>
        /// Creates the UI control for the IXMEBEX.
        /// </summary>
        /// <param name="devices">Devices to be configurated by the IXMEBEX.</param>
        /// <returns>
        /// Returns a <see cref="FrameworkElement"/> that contains the IXMEBEX UI.
        /// </returns>
        /// <remarks>
        /// This methods will be invoked if the IXMEBEX is opened. The UI reflects the
        /// selected devices.
        /// </remarks>
        public FrameworkElement GetIxmebexUi(IEnumerable<Device> devices)
        {
            // The dialog service and resources are recreated on every open and are what
            // IServiceProvider.GetService hands out afterwards.
            _devices = devices;
            _ixmebexAppUi = new IxmebexAppUi();
            _dialogService = new DialogService(_ixmebexAppUi);
            // Requires Initialize to have run; _initializationContext is dereferenced without a
            // null check.
            _commonResources = new EtsCommonResources(_initializationContext.Resources, "View/Resources");
           Properties.Resources.Culture = _initializationContext.Project.Root.ProductLanguage;

            // Enumerates devices twice, for the count and the list, so the sequence must be
            // re-enumerable.
            Logger.Info(string.Format("IXMEBEX {0}: current selection (count {1}): {2}", "KNX IQ IXMEBEX", devices.Count(), String.Join(", ", devices.Select(d => String.Format("{0} {1}", d.IndividualAddressString, d.Name)))));

            // Title is passed as a delegate so the view model sees later title changes from the
            // configuration dialog.
            _ixmebexAppUi.DataContext = new IxmebexAppVm(this, devices, () => Title, _project);
            return _ixmebexAppUi;
        }
        public void OnProjectOpened(Project openedProject)
        {
        }

        public void OnProjectClosing(Project closingProject, bool changesSinceProjectOpened)
        {
        }

        public void OnDeviceAffectingOperationIsStarting(IxmebexLifeCycleEventReasons reason, IEnumerable<Device> affectedDevices)
        {
            // Download operations are excluded; every other reason goes through
            // EnforceWriteAccess.
            if (reason != IxmebexLifeCycleEventReasons.DownloadOperation)
            {
                // All operations that modify a device need write access being obtained by calling EnforceWriteAccess
                EnforceWriteAccess(affectedDevices);
            }
        }

        /// <summary>
        /// Gets the help command.
        /// </summary>
        /// <value>
        /// The help command.
        /// </value>
        private ICommand HelpCommand
        {
            get
            {
                // A new command is created on each access, so bindings get distinct instances.
                return new RelayCommand(() => _initializationContext.HostNotification.ShowAppHelp());
            }
        }

        /// <summary>
        /// Add-in specific services are answered first; anything else falls through to the global
        /// provider. The first three may return null before GetIxmebexUi or Initialize has run.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(IDialogService))
                return _dialogService;
            if (serviceType == typeof(ICommonResources))
                return _commonResources;
            if (serviceType == typeof(IHostNotification))
                return _initializationContext.HostNotification;
            return ServiceProvider.Global.GetService(serviceType);
        }

    }
}
