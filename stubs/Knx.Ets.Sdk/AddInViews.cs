// Stand-in for the ETS SDK's add-in contracts (Knx.Ets.Sdk.AddIns.AddInViews): what ETS calls on an add-in
// and what it hands to it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using Knx.Ets.Common.Resources;
using Knx.Ets.Sdk.Project;

namespace Knx.Ets.Sdk.AddIns.AddInViews
{
    public interface IDeviceConfigurationAddIn : IDisposable
    {
        XmlDocument Configuration { get; }

        XmlDocument UserConfiguration { get; }

        void Initialize(IInitializationContext initializationContext);

        FrameworkElement GetIxmebexUi(IEnumerable<Device> devices);

        bool ShowConfigurationDialog(XmlDocument configuration, XmlDocument userConfiguration);
    }

    public interface IDeviceConfigurationLifeCycleEvent
    {
        void OnProjectOpened(Project.Project openedProject);

        void OnProjectClosing(Project.Project closingProject, bool changesSinceProjectOpened);

        void OnDeviceAffectingOperationIsStarting(IxmebexLifeCycleEventReasons reason, IEnumerable<Device> affectedDevices);
    }

    /// <summary>
    /// Why ETS is about to work on devices.
    /// </summary>
    public enum IxmebexLifeCycleEventReasons
    {
        DownloadOperation,
        EditOperation
    }

    /// <summary>
    /// What ETS hands to an add-in when it starts it.
    /// </summary>
    public interface IInitializationContext
    {
        XmlDocument Configuration { get; }

        XmlDocument UserConfiguration { get; }

        Project.Project Project { get; }

        IEtsResources Resources { get; }

        IHostNotification HostNotification { get; }
    }
}
