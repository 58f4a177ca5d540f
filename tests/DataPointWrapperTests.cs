/*
 * Checks that a datapoint type check box knows whether its type's size fits the communication
 * object. It also checks that the box reads its checked state from the object's datapoint type
 * list, writes checks and unchecks back into that list, and follows changes made to the list
 * directly.
 */
using Ixmebex.KnxPanel.ViewModel;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Project;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    /// <summary>
    /// The datapoint type check boxes that DeviceWrapper builds for the selected communication object.
    /// </summary>
    public class DataPointWrapperTests
    {
        [Fact]
        public void CheckBoxesFitTheObjectsSizeAndFollowItsTypes()
        {
            var switchType = new DatapointType(1, "1-bit", 1);
            var switchSubtype = switchType.AddSubtype(1, "switch");
            var scalingType = new DatapointType(5, "8-bit unsigned value", 8);
            var comObject = new ComObjectInstanceRef(0, "Light", switchType.ObjectSize, new ComObjectRef("Switch"));
            comObject.DatapointTypes.AddDatapointType(switchType);

            // The wrappers are built before the list changes, so the last assertion shows that
            // IsSelected reads the object's list on each call.
            var type = new DataPointWrapper(comObject, switchType);
            var subtype = new DataPointWrapper(comObject, switchSubtype);
            Assert.True(type.HasCorrectLength);
            Assert.True(subtype.HasCorrectLength);
            // The scaling type's size of 8 differs from the object size taken from the 1-bit type,
            // so this box does not fit.
            Assert.False(new DataPointWrapper(comObject, scalingType).HasCorrectLength);
            Assert.True(type.IsSelected);
            // Only the type that was added to the object's list starts checked, and its subtype
            // does not count as selected through it.
            Assert.False(subtype.IsSelected);

            subtype.IsSelected = true;
            type.IsSelected = false;
            // Checking the subtype and unchecking the type leaves exactly the subtype in the list.
            Assert.Equal(new DomObject[] { switchSubtype }, comObject.DatapointTypes);

            comObject.DatapointTypes.AddDatapointType(switchType);
            Assert.True(type.IsSelected);
        }
    }
}
