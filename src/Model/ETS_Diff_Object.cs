/*
 * Describes one row of the difference list that CheckImportDifference builds for an active
 * communication object that the import renames, retypes or removes. A row carries the object
 * number, the old and new name, and the old and new type as "DPT.DPST" text. It also holds the old
 * address, two unlink flags and a change description, all as settable properties.
 */
using Ixmebex.KnxPanel.View;

namespace Ixmebex.KnxPanel.Model
{
    public class ETS_Diff_Object
    {
        /// <summary>
        /// Sets type_of_Change to an empty string rather than null, because CheckImportDifference
        /// reads its Length to decide whether the row is kept.
        /// </summary>
        public ETS_Diff_Object(uint _key,
                            string _old_ObjectName,
                            string _old_dpst,
                            string _new_ObjectName,
                            string _new_dpst,
                            string _dp_Name,
                            bool _flag_EnableUnlinkDP,
                            bool _flag_UnlinkDP)
        {
            key = _key;
            old_ObjectName = _old_ObjectName;
            old_dpst = _old_dpst;
            new_ObjectName = _new_ObjectName;
            new_dpst = _new_dpst;
            dp_Name = _dp_Name;
            flag_EnableUnlinkDP = _flag_EnableUnlinkDP;
            flag_UnlinkDP = _flag_UnlinkDP;

            type_of_Change = "";
        }

        public ETS_Diff_Object(uint _key,
                            string _old_ObjectName,
                            string _old_dpst,
                            string _new_ObjectName,
                            string _new_dpst,
                            string _dp_Name,
                            bool _flag_EnableUnlinkDP,
                            bool _flag_UnlinkDP,
                            string _type_of_change)
        {
            key = _key;
            old_ObjectName = _old_ObjectName;
            old_dpst = _old_dpst;
            new_ObjectName = _new_ObjectName;
            new_dpst = _new_dpst;
            dp_Name = _dp_Name;
            flag_EnableUnlinkDP = _flag_EnableUnlinkDP;
            flag_UnlinkDP = _flag_UnlinkDP;

            type_of_Change = _type_of_change;
        }

        public uint key { get; set; }

        public string old_ObjectName { get; set; }

        public string old_dpst { get; set; }

        public string new_ObjectName { get; set; }

        public string new_dpst { get; set; }

        public string dp_Name { get; set; }

        /// <summary>
        /// CheckImportDifference starts rows at enable true, unlink false. It switches them to
        /// enable false, unlink true when the main type changes or the object disappears.
        /// </summary>
        public bool flag_EnableUnlinkDP { get; set; }

        public bool flag_UnlinkDP { get; set; }

        public string type_of_Change { get; set; }

    }
}
