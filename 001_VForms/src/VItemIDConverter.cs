/*
 * Converts between items and string IDs, and gets an item's class ID and property ID.
 */
using System;

namespace V.Forms
{
    public interface VItemIDConverter
    {
        #region VItemIDConverter
        object IDtoItem(string id);
        string ItemID(object item);
        UInt64 ClassID(object item);
        int PropID(object item);
        #endregion VItemIDConverter
    }
}
