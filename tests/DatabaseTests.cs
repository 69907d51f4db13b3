using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using V.Forms;
using Xunit;

namespace VCrash.Tests
{
	/// <summary>Jobs 6 (vehicle database) and 7 (gallery), each dragged onto the 3D view.</summary>
	public class DatabaseTests
	{
		static VGListView List { get { return App.Field<VGListViewControl>(App.Form, "databaseListView").list; } }
		static VCoreWnd View { get { return App.Field<VCoreWnd>(App.Form, "coreWnd"); } }

		static DragEventArgs DragArgs(IDataObject data)
		{
			Point p = View.PointToScreen(new Point(40, 30));
			return new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy);
		}

		static void Drop(IDataObject data) { App.Call(View, "OnDragDrop", DragArgs(data)); }

		static List<string> ProjectNames()
		{
			List<string> names = new List<string>();
			Stack<VTreeView.Node> open = new Stack<VTreeView.Node>(App.Field<VTreeView>(App.Form, "projectTreeView").rootNode.nodes);
			while (open.Count > 0)
			{
				VTreeView.Node n = open.Pop();
				names.Add(n.ToString());
				foreach (VTreeView.Node c in n.nodes) open.Push(c);
			}
			return names;
		}

		static bool IsMultibody(DataRowView r) { return r["category"].ToString().Trim().ToLower() == "multibody"; }

		[Fact]
		public void VehicleDraggedOntoTheViewJoinsTheProject()
		{
			App.Run(() =>
			{
				VGListView list = List;
				Assert.Equal(new[] { "model" }, list.columns.Where(c => c.visible).Select(c => c.column.ColumnName));
				Assert.Equal(new[] { "category", "manufacturer" }, list.columns.Where(c => c.group).Select(c => c.column.ColumnName));
				IEnumerable<string> categories = list.tableView.Cast<DataRowView>().Select(r => r["category"].ToString()).Distinct().OrderBy(s => s);
				Assert.Equal(categories, list.Items.Cast<object>().Select(i => App.Field<string>(i, "text")));

				DataRowView plain = list.tableView.Cast<DataRowView>().First(r => !IsMultibody(r));
				DataRowView multibody = list.tableView.Cast<DataRowView>().First(IsMultibody);
				int count = VCoreAPI.project_ElementCount();
				Drop(list.CreateDragData(plain));
				Drop(list.CreateDragData(multibody));

				Assert.Equal(count + 2, VCoreAPI.project_ElementCount());
				List<string> names = ProjectNames();
				Assert.Contains(names, n => n.StartsWith("Vehicle " + plain["id"] + " ["));
				Assert.Contains(names, n => n.StartsWith(multibody["model"] + " ["));
			});
		}

		[Fact]
		public void RowsSharingAGroupValueFoldIntoOneLine()
		{
			App.Run(() =>
			{
				VGListView list = List;
				for (int i = 0; i < list.Items.Count; i++)
					if (App.Field<DataRowView>(list.Items[i], "row") == null) list.Expand(i, true, false);
				object start = list.Items.Cast<object>().Single(i => App.Field<object>(i, "union").ToString() == "Start");
				Assert.Equal(2, App.Field<int>(start, "count"));
				int at = list.Items.IndexOf(start);
				list.Expand(at, true, false);
				DataRowView first = App.Field<DataRowView>(start, "row"), second = App.Field<DataRowView>(list.Items[at + 1], "row");
				Assert.Equal("End", App.Field<object>(list.Items[at + 1], "union").ToString());
				Assert.Equal(first["group"], second["group"]);
				Assert.NotEqual(first["model"], second["model"]);
				list.Group();
			});
		}

		[Fact]
		public void DragTextNamesTheRowAndReplayFindsItAgain()
		{
			App.Run(() =>
			{
				VGListView list = List;
				MainForm form = App.Form;
				foreach (DataRowView row in new[] { list.tableView.Cast<DataRowView>().First(r => !IsMultibody(r)), list.tableView.Cast<DataRowView>().First(IsMultibody) })
				{
					string text = form.DataRowToString(list, row.Row);
					Assert.Equal(IsMultibody(row) ? "vcrash.txtdata;" + row["category"] + ";" + row["model"] : "vcrash.txtdata;" + row["id"], text);
					Assert.Same(row.Row, form.StringToDataRow(list, text).Row);
				}
				// The multibody test ignores case and spaces; foreign or unknown texts find no row.
				DataRow odd = list.table.NewRow();
				odd["category"] = " MultiBody ";
				odd["model"] = "Cart";
				Assert.Equal("vcrash.txtdata; MultiBody ;Cart", form.DataRowToString(list, odd));
				Assert.Equal(string.Empty, form.DataRowToString(list, null));
				Assert.Null(form.StringToDataRow(list, "other;1"));
				Assert.Null(form.StringToDataRow(list, "vcrash.txtdata;no such id"));
			});
		}

		[Fact]
		public void ColumnsFormShowsAndHidesTheColumnsNotGrouped()
		{
			App.Run(() =>
			{
				VGListViewHeader header = App.Field<VGListViewControl>(App.Form, "databaseListView").header;
				App.Call(header, "_MouseDown", header, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
				VGListViewColumnsForm columnsForm = header.columnsForm;
				try
				{
					List<VCheckedListBox.Item> items = App.Field<List<VCheckedListBox.Item>>(columnsForm.listBox, "m_items");
					Assert.Equal(new[] { "id", "model", "group" }, items.Select(i => i.ToString()));
					VGListView.VGListViewColumn id = List.columns.Single(c => c.column.ColumnName == "id");
					MouseEventArgs onIdBox = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
					App.Call(columnsForm.listBox, "OnMouseDown", onIdBox);
					Assert.True(id.visible);
					Assert.True(id.bounds.Width > 0);
					App.Call(columnsForm.listBox, "OnMouseDown", onIdBox);
					Assert.False(id.visible);
				}
				finally { columnsForm.Close(); }
			});
		}

		[Fact]
		public void DropsTheViewOrTheEngineRefuseAddNothing()
		{
			App.Run(() =>
			{
				// Without the drop store the list's drag data holds only the row, which the view refuses.
				VGListView list = List;
				list.dropDataStore = null;
				DragEventArgs enter = DragArgs(list.CreateDragData(list.tableView[0]));
				list.dropDataStore = App.Form;
				App.Call(View, "OnDragEnter", enter);
				Assert.Equal(DragDropEffects.None, enter.Effect);

				// An empty file name reaches the engine, which refuses it and says so in the status bar.
				int count = VCoreAPI.project_ElementCount();
				Drop(new DataObject(DataFormats.FileDrop, new[] { string.Empty }));
				Assert.Equal(count, VCoreAPI.project_ElementCount());
				Assert.Equal(Language.languageGlobal.GetFormat("dd_refused", "Nothing to drop"), App.Field<Label>(App.Form, "statusBar").Text);
			});
		}

		[Fact]
		public void MissingDatabaseFileLeavesTheListAsItWas()
		{
			App.Run(() =>
			{
				string path = Config.configGlobal.BuildPath(@"data\vehicles.vcd", false);
				int rows = List.tableView.Count;
				File.Move(path, path + ".away");
				try { App.Call(App.Form, "BuildVehicleDatabase"); }
				finally { File.Move(path + ".away", path); }
				Assert.Equal(rows, List.tableView.Count);
			});
		}

		[Fact]
		public void GalleryFolderShowsItsPicturesAndDropsTheModelFile()
		{
			App.Run(() =>
			{
				VTreeView tree = App.Field<VTreeView>(App.Form, "galleryTreeView");
				string shapes = Config.configGlobal.shapesPath;
				Assert.Equal(Directory.GetDirectories(shapes).Select(d => Path.GetFileName(d).ToLower()).OrderBy(s => s), tree.rootNode.nodes.Select(n => n.ToString()).OrderBy(s => s));
				VTreeView.Node barriers = tree.rootNode.nodes.Single(n => n.ToString() == "barriers");
				tree.Deselect();
				tree.Select(barriers, true);

				VImageList gallery = App.Field<VImageList>(App.Form, "galleryImageList");
				Assert.Equal(barriers.tag, gallery.path);
				List<VImageList.ImageInfo> pictures = App.Field<List<VImageList.ImageInfo>>(gallery, "m_imageList");
				Assert.Equal(new[] { "cone.png", "guardrail.png" }, pictures.Select(p => Path.GetFileName(p.path)));
				Assert.Equal(Path.ChangeExtension(pictures[1].path, "vcm"), pictures[1].dragDropPath);
				Assert.Equal(pictures[0].path, pictures[0].dragDropPath);

				int count = VCoreAPI.project_ElementCount();
				foreach (VImageList.ImageInfo picture in pictures)
					Drop(new DataObject(DataFormats.FileDrop, new[] { picture.dragDropPath }));
				Assert.Equal(count + 2, VCoreAPI.project_ElementCount());
				Assert.Contains("guardrail", ProjectNames());
				Assert.Contains("cone", ProjectNames());
			});
		}

		[Fact]
		public void ConvertPathPrefersTheModelFilesInTheirOrder()
		{
			App.Run(() =>
			{
				string dir = Path.Combine(Path.GetTempPath(), "h8gallery");
				Directory.CreateDirectory(dir);
				string image = Path.Combine(dir, "wall.png");
				try
				{
					File.WriteAllText(image, "");
					Assert.Equal(image, App.Form.ConvertPath(image));
					foreach (string ext in new[] { "vc3", "inc", "mbdef", "vcm" })
					{
						File.WriteAllText(Path.ChangeExtension(image, ext), "");
						Assert.Equal(Path.ChangeExtension(image, ext), App.Form.ConvertPath(image));
					}
				}
				finally { Directory.Delete(dir, true); }
			});
		}
	}
}
