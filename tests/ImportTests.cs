/*
 * Feeds hand-written JSON through the import steps without any file. FileParts compresses the
 * versions, objects and function texts into the same part positions as the export file. The main
 * test runs the version check, the function text check, object decoding, communication object
 * retrieval and parameter mapping in that order, then checks the four resulting communication
 * objects and eight parameter values. The other tests expect the named error messages for
 * conflicting or foreign versions, unreadable input and a read-only project.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Project;
using Xunit;
using static Ixmebex.KnxPanel.Tests.ExportFileTests;

namespace Ixmebex.KnxPanel.Tests
{
    /// <summary>
    /// The steps of ImportConfiguration below its dialogs: the file's checks, the decoding of its
    /// communication objects and the parameter values written for them.
    /// </summary>
    public class ImportTests
    {
        private static readonly Logger Logger = new Logger("tests");

        /// <summary>
        /// The dimmer element, the thermo entry and the clock refer to items 1, 3 and 6, and empty
        /// references such as 'dim', 'mode' and item 3's command give no object, so objects 1, 2, 5
        /// and 7 come out.
        /// </summary>
        private const string Objects = @"{
            'elements': { 'objects_list': {
                'e1': { '@class': 'psoe_dimmer', 'function_map': { 'switch': '1', 'value': '2', 'dim': '' } },
                'e2': { '@class': 'psoe_thermo_logic', 'function_map': { }, 'thermo_id': 't1' } } },
            'thermo': { 'objects_list': {
                't1': { 'thermo': { 'idactual': '3', 'items': { 'setpoint': '4', 'mode': '' }, 'win_enable': true }, 'id_win': '5' } } },
            'clock': { 'id_time': '6' },
            'items': { 'objects_list': {
                '1': { 'name': 'Light', 'command': '1', 'status': '2', 'flags': 1580, 'type': 'dpt_1', 'typeformat': '1' },
                '3': { 'name': 'Temperature', 'command': '', 'status': '5', 'flags': 0, 'type': 'dpt_9', 'typeformat': '1' },
                '6': { 'name': 'SYSTEM time', 'command': '7', 'flags': 4, 'type': 'dtp_10', 'typeformat': '' } } } }";

        /// <summary>
        /// The system section's key joins the clock's path with a dot, and its command text reaches
        /// the time object as 'Time' in the assertion below.
        /// </summary>
        private const string FunctionTexts = @"{
            'de': { 'psoe_dimmer': { 'switch': { 'command': 'Schalten', 'status': 'Status' } } },
            'en': {
                'psoe_dimmer': { 'switch': { 'command': 'Switch', 'status': 'Switch status' } },
                'psoe_thermo_logic': { 'idactual': { 'status': 'Actual temperature' } },
                'system': { 'clock.id_time': { 'command': 'Time' } } } }";

        /// <summary>
        /// Parts 2 to 4 are empty arrays, so only the versions at 0, the objects at 1 and the
        /// function texts at 5 carry data, and there is no extension info part.
        /// </summary>
        private static List<byte[]> FileParts(string objects, string functionTexts = "{}", string versions = "{}")
        {
            return new List<byte[]> { Zlib(versions), Zlib(objects), new byte[0], new byte[0], new byte[0], Zlib(functionTexts) };
        }

        [Fact]
        public void ImportedObjectsGiveTheCommunicationObjectsAndTheirParameterValues()
        {
            var parts = FileParts(Objects, FunctionTexts, "{ 'ixmebex': { 'major': '0', 'minor': '3', 'revision': '7' } }");
            var fileVersion = new Vision_Version().CheckVersion(parts, Logger);
            var texts = new Vision_FunctionTextInfo();
            Assert.Equal(5, texts.CheckFunctionTextInfo(parts, "en", Logger));

            var items = new Vision_ObjectItems().DecodeObjectItems(parts, texts, Logger);
            var comObjects = ComObjectsToRelease.Retrieve(items, "en", Logger, default, null);
            var parameters = ComObjectsToRelease.GetParameterIdToValue(comObjects,
                new Dictionary<string, uint> { { "DPT-1", 1 }, { "DPT-9", 16 }, { "dpt-10", 24 } });

            // For file version 0.3.7 the expected packed value is (3 << 6) | 7 = 199, with the
            // revision in the six lowest bits and the minor above them.
            Assert.Equal((3 << 6) | 7, new Vision_Version().Convert2UShort(fileVersion));
            // Items are indexed by their id, and item 3 takes its class from element e2 through
            // thermo_id t1 and its function key from the thermo field that names it.
            Assert.Equal("psoe_thermo_logic", items[3].Class);
            Assert.Equal("idactual", items[3].FunctionKey);
            Assert.Equal(new[]
                {
                    "1 Light 1.1 CW Switch",
                    "2 Light Status 1.1 CTR Switch status",
                    "5 Temperature Status 9.1 CTUW Actual temperature",
                    "7 SYSTEM time 10. C Time"
                },
                comObjects.OrderBy(c => c.Key).Select(c => $"{c.Key} {c.Value.Name} {c.Value.DptNumber}.{c.Value.DpstNumber} {c.Value.Flags} {c.Value.FunctionText}"));
            // In the expected map, object n gets key 14 + 2n with the mapped value and key 15 + 2n
            // with the main type number; for example, object 5 gives P-24 = 16 and P-25 = 9.
            Assert.Equal(new Dictionary<string, uint>
                {
                    { "P-16_R-16", 1 }, { "P-17_R-17", 1 }, { "P-18_R-18", 1 }, { "P-19_R-19", 1 },
                    { "P-24_R-24", 16 }, { "P-25_R-25", 9 }, { "P-28_R-28", 24 }, { "P-29_R-29", 10 }
                },
                parameters);
        }

        [Fact]
        public void CheckVersionRejectsTwoVersionsAndAnotherMajorVersion()
        {
            // Two version sections in one file fail as an invalid version.
            var twoVersions = FileParts("{}", versions: "{ 'ixmebex': { 'major': '0' }, 'device': { 'major': '0' } }");
            // A major of 1 fails as a different major version, while major 0 passes in the main
            // test.
            var otherMajor = FileParts("{}", versions: "{ 'configurator': { 'major': '1', 'minor': '0' } }");

            Assert.Equal(Resources.ErrorMessage_InvalidVisionVersion,
                Assert.ThrowsAny<Exception>(() => new Vision_Version().CheckVersion(twoVersions, Logger)).Message);
            Assert.Equal(Resources.ErrorMessage_DifferentMajorVersion,
                Assert.ThrowsAny<Exception>(() => new Vision_Version().CheckVersion(otherMajor, Logger)).Message);
        }

        [Fact]
        public void ObjectsAndFunctionTextsThatDoNotReadAreInvalid()
        {
            // Pointing 'value' at item 3 makes the dimmer and the thermo entry both claim item 3,
            // which decoding must reject.
            var doubleKey = Objects.Replace("'value': '2'", "'value': '3'");
            var texts = new Vision_FunctionTextInfo();

            // The second objects text is JSON cut off after its first key.
            foreach (var parts in new[] { FileParts(doubleKey), FileParts("{ 'elements': ") })
                Assert.Equal(Resources.ErrorMessage_InvalidFormat,
                    Assert.ThrowsAny<Exception>(() => new Vision_ObjectItems().DecodeObjectItems(parts, texts, Logger)).Message);
            var notZlib = FileParts("{}");
            // Three bytes that are not zlib data replace the function texts, so they cannot be
            // decompressed.
            notZlib[5] = new byte[] { 1, 2, 3 };
            Assert.Equal(Resources.ErrorMessage_InvalidFormat,
                Assert.ThrowsAny<Exception>(() => texts.CheckFunctionTextInfo(notZlib, "en", Logger)).Message);
        }

        [Fact]
        public void ReadOnlyProjectRefusesTheImport()
        {
            // A new project is writable, so the first check returns without throwing, and setting
            // IsReadOnly makes the same call throw.
            var project = new Project("Home", new ProjectRoot(CultureInfo.GetCultureInfo("en"), new KnxMasterData()));
            Utils.CheckETSFileAccess(project, Logger);

            project.IsReadOnly = true;
            Assert.ThrowsAny<Exception>(() => Utils.CheckETSFileAccess(project, Logger));
        }
    }
}
