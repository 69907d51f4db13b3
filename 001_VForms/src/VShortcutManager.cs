using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace V.Forms
{
    /// <summary>
    /// Shortcut Manager
    /// </summary>
    public class VShortcutManager : Form
    {
        /// <summary>
        /// List of registered shortcuts
        /// </summary>
        protected List<VShortcut> m_shortcuts = new List<VShortcut>();

        /// <summary>
        /// Creates a new Shortcut Manager
        /// </summary>
        public VShortcutManager()
        {
        }

        /// <summary>
        /// Deregister all shortcuts
        /// </summary>
        public void UnregisterShortcuts()
        {
            try
            {
                m_shortcuts.Clear();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Keys object from string
        /// </summary>
        /// <param name="key">String key</param>
        /// <returns>Keys object</returns>
        public static Keys KeysFromString(string key)
        {
            try
            {
                if (key != null)
                {
                    // Matching ignores case. Because Keys is a flags enum, a comma-separated list
                    // such as "Control, S" is combined into one value. A number string also
                    // parses. An unknown name throws, is logged, and gives Keys.None.
                    return (Keys)Enum.Parse(typeof(Keys), key, true);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            // Null or unparseable input yields Keys.None, which callers treat as "no shortcut".
            return Keys.None;
        }

        /// <summary>
        /// Format shortcut to string
        /// </summary>
        /// <param name="key">Keys object</param>
        /// <returns>Formated string of shortcut</returns>
        public static string FormatShortcut(Keys key)
        {
            try
            {
                if (key != Keys.None)
                {
                    string s = String.Empty;
                    // Modifiers are always listed in the order Ctrl, Shift, Alt, whatever the
                    // input order.
                    if ((key & Keys.Control) != 0)
                        s += "Ctrl+";
                    if ((key & Keys.Shift) != 0)
                        s += "Shift+";
                    if ((key & Keys.Alt) != 0)
                        s += "Alt+";
                    // Strips the modifier bits so only the key code is named below.
                    key &= Keys.KeyCode;
                    // Digit keys show as the bare digit instead of "D5". For example,
                    // Control|Shift|D5 gives "[Ctrl+Shift+5]".
                    s += (key >= Keys.D0 && key <= Keys.D9) ? (key - Keys.D0).ToString() : key.ToString();

                    return "[" + s + "]";
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            // Keys.None returns null, not an empty string.
            return null;
        }

        /// <summary>
        /// Format shortcut to string
        /// </summary>
        /// <param name="key">string key</param>
        /// <returns>Formated string of shortcut</returns>
        public static string FormatShortcut(string key)
        {
            // An invalid string goes through as Keys.None and so returns null.
            return FormatShortcut(VShortcutManager.KeysFromString(key));
        }

        /// <summary>
        /// Register a shortcut with a called object
        /// </summary>
        /// <param name="key">Key of shortcut</param>
        /// <param name="shortcut">Called class</param>
        /// <param name="data">Extra data</param>
        /// <returns>Formated string of shortcut</returns>
        public string RegisterShortcut(string key, VIShortcut shortcut, Object data)
        {
            try
            {
                if (shortcut != null)
                {
                    Keys k = VShortcutManager.KeysFromString(key);
                    if (k != Keys.None)
                    {
                        VShortcut sc = new VShortcut(k, shortcut, data);
                        // Only one entry is kept per key. A later registration of an existing
                        // combination is ignored, and the first handler and data stay in place.
                        foreach (VShortcut v2 in this.m_shortcuts)
                        {
                            if (v2.key == k)
                            {
                                sc = null;
                                break;
                            }
                        }
                        if (sc != null)
                            this.m_shortcuts.Add(sc);
                        // The formatted key is returned even when the registration was ignored as
                        // a duplicate, so callers cannot tell the two cases apart.
                        return VShortcutManager.FormatShortcut(k);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            // Null is returned for a null handler or a key that does not parse.
            return null;
        }



        /// <summary>
        /// Evaluate a shortcut
        /// </summary>
        /// <param name="key">Shortcut key</param>
        /// <returns>True if evaluated</returns>
        public bool EvalShortcut(Keys key)
        {
            try
            {
                foreach (VShortcut v in this.m_shortcuts)
                {
                    // Modifiers must match exactly: Ctrl+S does not trigger a shortcut registered
                    // as S. Only the first match is run.
                    if (v.key == key)
                    {
                        if (v.shortcut != null)
                        {
                            v.shortcut.VIEvalShortcut(v.data);
                        }
                        // A match counts as handled even when its handler is null, so the key is
                        // still reported as consumed.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception thrown by a handler is logged here, and the key is then reported as
                // not handled.
                Console.Error.WriteLine(e);
            }
            return false;
        }

        /// <summary>
        /// Shortcut container object
        /// </summary>
        public class VShortcut
        {
            /// <summary>
            /// Shortcut key
            /// </summary>
            public Keys key;
            /// <summary>
            /// Called object
            /// </summary>
            public VIShortcut shortcut;
            /// <summary>
            /// Extra data
            /// </summary>
            public Object data;

            /// <summary>
            /// Create empty object
            /// </summary>
            public VShortcut()
            {
            }
            /// <summary>
            /// Create full object
            /// </summary>
            public VShortcut(Keys k, VIShortcut s, Object d)
            {
                key = k;
                shortcut = s;
                data = d;
            }
        }
    }
}
