using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using static V.Forms.Teacher;
namespace V.Forms
{
   /// <summary>
   /// This class extends <see cref="ToolStripDropDownMenu"/> providing VStudio-like look.
   /// </summary>
   public class VToolStripDropDownMenu : ToolStripDropDownMenu
   {
      /// <summary>
      /// Previous clicked item. Used to check IPropery bit-flags.
      /// </summary>
      protected ToolStripItem lastItem = null;
      public VToolStripDropDownMenu()
      {
      }

      /// <summary>
      /// Closes the menu if mouse is not over and of ToolStripDropDown in the hierarhy chain.
      /// </summary>
      /// <param name="e">Event info</param>
      protected override void OnMouseLeave(EventArgs e)
      {
         // The base handler runs first so MouseLeave subscribers are notified even when the
         // auto-close below is skipped.
         base.OnMouseLeave(e);

         // filter events while playing...
         if (teacherGlobal.playerActive)
            return;

         // Hiding drop-downs at design time would close menus the designer is editing.
         if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            return;
         try
         {
            // check hierarchy chain (if contains MenuStrip)...
            for (ToolStrip ts = this; ts != null; )
            {
               if (ts is MenuStrip)
               {
                  // yes, it is a menustrip -> we do nothing hence menu shows what are we clicking...
                  return;
               }
               ToolStripDropDown tsd = ts as ToolStripDropDown;
               // get parent ToolStripDropDown...
               if (tsd != null && tsd.OwnerItem != null)
               {
                  // Moves one level up: the strip that hosts the item which opened this drop-down.
                  ts = tsd.OwnerItem.Owner;
               }
               else
                  break;
            }

         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }

         try
         {
            Point pointOnScreen = System.Windows.Forms.Cursor.Position;
            // Leaving into the owner item (the entry that opened this menu) or into a parent
            // drop-down is not a real exit, so the menu stays open.
            if (OwnerItem != null && OwnerItem.Owner != null)
            {
               if (OwnerItem.Bounds.Contains(OwnerItem.Owner.PointToClient(pointOnScreen)))
                  return;

               if (OwnerItem.Owner.IsDropDown)
               {
                  if (OwnerItem.Owner.ClientRectangle.Contains(OwnerItem.Owner.PointToClient(pointOnScreen)))
                     return;
               }
            }

            // check that mouse is not over of any submenu item
            foreach (ToolStripItem tsi in Items)
            {
               ToolStripDropDownItem tsdi = tsi as ToolStripDropDownItem;
               // An open child submenu sits outside this menu's bounds, so the pointer moving into
               // it also raises MouseLeave here.
               if (tsdi != null && tsdi.DropDown != null && tsdi.DropDown.Visible)
               {
                  if (tsdi.DropDown.ClientRectangle.Contains(tsdi.DropDown.PointToClient(pointOnScreen)))
                     return;
               }

               // A hosted control receives the pointer itself, which raises MouseLeave on the menu
               // while the pointer is still visually inside it.
               VToolStripControlHost tsch = tsi as VToolStripControlHost;
               if (tsch != null && tsch.Control != null)
               {
                  if (tsch.Control.ClientRectangle.Contains(tsch.Control.PointToClient(pointOnScreen)))
                     return;
               }

            }

            // hide the top-most drop-down of the chain...
            ToolStripDropDown tsdd = this;
            // Climbs while the owner is itself a drop-down, stopping at the outermost one; hiding
            // it closes every nested submenu in the chain at once. Close, not Hide: the same on .NET,
            // while Mono raises Closed (OnClosed) only for Close.
            for (; tsdd.OwnerItem != null && tsdd.OwnerItem.Owner is ToolStripDropDown && tsdd.OwnerItem.Owner.IsDropDown; tsdd = tsdd.OwnerItem.Owner as ToolStripDropDown) ;
            tsdd.Close();
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
      }
      /// <summary>
      /// Handles when one item is clicked.
      /// </summary>
      /// <param name="e">ClickedItem argument provids clicked item.</param>
      protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
      {
         // hide last quick menu (if open)...
         VCoreAPI.quickMenu = null;
         if (!Focused)
            Focus();
         // Kept so OnClosing can tell which item caused an ItemClicked close.
         lastItem = e.ClickedItem;
         base.OnItemClicked(e);
      }
      protected override void OnClick(EventArgs e)
      {
         // hide last quick menu (if open)...
         VCoreAPI.quickMenu = null;
         if (!Focused)
            Focus();
         base.OnClick(e);
      }
      /// <summary>
      /// Generates open menu event.
      /// </summary>
      /// <param name="e">Event info.</param>
      protected override void OnOpened(EventArgs e)
      {
         // Reports the opening to the tutorial recorder, keyed by the owner item.
         teacherGlobal.OnFormOpen(OwnerItem);
         base.OnOpened(e);
      }
      /// <summary>
      /// Generated closed menu event.
      /// </summary>
      /// <param name="e">Event info</param>
      protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
      {
         teacherGlobal.OnFormClose(OwnerItem);
         ReleaseKeyboard(this);
         base.OnClosed(e);
      }
      /// <summary>
      /// Mono keeps sending every key to a drop-down closed without its own dismiss (as a hover
      /// menu is), and leaves on a closed menu the focus it took (OnItemClicked): both go back to
      /// the form the menu belongs to (the main window for a menu nothing owns), so the program's
      /// shortcuts work again.
      /// </summary>
      internal static void ReleaseKeyboard(ToolStripDropDown menu)
      {
         if (Type.GetType("Mono.Runtime") == null)
            return;
         typeof(ToolStrip).GetProperty("KeyboardActive", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, false);
         ToolStrip top = menu;
         while (top is ToolStripDropDown && (top as ToolStripDropDown).OwnerItem != null) top = (top as ToolStripDropDown).OwnerItem.Owner;
         Form form = top.FindForm() ?? VCoreAPI.topControl;
         if (menu.ContainsFocus && form != null) (form.ActiveControl ?? form).Focus();
      }
      /// <summary>
      /// Prevents unwanted behaivoir. Cancels closing menu when property sheet is clicked (for instance).
      /// </summary>
      /// <param name="e"></param>
      protected override void OnClosing(ToolStripDropDownClosingEventArgs e)
      {
         try
         {
            // Only property items whose tool flags have bit 0x100 set keep the menu open after a
            // click, and only when no MenuStrip is in the owner chain.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && lastItem is VIProperty)
            {
               // The mask clears the top byte of classID and keeps the low 56 bits before the
               // flags lookup.
               int flags = VCoreAPI.tools_Flags((lastItem as VIProperty).classID & 0x00FFFFFFFFFFFFFFUL);
               if ((flags & 0x100) != 0)
               {
                  for (ToolStrip ts = this; ts != null; )
                  {
                     if (ts is MenuStrip)
                     {
                        // yes, it is a menustrip -> we do nothing hence menu shows what are we clicking...
                        base.OnClosing(e);
                        return;
                     }
                     ToolStripDropDown tsd = ts as ToolStripDropDown;
                     // get parent ToolStripDropDown...
                     if (tsd != null && tsd.OwnerItem != null)
                     {
                        ts = tsd.OwnerItem.Owner;
                     }
                     else
                        break;
                  }
                  // Cancelling here keeps the whole menu open so repeated clicks on the property
                  // do not reopen it.
                  e.Cancel = true;
               }
            }
         }
         catch (Exception ex)
         {
            Console.Error.WriteLine(ex);
         }
         // Runs on every path except the MenuStrip early return, which calls the base itself.
         base.OnClosing(e);
      }
   }
}
