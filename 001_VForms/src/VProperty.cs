/*
 * Interfaces that tie UI items to property values held elsewhere. VIProperty identifies an item by
 * class, group and property IDs, and VIShortcut lets a registered shortcut trigger an item.
 * VIPropertyWraper reads and writes typed values and their editing attributes, each addressed by a
 * class ID plus an int id.
 */
using System;

namespace V.Forms
{
    #region VIProperty
    /// <summary>
    /// VToolStripMenuItem implements this with propID fixed at 0 and UpdateCheck setting Checked
    /// from the tool's state.
    /// </summary>
    public interface VIProperty
    {
        UInt64 classID { get; set; }
		UInt64 groupID { get; set; }
		int propID { get; set; }
		int propType { get; set; }
        bool Checked { get; set; }
        string description { get; set; }
        void UpdateValue();
        bool UpdateCheck();
    }
    #endregion VIProperty

    #region VIShortcut
    /// <summary>
    /// VToolStripMenuItem passes itself to VShortcutManager.RegisterShortcut and answers
    /// VIEvalShortcut by clicking itself.
    /// </summary>
    public interface VIShortcut
    {
        void VIEvalShortcut(object data);
    }
    #endregion VIShortcut

    #region VIPropertyWraper
    public interface VIPropertyWraper
    {
        #region base
        int mode { get; }
        int CtrlUpdate(UInt64 cid, int id); 
        #endregion base

        #region attributes
        bool FileTypes(UInt64 cid, int id, out string types);
        bool SliderRealParams(UInt64 cid, int id, out double min, out double max, out double step);
        bool SliderIntParams(UInt64 cid, int id, out int min, out int max, out int step);
        int ChoiceCount(UInt64 cid, int id);
        bool ChoiceIntParams(UInt64 cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out int v);
        bool ChoiceRealParams(UInt64 cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out double v);
        bool ChoiceStringParams(UInt64 cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out string v);
        int ListCount(UInt64 cid, int id);
        bool ListParams(UInt64 cid, int id, int i, out string icon, out string name, out string langID, out int postID, out bool selected);
        void ListSelect(UInt64 cid, int id, int i, bool selected);
        #endregion attributes

        #region value
        bool GetValueInt(UInt64 cid, int id, out int value);
        bool SetValueInt(UInt64 cid, int id, int value);
        bool GetValueReal(UInt64 cid, int id, out double value);
        bool SetValueReal(UInt64 cid, int id, double value);
        bool GetValueVector4(UInt64 cid, int id, out double x, out double y, out double z, out double w);
        bool SetValueVector4(UInt64 cid, int id, double x, double y, double z, double w);
        /// <summary>
        /// VCheckButtonControl calls SetValueBool and then GetValueBool, so the value it shows is
        /// the one the store returns, not necessarily the one written.
        /// </summary>
        bool GetValueBool(UInt64 cid, int id, out bool value);
        bool SetValueBool(UInt64 cid, int id, bool value);
        bool GetValueString(UInt64 cid, int id, out string value);
        bool SetValueString(UInt64 cid, int id, string value);
        UInt64 GetController(UInt64 cid, int id);
        bool SetController(UInt64 cid, int id, UInt64 cidCtrl);
        UInt64 NextController(UInt64 cid, int id, UInt64 cidPrevCtrl);
        bool EditController(UInt64 cid, int id);
        bool EditableController(UInt64 cid, int id); 
        #endregion value
    }
    #endregion VIPropertyWraper
}
