/*
 * Hosts tool buttons described by the native core through VCoreAPI. Add turns a tool index into a
 * plain button, or, when the tool has a group, a menu item under a shared drop-down button, with
 * separators placed according to the tool's flag bits. The constructor subscribes to the static
 * VToolStripRenderer.UpdateUI event, and Dispose releases it. That event drives _updateUI, which
 * calls UpdateItems when the core reports a change matching toolsUpdateFlag. UpdateItems then
 * copies the chosen sub-item's identity and image onto its group button. Mouse and drag input is
 * filtered and forwarded to Teacher.teacherGlobal, and Perform applies Teacher actions by setting
 * the cursor and its position, or by passing a reset on to the items.
 */
using System;



using System.Windows.Forms;

using System.Drawing;



using System.Runtime.InteropServices;



namespace V.Forms

{
    //////////////////////////////////////////////////////////////////////////////////////////

    //

    //												V T o o l S t r i p

    //

    //////////////////////////////////////////////////////////////////////////////////////////

    public class VToolStrip : ToolStrip, Teacher.VIPerformAction

    {

        /// <summary>
        /// Bit mask tested against core_UpdateFlag(0) in _updateUI; the items are refreshed only
        /// when the two share a bit.
        /// </summary>
        protected VCoreAPI.UpdateFlag m_toolsUpdateFlag = VCoreAPI.UpdateFlag.tools;



        public VToolStrip()

        {

            Margin = new System.Windows.Forms.Padding(1);

            Padding = new System.Windows.Forms.Padding(2);

            GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;



            // Subscribing to a static event keeps this strip reachable until Dispose(true) removes
            // the same handler again.
            VToolStripRenderer.UpdateUI += _updateUI;

            AllowDrop = true;

        }



        protected override void Dispose(bool disposing)

        {

            if (disposing == true)

            {

                VToolStripRenderer.UpdateUI -= _updateUI;

            }

            base.Dispose(disposing);

        }



        public VCoreAPI.UpdateFlag toolsUpdateFlag

        {

            get { return m_toolsUpdateFlag; }

            set { m_toolsUpdateFlag = value; }

        }



        protected override void OnPaint(PaintEventArgs e)

        {

            // The renderer is reassigned on every paint whenever it differs from the shared
            // VToolStripRenderer.toolStripRenderer, so replacing that shared instance takes effect
            // the next time the strip paints.
            if (Renderer != VToolStripRenderer.toolStripRenderer)

            {

                Renderer = VToolStripRenderer.toolStripRenderer;

            }

            base.OnPaint(e);

        }



        protected override ToolStripItem CreateDefaultItem(string text, Image image, EventHandler onClick)

        {

            // Items created through Items.Add(text, image, onClick) become a VToolStripButton with
            // both ids 0; the shortcut manager is null when the top-level control is not a
            // VShortcutManager.
            return new VToolStripButton(0, 0, text, null, null, TopLevelControl as VShortcutManager, image, onClick);

        }



        /// <summary>
        /// Depth-first search: each item is tested before its drop-down children, so the first
        /// match in display order wins, at any nesting depth. An exception is logged and null
        /// returned, the same as no match.
        /// </summary>
        protected ToolStripItem FindItemByClassID(ToolStripItemCollection items, ulong classID)

        {

            ToolStripItem item;

            try

            {

                foreach (ToolStripItem toolStatus in items)

                {

                    if (toolStatus is VIProperty && (toolStatus as VIProperty).classID == classID)

                    {

                        return toolStatus;

                    }



                    if (toolStatus is ToolStripDropDownItem && (toolStatus as ToolStripDropDownItem).DropDown != null)

                    {

                        item = FindItemByClassID((toolStatus as ToolStripDropDownItem).DropDown.Items, classID);

                        if (item != null)

                        {

                            return item;

                        }

                    }

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

            return null;

        }



        public ToolStripItem FindItemByClassID(ulong classID)

        {

            return FindItemByClassID(Items, classID);

        }



        /// <summary>
        /// Unlike FindItemByClassID, this searches only the top-level Items, which is where Add
        /// puts group buttons.
        /// </summary>
        public ToolStripItem FindItemByGroupID(ulong groupID)

        {

            try

            {

                foreach (ToolStripItem toolStatus in Items)

                {

                    if (toolStatus is VIProperty && (toolStatus as VIProperty).groupID == groupID)

                    {

                        return toolStatus;

                    }

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

            return null;

        }



        /// <summary>
        /// Looks through the drop-down of each top-level group button for a sub-item whose
        /// UpdateCheck returns true, or, when setDefault is true, for the group's default entry
        /// (classID equal to groupID). If that entry's tool flags have bit 8 set, its classID,
        /// propType, description and image are copied onto the button. When several sub-items
        /// qualify, the last one in the list wins.
        /// </summary>
        public void UpdateItems(bool setDefault)

        {

            try

            {

                // Layout stays suspended for the whole pass and is resumed in finally, so the
                // image changes cause one relayout even when an item throws.
                SuspendLayout();



                foreach (ToolStripItem oldItem in Items)

                {

                    // VSubTypesDropDownButton items are left untouched, both on the strip and
                    // inside drop-downs.
                    if (oldItem is VSubTypesDropDownButton) continue;



                    // Per-item try: a failure on one item is logged, and the loop goes on with the
                    // next item.
                    try

                    {

                        VIProperty oldToolStatus = oldItem as VIProperty;

                        if (oldToolStatus != null)

                        {

                            ToolStripDropDownItem oldDropDownItem = oldItem as ToolStripDropDownItem;

                            if (oldDropDownItem != null && oldDropDownItem.DropDown != null)

                            {

                                foreach (ToolStripItem newItem in oldDropDownItem.DropDown.Items)

                                {

                                    if (newItem is VSubTypesDropDownButton) continue;



                                    VIProperty newToolStatus = newItem as VIProperty;

                                    if (newToolStatus != null)

                                    {

                                        if (newToolStatus.UpdateCheck() || (setDefault && newToolStatus.classID == newToolStatus.groupID))

                                        {

                                            // The top byte of classID is cleared before the flag
                                            // lookup, the same as in Add.
                                            if ((VCoreAPI.tools_Flags(newToolStatus.classID & 0x00FFFFFFFFFFFFFFul) & 8) != 0)

                                            {

                                                oldToolStatus.classID = newToolStatus.classID;

                                                oldToolStatus.propType = newToolStatus.propType;

                                                oldToolStatus.description = newToolStatus.description;

                                                // Assigns the image and picks its scaling in one
                                                // step: None when an image was copied, SizeToFit
                                                // when it is null.
                                                oldItem.ImageScaling = (((oldItem.Image = newItem.Image) != null) ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit);

                                            }

                                        }

                                    }

                                }

                            }

                            // Runs after any copy above, so it sees the classID just taken from
                            // the sub-item.
                            oldToolStatus.UpdateCheck();

                        }

                    }

                    catch (Exception ex)

                    {

                        Console.Error.WriteLine(ex);

                    }

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

            finally

            {

                ResumeLayout();

            }

        }

       

        /// <summary>
        /// Right-side separators align right and may move to the overflow menu; left-side ones keep
        /// the default alignment and never overflow. Returns null only if construction throws.
        /// </summary>
        static public VToolStripSeparator NewSeparator(bool right)

        {

            try

            {

                VToolStripSeparator separator = new VToolStripSeparator();

                if (separator != null)

                {

                    if (right)

                    {

                        separator.Alignment = ToolStripItemAlignment.Right;

                        separator.Overflow = ToolStripItemOverflow.AsNeeded;

                    }

                    else

                    {

                        separator.Overflow = ToolStripItemOverflow.Never;

                    }

                    return separator;

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

            return null;

        }



        public void Add(int tool)

        {

            Add(tool, false);

        }



        /// <summary>
        /// Does nothing when the core returns no icon path for the tool, since PtrToStringAuto
        /// yields null for a null pointer. Flag bit 16 puts a separator before the tool and bit 32
        /// puts one after it. Separators inside a drop-down never align right.
        /// </summary>
        public void Add(int tool, bool right)

        {

            try

            {

                if (Marshal.PtrToStringAuto(VCoreAPI.tools_IconPath(tool)) != null)

                {

                    ulong groupID = VCoreAPI.tools_GroupID(tool);

                    ulong classID = VCoreAPI.tools_ClassID(tool);

                    int flags = VCoreAPI.tools_Flags(classID & 0x00FFFFFFFFFFFFFFul);



                    if (groupID > 0)

                    {

                        // Tools sharing a groupID collect under one drop-down button, which is
                        // created and appended on first use.
                        VToolStripDropDownButton groupDropDownButton = FindItemByGroupID(groupID) as VToolStripDropDownButton;

                        if (groupDropDownButton == null)

                        {

                            if ((groupDropDownButton = new VToolStripDropDownButton(0, groupID)) != null)

                            {

                                Items.Add(groupDropDownButton);

                            }

                        }

                        if (groupDropDownButton != null)

                        {

                            VToolStripMenuItem item = new VToolStripMenuItem(tool, TopLevelControl as VShortcutManager);



                            // Alignment and overflow are set again for every tool of the group, so
                            // the last Add for that group decides them.
                            if (right)

                            {

                                groupDropDownButton.Alignment = ToolStripItemAlignment.Right;

                                groupDropDownButton.Overflow = ToolStripItemOverflow.AsNeeded;

                            }

                            else

                            {

                                groupDropDownButton.Overflow = ToolStripItemOverflow.Never;

                            }



                            // The group's default tool gives the button its identity and image,
                            // and its separators go on the strip beside the button rather than
                            // into the drop-down.
                            if (classID == groupID)

                            {

                                // default

                                groupDropDownButton.classID = groupID;

                                groupDropDownButton.propType = VCoreAPI.tools_Type(tool);

                                groupDropDownButton.description = item.description;

                                groupDropDownButton.Image = item.Image;

                                groupDropDownButton.ImageScaling = item.ImageScaling;

                                if ((flags & 16) != 0)

                                {

                                    // Inserted at index Count - 1, ahead of the current last item,
                                    // which is the group button if it was just appended. With 5
                                    // items the separator goes to index 4 and the button moves to
                                    // 5; Math.Max keeps the index at 0 on an empty strip.
                                    Items.Insert(Math.Max(Items.Count - 1, 0), NewSeparator(right));

                                }

                                groupDropDownButton.DropDown.Items.Add(item);

                                if ((flags & 32) != 0)

                                {

                                    Items.Add(NewSeparator(right));

                                }

                            }

                            else

                            {

                                // sub items

                                if ((flags & 16) != 0)

                                {

                                    groupDropDownButton.DropDown.Items.Add(NewSeparator(false));

                                }

                                groupDropDownButton.DropDown.Items.Add(item);

                                if ((flags & 32) != 0)

                                {

                                    groupDropDownButton.DropDown.Items.Add(NewSeparator(false));

                                }

                            }

                        }

                    }

                    else

                    {

                        // just one item

                        if ((flags & 16) != 0)

                        {

                            Items.Add(NewSeparator(right));

                        }

                        // A tool without a group becomes a plain button placed directly on the
                        // strip.
                        VToolStripButton item = new VToolStripButton(tool, TopLevelControl as VShortcutManager);

                        if (item != null)

                        {

                            if (right)

                            {

                                item.Alignment = ToolStripItemAlignment.Right;

                                item.Overflow = ToolStripItemOverflow.AsNeeded;

                            }

                            else

                            {

                                item.Overflow = ToolStripItemOverflow.Never;

                            }

                            Items.Add(item);

                        }

                        if ((flags & 32) != 0)

                        {

                            Items.Add(NewSeparator(right));

                        }

                    }

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

        }



        protected override void OnItemClicked(System.Windows.Forms.ToolStripItemClickedEventArgs e)

        {

            // Clearing VCoreAPI.quickMenu and taking focus happen before the base handler raises
            // ItemClicked; OnClick below does the same for clicks on the strip itself.
            VCoreAPI.quickMenu = null;

            if (!Focused)

            {

                Focus();

            }



            base.OnItemClicked(e);

        }



        protected override void OnClick(EventArgs e)

        {

            VCoreAPI.quickMenu = null;

            if (!Focused)

            {

                Focus();

            }



            base.OnClick(e);

        }



        protected override void OnMouseMove(MouseEventArgs e)

        {

            // While the Teacher player is active, real mouse moves are dropped, and only
            // synthesized Teacher.MouseEventArgs reach Teacher.teacherGlobal and the base handler.
            if (Teacher.teacherGlobal.playerActive && (!(e is Teacher.MouseEventArgs)))

            {

                return;

            }



            Teacher.teacherGlobal.OnMouseMove(this, e);



            base.OnMouseMove(e);

        }



        protected override void OnDragOver(DragEventArgs e)

        {

            if (Teacher.teacherGlobal.playerActive && (!(e is Teacher.DragEventArgs)))

            {

                return;

            }



            try

            {

                // DragEventArgs carries screen coordinates. Teacher.teacherGlobal gets a copy with
                // client coordinates, while the base handler still receives the original
                // arguments.
                Point p = PointToClient(new Point(e.X, e.Y));

                Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, p.X, p.Y, e.AllowedEffect, e.Effect));

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }



            base.OnDragOver(e);

        }



        private void _updateUI(object sender, EventArgs e)

        {

            try

            {

                // Hidden strips, and strips whose handle is not yet created, skip the refresh.
                if ((IsHandleCreated == false) || (Visible == false))

                {

                    return;

                }



                // UpdateItems runs only when the core's update bits share a bit with
                // toolsUpdateFlag, and it runs with setDefault false, so group defaults are not
                // picked.
                if ((VCoreAPI.core_UpdateFlag(0) & (int)toolsUpdateFlag) != 0)

                {

                    UpdateItems(false);

                }

            }

            catch (Exception ex)

            {

                Console.Error.WriteLine(ex);

            }

        }



        #region VIPerform



        public void Perform(Teacher.ActionType actionType, EventArgs e)

        {

            // A reset is passed on to every top-level item that implements VIPerformAction, and
            // the cursor is restored.
            if (actionType == Teacher.ActionType.Reset)

            {

                foreach (ToolStripItem toolStatus in Items)

                {

                    if (toolStatus is Teacher.VIPerformAction)

                    {

                        (toolStatus as Teacher.VIPerformAction).Perform(actionType, e);

                    }

                }

                Cursor = Cursors.Default;

            }

            else if (e is Teacher.MouseEventArgs)

            {

                Teacher.MouseEventArgs me = e as Teacher.MouseEventArgs;

                // The cursor shows No during a DragOver action and Default otherwise. The system
                // cursor is then moved to the event point, converted from client to screen
                // coordinates.
                Cursor = (actionType == Teacher.ActionType.DragOver) ? Cursors.No : Cursors.Default;

                if (me != null) Cursor.Position = PointToScreen(new Point(me.X, me.Y));

            }

        }



        #endregion

    }

}
