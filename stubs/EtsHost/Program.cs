// Host example: plays ETS's part to start the add-in (Windows only) and no more.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Ixmebex.KnxPanel;
using Knx.Ets.Common.Resources;
using Knx.Ets.Common.Resources.Enumerations;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.AddIns.AddInViews;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;

namespace EtsHost
{
    internal static class Program
    {
        /// <summary>
        /// ETS prefixes each parameter id with the application's id; the add-in only looks at the "P-n_R-n" end.
        /// </summary>
        private const string ParameterIdPrefix = "M-020D_A-0167-10-0000_";

        private static readonly ParameterType Unsigned = new ParameterTypeNumber(NumberTypes.Unsigned);
        private static readonly ParameterType Binary = new ParameterTypeBinary();

        [STAThread]
        private static void Main()
        {
            var masterData = new KnxMasterData();
            var dpt1 = new DatapointType(1, "1-bit", 1);
            var dpt5 = new DatapointType(5, "8-bit unsigned value", 8);
            var dpt9 = new DatapointType(9, "2-byte float value", 16);
            var switching = dpt1.AddSubtype(1, "Switch");
            var scaling = dpt5.AddSubtype(1, "Scaling");
            var temperature = dpt9.AddSubtype(1, "Temperature");
            masterData.DatapointTypes.AddRange(new[] { dpt1, dpt5, dpt9 });

            var project = new Project("Host example", new ProjectRoot(CultureInfo.GetCultureInfo("en-US"), masterData));
            var building = new BuildingPart("Office building");
            var room = new BuildingPart("Meeting room");
            building.BuildingParts.Add(room);
            project.DefaultInstallation.Buildings.Add(building);

            var device = new Device(project, "KNX IQ panel") { IndividualAddress = 0x1105, Building = room };
            AddParameter(device, 1, Unsigned, 0u);
            for (uint blob = 2; blob <= 4; blob++)
                AddParameter(device, blob, Binary, null);
            // Group addresses in the three-level form main/middle/sub: 1/0/1 is (1 << 11) | (0 << 8) | 1.
            AddComObject(device, 1, "Light", "Switch", switching, 0x0801);
            AddComObject(device, 2, "Light", "Switch status", dpt1, 0x0802);
            AddComObject(device, 3, "Light", "Brightness", scaling, 0x0803);
            AddComObject(device, 4, "Room", "Temperature", temperature);

            var app = new KnxPanelIxmebexApp();
            app.Initialize(new InitializationContext { Project = project });

            var application = new Application();
            var window = new Window { Title = "ETS host example", Width = 800, Height = 600 };
            application.MainWindow = window;

            var settings = new Button { Content = "Settings", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4) };
            settings.Click += (sender, args) => app.ShowConfigurationDialog(app.Configuration, app.UserConfiguration);
            var panel = new DockPanel();
            DockPanel.SetDock(settings, Dock.Top);
            panel.Children.Add(settings);
            panel.Children.Add(app.GetIxmebexUi(new[] { device }));
            window.Content = panel;

            application.Run(window);
            app.Dispose();
        }

        private static void AddParameter(Device device, uint number, ParameterType type, object value)
        {
            var id = $"{ParameterIdPrefix}P-{number}_R-{number}";
            device.ParameterInstanceRefs.Add(new ParameterInstanceRef(id, new ParameterRef(new Parameter(type)), value));
        }

        /// <summary>
        /// Adds object n with one datapoint type or subtype, its links and its two parameters P-(2n+14) and P-(2n+15).
        /// </summary>
        private static void AddComObject(Device device, uint number, string channel, string text, DomObject datapoint, params ushort[] groupAddresses)
        {
            var type = datapoint as DatapointType ?? ((DatapointSubtype)datapoint).Parent;
            var comObject = new ComObjectInstanceRef(number, text, type.ObjectSize, new ComObjectRef(text))
            {
                ChannelId = channel,
                CommunicationFlag = true,
                WriteFlag = true,
                TransmitFlag = true
            };
            if (datapoint is DatapointSubtype subtype)
                comObject.DatapointTypes.AddDatapointSubType(subtype);
            else
                comObject.DatapointTypes.AddDatapointType(type);
            foreach (var address in groupAddresses)
                comObject.Connectors.Add(new Connector(new GroupAddress(address)));
            device.ActiveComObjectInstanceRefs.Add(comObject);
            AddParameter(device, 2 * number + 14, Unsigned, 0u);
            AddParameter(device, 2 * number + 15, Unsigned, 0u);
        }
    }

    /// <summary>
    /// What ETS hands to the add-in: no stored configurations, so the add-in makes its defaults.
    /// </summary>
    internal sealed class InitializationContext : IInitializationContext
    {
        public XmlDocument Configuration => null;

        public XmlDocument UserConfiguration => null;

        public Project Project { get; set; }

        public IEtsResources Resources { get; } = new NoImages();

        public IHostNotification HostNotification { get; } = new HelpMessage();
    }

    /// <summary>
    /// ETS's icon set is not here, so every image is null.
    /// </summary>
    internal sealed class NoImages : IEtsResources
    {
        public ImageSource GetImage(EtsImageResource resource) => null;
    }

    internal sealed class HelpMessage : IHostNotification
    {
        public void ShowAppHelp()
        {
            MessageBox.Show("ETS would show the add-in's help here.", "ETS host example");
        }
    }
}
