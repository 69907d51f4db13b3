/*
 * Shows a scrollable, owner-drawn tree in which each Node owns an ordered child list and reports
 * changes to its VTreeView, which repaints one row or recomputes the whole scroll range. Rows are
 * the depth-first sequence of nodes whose ancestors are all expanded, so a row index times
 * itemHeight plus the non-positive scrollPosition gives a node's y coordinate, and GetNodeAt,
 * GetNodePosition, HitTest and DrawNodes all walk the tree in that same order. Nodes of types
 * other than def reserve square property columns at the right edge; clicks there raise Prop*Change
 * events instead of changing the node. Mouse, keyboard and scroll input is passed to teacherGlobal
 * in content coordinates and replayed through Perform; while the player is active, only replayed
 * events get through. BeginUpdate and EndUpdate bracket bulk changes so nodes do not repaint one
 * by one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using static V.Forms.Teacher;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;

namespace V.Forms
{
	/// <summary>
	/// Owner-drawn tree control; the invisible rootNode holds the top-level rows, and selection,
	/// hover and expansion state live on the nodes themselves.
	/// </summary>
	public class VTreeView : VScrollPanel, VIPerformAction
	{
		/// <summary>
		/// Tree item that keeps its own display state; each setter skips unchanged values and, when
		/// attached to a tree view, invalidates just its own row.
		/// </summary>
		public class Node : IDisposable
		{
			/// <summary>
			/// Shared icons cut from one strip: index 0 is drawn for current, 1 for hidden, 2 for
			/// frozen, and 3 or 4 for a closed or open group.
			/// </summary>
			protected static ImageList m_nodeImages = null;
			/// <summary>
			/// Copy of icon 1 at quarter opacity, drawn when hidden is neither 0 nor 1.
			/// </summary>
			protected static Image m_hiddenImageT = null;
			/// <summary>
			/// Copy of icon 2 at quarter opacity, drawn when frozen is neither 0 nor 1.
			/// </summary>
			protected static Image m_frozenImageT = null;
			protected VTreeView m_treeView = null;
			protected VTreeView.Node m_parentNode = null;
			protected object m_value = null;
			protected object m_tag = null;
			protected string m_langID = null;
			protected bool m_expanded = false;
			protected VTreeView.NodeType m_type = NodeType.def;
			protected bool m_selected = false;
			/// <summary>
			/// Three-state value: 0 draws no icon, 1 draws the full icon, and any other value draws
			/// the translucent one.
			/// </summary>
			protected int m_hidden = 0;
			protected int m_frozen = 0;
			protected bool m_open = false;
			protected bool m_current = false;

			/// <summary>
			/// Runs once for all nodes; if anything throws, the error is written to the error
			/// stream and the later statics stay null.
			/// </summary>
			static Node()
			{
				try
				{
					Bitmap bits = Properties.Resources.tvnodetype;
					m_nodeImages = new ImageList();
					// Each image is a square as tall as the strip, so a strip 16 pixels high and
					// 80 wide would split into five 16x16 images.
					m_nodeImages.ImageSize = new Size(bits.Height, bits.Height);
					// Formats without alpha use the top-left pixel as the transparent colour key.
					if (!Image.IsAlphaPixelFormat(bits.PixelFormat))
					{
						m_nodeImages.TransparentColor = bits.GetPixel(0, 0);
					}
					m_nodeImages.Images.AddStrip(bits);
					ImageAttributes ia = new ImageAttributes();
					ColorMatrix cm = new ColorMatrix();
					// Scaling only the alpha channel to 0.25 keeps colours but draws the copies at
					// a quarter of their opacity.
					cm.Matrix33 = 0.25f;
					ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
					m_hiddenImageT = new Bitmap(m_nodeImages.Images[1].Width, m_nodeImages.Images[1].Height);
					using (Graphics g = Graphics.FromImage(m_hiddenImageT))
					{
						g.FillRectangle(Brushes.Transparent, 0, 0, m_hiddenImageT.Width, m_hiddenImageT.Height);
						g.DrawImage(m_nodeImages.Images[1], new Rectangle(0, 0, m_hiddenImageT.Width, m_hiddenImageT.Height),
							0, 0, m_hiddenImageT.Width, m_hiddenImageT.Height, GraphicsUnit.Pixel, ia);
					}
					m_frozenImageT = new Bitmap(m_nodeImages.Images[2].Width, m_nodeImages.Images[2].Height);
					using (Graphics g = Graphics.FromImage(m_frozenImageT))
					{
						g.FillRectangle(Brushes.Transparent, 0, 0, m_frozenImageT.Width, m_frozenImageT.Height);
						g.DrawImage(m_nodeImages.Images[2], new Rectangle(0, 0, m_frozenImageT.Width, m_frozenImageT.Height),
							0, 0, m_frozenImageT.Width, m_frozenImageT.Height, GraphicsUnit.Pixel, ia);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}


			/// <summary>
			/// Children in display order; the last entry is the one isLast reports and the one
			/// drawn last among its siblings.
			/// </summary>
			protected List<VTreeView.Node> m_nodes = new List<Node>();
			/// <summary>
			/// Number appended to the label when above zero; -1 means no suffix.
			/// </summary>
			protected int m_postid = -1;

			/// <summary>
			/// The node is added to the end of its parent's list before the tree update, so the
			/// recomputed scroll size already counts it when the parent is expanded; the data
			/// fields are assigned afterwards, which does not matter because Update only schedules
			/// a repaint.
			/// </summary>
			public Node(VTreeView _treeView, VTreeView.Node _parentNode, object _value, object _tag, VTreeView.NodeType _type, string _langID)
			{
				try
				{
					if ((m_parentNode = _parentNode) != null)
					{
						m_parentNode.nodes.Add(this);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				try
				{
					if ((m_treeView = _treeView) != null)
					{
						m_treeView.Update(this);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				m_value = _value;
				m_tag = _tag;
				m_type = _type;
				m_langID = _langID;
			}

			/// <summary>
			/// Detaches the node and its whole subtree, calling Update on the tree view once per
			/// disposed node unless BeginUpdate is in force.
			/// </summary>
			public void Dispose()
			{
				try
				{
					// Walks backwards because each child's Dispose removes that child from this
					// list; a forward loop would skip entries as indices shift.
					for (int i = nodes.Count - 1; i >= 0; i--)
					{
						nodes[i].Dispose();
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				try
				{
					if (m_parentNode != null)
					{
						m_parentNode.nodes.Remove(this);
					}
					m_parentNode = null;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				try
				{
					if (m_treeView != null)
					{
						m_treeView.Update(this);
					}
					m_treeView = null;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				m_value = null;
				m_tag = null;
			}

			public VTreeView.Node parentNode { get { return m_parentNode; } }

			public List<VTreeView.Node> nodes { get { return m_nodes; } }

			/// <summary>
			/// Only this node's row is repainted, because changing the label does not move other
			/// rows.
			/// </summary>
			public object value
			{
				get
				{
					return m_value;
				}
				set
				{
					try
					{
						if (object.Equals(m_value, value))
						{
							return;
						}
						m_value = value;
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public object tag
			{
				get
				{
					return m_tag;
				}
				set
				{
					try
					{
						if (object.Equals(m_tag, value))
						{
							return;
						}
						m_tag = value;
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public VTreeView.NodeType type
			{
				get
				{
					return m_type;
				}
				set
				{
					if (m_type == value)
					{
						return;
					}
					m_type = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			/// <summary>
			/// After repainting, SelectionChange is raised with the new value, so Deselect followed
			/// by Select raises one event per node whose state changes.
			/// </summary>
			public bool selected
			{
				get
				{
					return m_selected;
				}
				set
				{
					if (m_selected == value)
					{
						return;
					}
					m_selected = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
							m_treeView.OnSelectionChange(this, value);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public int hidden
			{
				get
				{
					return m_hidden;
				}
				set
				{
					if (m_hidden == value)
					{
						return;
					}
					m_hidden = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public int frozen
			{
				get
				{
					return m_frozen;
				}
				set
				{
					if (m_frozen == value)
					{
						return;
					}
					m_frozen = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public bool open
			{
				get
				{
					return m_open;
				}
				set
				{
					if (m_open == value)
					{
						return;
					}
					m_open = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public bool current
			{
				get
				{
					return m_current;
				}
				set
				{
					if (m_current == value)
					{
						return;
					}
					m_current = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			public int postid
			{
				get
				{
					return m_postid;
				}
				set
				{
					if (m_postid == value)
					{
						return;
					}
					m_postid = value;
					try
					{
						if (m_treeView != null)
						{
							m_treeView.Invalidate(this);
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
				}
			}

			/// <summary>
			/// A node with no children always reads as collapsed, and the parentless root reads as
			/// expanded whenever it has children, so top-level rows are always shown. The setter
			/// ignores the root and childless nodes; m_expanded keeps its value if the children are
			/// later removed, so a node that gets children again reappears expanded.
			/// </summary>
			public bool expanded
			{
				get
				{
					return (m_expanded || parentNode == null) && hasNodes;
				}
				set
				{
					if (expanded == value)
					{
						return;
					}
					if (parentNode != null && hasNodes)
					{
						m_expanded = value;
						if (m_treeView != null)
						{
							// Expanding or collapsing changes the row count and shifts every later
							// row, so the whole control is updated instead of one row.
							m_treeView.Update(this);
						}
					}
				}
			}

			public bool hasNodes
			{
				get
				{
					return nodes != null && nodes.Count > 0;
				}
			}

			/// <summary>
			/// Compares by reference with the parent's final child; a node without a parent always
			/// returns false.
			/// </summary>
			public bool isLast
			{
				get
				{
					try
					{
						if (parentNode != null && parentNode.hasNodes)
						{
							return parentNode.nodes[parentNode.nodes.Count - 1] == this;
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
					return false;
				}
			}

			/// <summary>
			/// Counts shown rows below this node, excluding the node itself: a root with child A
			/// (expanded, three leaf children) and collapsed child B gives (1 + 3) + (1 + 0) = 5.
			/// </summary>
			public int visibleNodesCount
			{
				get
				{
					int count = 0;
					try
					{
						if (expanded)
						{
							foreach (VTreeView.Node node in nodes)
							{
								count += 1 + node.visibleNodesCount;
							}
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
					return count;
				}
			}

			/// <summary>
			/// Starts at -1, so top-level nodes are level 0 and the root is -1; rows are indented
			/// by level times itemHeight.
			/// </summary>
			public int level
			{
				get
				{
					int count = -1;
					try
					{
						VTreeView.Node parent = this;
						while ((parent = parent.parentNode) != null)
						{
							count++;
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
					return count;
				}
			}

			/// <summary>
			/// Pixel width of the property columns: ctrl has 1 column, def 0, layer and group 3,
			/// and node 2, so with itemHeight 19 a layer reserves 57 pixels.
			/// </summary>
			public int propsWidth
			{
				get
				{
					try
					{
						if (m_treeView != null)
						{
							return (type == NodeType.ctrl ? 1 : type == NodeType.def ? 0 : type == NodeType.layer || type == NodeType.group ? 3 : 2) * m_treeView.itemHeight;
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e);
					}
					return 0;
				}
			}

			/// <summary>
			/// Checks the columns from the right edge in the same order Draw lays them out; x is in
			/// client pixels. Outside the columns it returns the label only when the label would be
			/// clipped, and null otherwise, which clears the tooltip.
			/// </summary>
			public string GetToolTip(int x)
			{
				try
				{
					if (m_treeView != null)
					{
						int w = m_treeView.DisplayRectangle.Width;
						int h = m_treeView.itemHeight;
						// Number of property columns to subtract from the label's width; layer and
						// group set it to 3 inside their if conditions even when the point lies
						// outside that column.
						int pw = 0;
						if (type != NodeType.def)
						{
							pw = type == NodeType.ctrl ? 1 : 2;
							if (x > w - h)
							{
								// A ctrl node's only column is show; every other non-def type has
								// freeze in its rightmost column.
								return Language.languageGlobal.GetExpresion(type == NodeType.ctrl ? "treeview_show" : "treeview_freeze", type == NodeType.ctrl ? "show" : "freeze");
							}
							if (type != NodeType.ctrl && x > w - h * 2)
							{
								return Language.languageGlobal.GetExpresion("treeview_hide", "hide");
							}
							if (type == NodeType.layer)
							{
								if (x > w - h * (pw = 3))
								{
									return Language.languageGlobal.GetExpresion("treeview_curlayer", "current layer");
								}
							}
							if (type == NodeType.group)
							{
								if (x > w - h * (pw = 3))
								{
									return Language.languageGlobal.GetExpresion("treeview_openclose", "open/close");
								}
							}
						}
						using (Graphics g = m_treeView.CreateGraphics())
						{
							string text = type == NodeType.group ? "{ " + ToStringTranslated() + " }" : ToStringTranslated();
							// Space for text is the row width minus indent, expander and columns:
							// with width 200, height 19, level 1 and a node-type item, 200 - (1 +
							// 1 + 2) * 19 = 124, so a label measuring 130 pixels gets a tooltip.
							return w - (level + 1 + pw) * h < (int)g.MeasureString(text, m_treeView.Font).Width ? text : null;
						}
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}

			public override string ToString()
			{
				try
				{
					if (value != null)
					{
						return value.ToString();
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return string.Empty;
			}

			/// <summary>
			/// With a language id the text is looked up by that id and the plain value; otherwise
			/// the plain value serves as both key and fallback. A char plus a string concatenates,
			/// so postid 2 appends " 2", giving for example "Layer 2".
			/// </summary>
			public virtual string ToStringTranslated()
			{
				try
				{
					if (m_langID != null)
					{
						return Language.languageGlobal.GetPropertyText(m_langID, ToString()) + (postid > 0 ? ' ' + postid.ToString() : string.Empty);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return Language.languageGlobal.GetExpresion(ToString(), ToString()) + (postid > 0 ? ' ' + postid.ToString() : string.Empty);
			}

			/// <summary>
			/// Appends a child of def type on this node's tree view and returns it, or null if
			/// construction throws; the overloads below differ only in which fields they pass on.
			/// </summary>
			public VTreeView.Node AddNode(object value)
			{
				try
				{
					return new VTreeView.Node(m_treeView, this, value, null, NodeType.def, null);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}

			public VTreeView.Node AddNode(object value, object tag)
			{
				try
				{
					return new VTreeView.Node(m_treeView, this, value, tag, NodeType.def, null);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}

			public VTreeView.Node AddNode(object value, object tag, VTreeView.NodeType type)
			{
				try
				{
					return new VTreeView.Node(m_treeView, this, value, tag, type, null);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}

			public VTreeView.Node AddNode(object value, object tag, VTreeView.NodeType type, string langID)
			{
				try
				{
					return new VTreeView.Node(m_treeView, this, value, tag, type, langID);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}

			/// <summary>
			/// Writes the fields directly instead of through the setters so the row is invalidated
			/// at most once. Selection goes through the tree's Select, whose change already
			/// invalidates the row and raises SelectionChange, so the explicit invalidate runs only
			/// when Select reports that nothing changed.
			/// </summary>
			public void SetParams(object _value, object _tag, VTreeView.NodeType _type, bool _selected, bool _current, int _hidden, int _frozen, bool _open, int _postid, string _langid)
			{
				try
				{
					bool invalidate = false;
					if (!object.Equals(m_value, _value))
					{
						m_value = _value;
						invalidate = true;
					}
					if (!object.Equals(m_tag, _tag))
					{
						m_tag = _tag;
						invalidate = true;
					}
					if (m_type != _type)
					{
						m_type = _type;
						invalidate = true;
					}
					if (m_current != _current)
					{
						m_current = _current;
						invalidate = true;
					}
					if (m_hidden != _hidden)
					{
						m_hidden = _hidden;
						invalidate = true;
					}
					if (m_frozen != _frozen)
					{
						m_frozen = _frozen;
						invalidate = true;
					}
					if (m_open != _open)
					{
						m_open = _open;
						invalidate = true;
					}
					if (m_postid != _postid)
					{
						m_postid = _postid;
						invalidate = true;
					}
					if (m_langID != _langid)
					{
						m_langID = _langid;
						invalidate = true;
					}
					if (m_treeView != null && !m_treeView.Select(this, _selected))
					{
						if (invalidate)
						{
							m_treeView.Invalidate(this);
						}
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}

			/// <summary>
			/// rc is the row already indented by DrawNodes. rc2 is the expander square inset 2
			/// pixels, rc3 the full-width highlight from x 0, and rc4 the rightmost property
			/// column, which moves one column width plus 1 to the left for each further column.
			/// With itemHeight 19 and rc (38, 57, 162, 19): rc2 is (40, 59, 15, 15), rc4 is (181,
			/// 59, 17, 15), and rc1 starts at 57 with width 143 before the columns are taken off.
			/// </summary>
			public virtual void Draw(Graphics g, Rectangle rc)
			{
				try
				{
					if (m_treeView == null)
					{
						return;
					}
					Rectangle rc1 = rc;
					Rectangle rc2 = new Rectangle(rc.X + 2, rc.Y + 2, rc.Height - 4, rc.Height - 4);
					Rectangle rc3 = new Rectangle(0, rc.Y, rc.Width + rc.X, rc.Height);
					Rectangle rc4 = new Rectangle(rc.Right - rc.Height, rc.Y + 2, rc.Height - 2, rc.Height - 4);
					bool select = selected;
					// The hovered row is drawn pushed and takes precedence over the selected look.
					if (m_treeView.hotNode == this)
					{
						VToolStripRenderer.toolStripRenderer.DrawButton(g, rc3, ButtonState.Pushed);
					}
					else if (select)
					{
						VToolStripRenderer.toolStripRenderer.DrawButton(g, rc3, ButtonState.Checked | ButtonState.Flat);
					}
					rc1.X += m_treeView.itemHeight;
					rc1.Width -= m_treeView.itemHeight;
					// Parents get a button face across their row and around the expander; a
					// childless last sibling instead gets a divider line under it.
					if (nodes.Count > 0)
					{
						if (!select && m_treeView.hotNode != this && rc.Width > 0)
						{
							VToolStripRenderer.toolStripRenderer.DrawButton(g, rc, ButtonState.Normal);
						}
						if (rc2.Width > 0 && rc2.Right < rc.Right)
						{
							VToolStripRenderer.toolStripRenderer.DrawButton(g, rc2, ButtonState.Normal);
						}
					}
					else if (!select && m_treeView.hotNode != this && rc.Width > 0 && isLast)
					{
						g.DrawLine(VToolStripRenderer.toolStripRenderer.itemDividerPen, rc.Left, rc.Bottom - 1, rc.Right - 1, rc.Bottom - 1);
					}
					if (type == NodeType.ctrl)
					{
						// A column is drawn only while it stays right of the expander, so on
						// narrow or deeply indented rows the columns vanish instead of overlapping
						// it.
						if (rc2.Right < rc4.Left)
						{
							if (current)
								g.DrawImageUnscaled(m_nodeImages.Images[0], rc4.X + 1, rc4.Y + 1);
							VToolStripRenderer.toolStripRenderer.DrawBorder3D(g, rc4, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
						}
						rc1.Width -= rc4.Width + 1;
					}
					else if (type != NodeType.def)
					{
						if (rc2.Right < rc4.Left)
						{
							if (frozen != 0)
								g.DrawImageUnscaled(frozen == 1 ? m_nodeImages.Images[2] : m_frozenImageT, rc4.X + 1, rc4.Y + 1);
							VToolStripRenderer.toolStripRenderer.DrawBorder3D(g, rc4, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
						}
						rc4.X -= rc4.Width + 1;
						if (rc2.Right < rc4.Left)
						{
							if (hidden != 0)
								g.DrawImageUnscaled(hidden == 1 ? m_nodeImages.Images[1] : m_hiddenImageT, rc4.X + 1, rc4.Y + 1);
							VToolStripRenderer.toolStripRenderer.DrawBorder3D(g, rc4, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
						}
						if (type == NodeType.layer || type == NodeType.group)
						{
							rc4.X -= rc4.Width + 1;
							if (rc2.Right < rc4.Left)
							{
								if (type == NodeType.layer)
								{
									if (current)
										g.DrawImageUnscaled(m_nodeImages.Images[0], rc4.X + 1, rc4.Y + 1);
								}
								else
								{
									g.DrawImageUnscaled(m_nodeImages.Images[open ? 4 : 3], rc4.X + 1, rc4.Y + 1);
								}
								VToolStripRenderer.toolStripRenderer.DrawBorder3D(g, rc4, Border3DStyle.SunkenOuter, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
							}
							// Removes three columns plus their 1-pixel gaps from the text area;
							// for the rc4 above that is 3 * 17 + 3 = 54 pixels.
							rc1.Width -= rc4.Width * 3 + 3;
						}
						else
						{
							rc1.Width -= rc4.Width * 2 + 2;
						}
					}
					using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						sf.Trimming = StringTrimming.EllipsisCharacter;
						// The plus or minus sign is centred in the expander square, and the label
						// is then drawn left-aligned, trimmed with an ellipsis.
						if (nodes.Count > 0 && rc2.Width > 0 && rc2.Right < rc.Right)
						{
							g.DrawString(expanded ? "-" : "+", m_treeView.Font, VToolStripRenderer.toolStripRenderer.controlTextBrush, rc2, sf);
						}
						sf.Alignment = StringAlignment.Near;
						if (rc1.Width > 0)
						{
							g.DrawString(type == NodeType.group ? "{ " + ToStringTranslated() + " }" : ToStringTranslated(), m_treeView.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc1, sf);
						}
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}

		/// <summary>
		/// Carries either a list of nodes (the selection when the clicked node was selected) or a
		/// single node, together with the requested or new boolean state.
		/// </summary>
		public class NodeChangeEventArgs : EventArgs
		{
			public List<Node> nodes;
			public Node node;
			public bool marked;
			public NodeChangeEventArgs(List<Node> ns, Node n, bool m)
			{
				nodes = ns;
				node = n;
				marked = m;
			}
		}

		/// <summary>
		/// Picks the property columns: def has none, ctrl one (show), node two (freeze, hide),
		/// group and layer three (plus open or current).
		/// </summary>
		public enum NodeType
		{
			def = 0,
			node,
			group,
			layer,
			ctrl
		}

		/// <summary>
		/// Chosen on mouse-down in multi-selection; mouse moves while captured then add, remove or
		/// replace rows across the dragged range.
		/// </summary>
		public enum SelectionMode
		{
			None = 0,
			Add,
			Remove,
			Clear
		}

		public event EventHandler<NodeChangeEventArgs> NodeDoubleClick;

		public void OnNodeDoubleClick(Node node)
		{
			try
			{
				if (NodeDoubleClick != null)
				{
					NodeDoubleClick(this, new NodeChangeEventArgs(null, node, true));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler<NodeChangeEventArgs> SelectionChange;

		/// <summary>
		/// Raised once per node whose selected flag actually changes; batches are bracketed by
		/// SelectionPreChange and SelectionPostChange.
		/// </summary>
		public void OnSelectionChange(VTreeView.Node node, bool selected)
		{
			try
			{
				if (SelectionChange != null)
				{
					SelectionChange(this, new NodeChangeEventArgs(null, node, selected));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler SelectionPreChange;

		/// <summary>
		/// Not wrapped in a try, so a handler's exception reaches the caller's own catch.
		/// </summary>
		public void OnSelectionPreChange()
		{
			if (SelectionPreChange != null)
			{
				SelectionPreChange(this, EventArgs.Empty);
			}
		}

		public event EventHandler SelectionPostChange;

		public void OnSelectionPostChange()
		{
			if (SelectionPostChange != null)
			{
				SelectionPostChange(this, EventArgs.Empty);
			}
		}

		public event EventHandler<NodeChangeEventArgs> PropFrozenChange;

		/// <summary>
		/// The tree does not change frozen itself; the state changes only if a handler calls the
		/// setter or SetParams.
		/// </summary>
		public void OnPropFrozenChange(List<Node> nodes, Node node, bool freeze)
		{
			try
			{
				if (PropFrozenChange != null)
				{
					PropFrozenChange(this, new NodeChangeEventArgs(nodes, node, freeze));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler<NodeChangeEventArgs> PropHiddenChange;

		public void OnPropHiddenChange(List<Node> nodes, Node node, bool hide)
		{
			try
			{
				if (PropHiddenChange != null)
				{
					PropHiddenChange(this, new NodeChangeEventArgs(nodes, node, hide));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler<NodeChangeEventArgs> PropOpenChange;

		public void OnPropOpenChange(List<Node> nodes, Node node, bool open)
		{
			try
			{
				if (PropOpenChange != null)
				{
					PropOpenChange(this, new NodeChangeEventArgs(nodes, node, open));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler<NodeChangeEventArgs> PropCurrentChange;

		public void OnPropCurrentChange(Node node)
		{
			try
			{
				if (PropCurrentChange != null)
				{
					PropCurrentChange(this, new NodeChangeEventArgs(null, node, true));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public event EventHandler<NodeChangeEventArgs> PropShowChange;

		public void OnPropShowChange(List<Node> nodes, Node node, bool show)
		{
			try
			{
				if (PropShowChange != null)
				{
					PropShowChange(this, new NodeChangeEventArgs(nodes, node, show));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}


		/// <summary>
		/// Invisible root; it is never drawn and its children are the top-level rows.
		/// </summary>
		protected Node m_rootNode = null;
		/// <summary>
		/// False between BeginUpdate and EndUpdate, when Update(node) and Invalidate(node) do
		/// nothing.
		/// </summary>
		protected bool m_update = true;
		/// <summary>
		/// Total content height in pixels, shown rows times itemHeight.
		/// </summary>
		protected int m_scrollSize = 0;
		protected ToolTip m_toolTip = new ToolTip();
		/// <summary>
		/// Row under the mouse or reached by the keyboard; drawn pushed and used as the anchor for
		/// drag selection.
		/// </summary>
		protected Node m_hotNode = null;
		/// <summary>
		/// Set on mouse-down when the base panel owns the press, so the following moves and
		/// mouse-up go to the base handlers.
		/// </summary>
		protected bool m_useScrollBar = false;
		/// <summary>
		/// Set when mouse-down hit a property column, so the mouse-up does not run a selection
		/// move.
		/// </summary>
		protected bool m_hitProps = false;
		/// <summary>
		/// Set by keyboard navigation so the next uncaptured mouse move does not overwrite hotNode.
		/// </summary>
		protected bool m_keyPress = false;
		protected bool m_singleSelection = true;
		protected SelectionMode m_selectionMode = SelectionMode.None;
		protected bool m_useDragDrop = false;
		/// <summary>
		/// Capture state used while replaying, where the real mouse is not captured.
		/// </summary>
		protected bool m_capture = false;
		/// <summary>
		/// True while a SelectionPreChange has been raised and its matching SelectionPostChange is
		/// still owed.
		/// </summary>
		protected bool m_selectionPreChange = false;
		protected bool m_reset = false;

		public VTreeView()
		{
			this.AllowDrop = true;
			try
			{
				// The root is bound to this view so nodes added under it report their changes
				// here.
				m_rootNode = new Node(this, null, null, null, NodeType.def, null);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Suspending updates keeps each node's disposal from recomputing the scroll range
				// and repainting.
				BeginUpdate();
				if (m_rootNode != null)
				{
					m_rootNode.Dispose();
				}
				m_rootNode = null;
				EndUpdate();
			}
			base.Dispose(disposing);
		}

		[Browsable(false)]
		public bool resetByTeacher { get { return m_reset; } set { m_reset = value; } }
		[Browsable(false)]
		public VTreeView.Node rootNode { get { return m_rootNode; } }

		/// <summary>
		/// Setting repaints the old and new hovered rows and then paints at once with
		/// Control.Update, so hover feedback does not wait for the message loop.
		/// </summary>
		[Browsable(false)]
		public VTreeView.Node hotNode
		{
			get
			{
				return m_hotNode;
			}
			set
			{
				if (m_hotNode == value)
				{
					return;
				}
				Invalidate(m_hotNode);
				Invalidate(m_hotNode = value);
				Update();
			}
		}

		/// <summary>
		/// At least 1 pixel, even for an empty tree.
		/// </summary>
		public override int scrollSize { get { return Math.Max(m_scrollSize, 1); } }

		/// <summary>
		/// Positions are zero or negative and clamp to [Height - scrollSize, 0]: with Height 100
		/// and ten 19-pixel rows the range is [-90, 0], so -120 becomes -90 and 10 becomes 0;
		/// content shorter than the control always gives 0. Setting is ignored during playback,
		/// where FormScroll in Perform sets the field directly.
		/// </summary>
		public override int scrollPosition
		{
			get
			{
				return base.scrollPosition;
			}
			set
			{
				try
				{
					if (teacherGlobal.playerActive) return;
					int pos = Math.Min(Math.Max(value, this.Height - scrollSize), 0);
					if (m_scrollPosition != pos)
					{
						m_scrollPosition = pos;
						Refresh();
						teacherGlobal.OnFormScroll(this, 0, m_scrollPosition);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
			}
		}

		/// <summary>
		/// Row height and the side length of the expander and property squares; every piece of row
		/// geometry scales with it.
		/// </summary>
		[Browsable(false)]
		public virtual int itemHeight { get { return 19; } }

		/// <summary>
		/// Collects selected nodes in depth-first order, including those under collapsed parents;
		/// returns null if the walk throws.
		/// </summary>
		[Browsable(false)]
		public List<VTreeView.Node> selection
		{
			get
			{
				try
				{
					List<VTreeView.Node> sel = new List<VTreeView.Node>();
					BuildSelection(sel, rootNode);
					return sel;
				}
				catch (Exception)
				{
				}
				return null;
			}
		}

		/// <summary>
		/// First selected node in the same depth-first order, or null.
		/// </summary>
		[Browsable(false)]
		public VTreeView.Node selectedNode
		{
			get
			{
				try
				{
					return BuildSelection(null, rootNode);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				return null;
			}
		}

		[Browsable(true)]
		public bool singleSelection { get { return m_singleSelection; } set { m_singleSelection = value; } }

		[Browsable(true)]
		public bool useDragDrop { get { return m_useDragDrop; } set { m_useDragDrop = value; } }

		/// <summary>
		/// Outside playback the getter reads Control.Capture, which Windows Forms maintains while a
		/// button is held; the setter only records m_capture for playback.
		/// </summary>
		public override bool capture { get { return teacherGlobal.playerActive ? m_capture : this.Capture; } set { m_capture = value; } }


		/// <summary>
		/// With a list, every selected node is added and every call returns null, so the whole tree
		/// is visited; with null, the first selected node is returned at once.
		/// </summary>
		protected VTreeView.Node BuildSelection(List<VTreeView.Node> selection, VTreeView.Node node)
		{
			if (node != null)
			{
				if (node.selected)
				{
					if (selection != null)
					{
						selection.Add(node);
					}
					else
					{
						return node;
					}
				}
				foreach (VTreeView.Node n in node.nodes)
				{
					VTreeView.Node a = BuildSelection(selection, n);
					if (a != null)
					{
						return a;
					}
				}
			}
			return null;
		}

		public void BeginUpdate()
		{
			m_update = false;
		}

		/// <summary>
		/// Recomputes the scroll range and repaints once for every change made while suspended.
		/// </summary>
		public void EndUpdate()
		{
			m_update = true;
			UpdateScrollSize();
			Invalidate();
		}

		/// <summary>
		/// Assigning scrollPosition to itself re-clamps it to the new range, for example after a
		/// collapse leaves the old position past the end.
		/// </summary>
		protected void UpdateScrollSize()
		{
			try
			{
				if (rootNode != null)
				{
					m_scrollSize = rootNode.visibleNodesCount * itemHeight;
				}
				scrollPosition = scrollPosition;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		/// <summary>
		/// position counts down by one per shown row and is passed by ref, so rows consumed inside
		/// an expanded subtree carry over to the later siblings. For rows A, A1, A2, B, position 3
		/// drops to 2 at A, reaches 0 after A2, and returns B.
		/// </summary>
		protected VTreeView.Node GetNodeAt(List<VTreeView.Node> nodes, ref int position)
		{
			try
			{
				if (position > -1)
				{
					foreach (VTreeView.Node node in nodes)
					{
						if (position == 0)
						{
							return node;
						}
						if ((position = position - 1) < 0)
						{
							break;
						}
						if (node.expanded)
						{
							VTreeView.Node n = GetNodeAt(node.nodes, ref position);
							if (n != null)
							{
								return n;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return null;
		}

		/// <summary>
		/// Negative positions and positions past the last row give null.
		/// </summary>
		public VTreeView.Node GetNodeAt(int position)
		{
			try
			{
				if (rootNode != null)
				{
					return GetNodeAt(rootNode.nodes, ref position);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return null;
		}

		/// <summary>
		/// Adds one per row passed before the target; returns false when the node is not reachable
		/// through expanded ancestors.
		/// </summary>
		protected bool GetNodePosition(List<VTreeView.Node> nodes, VTreeView.Node node, ref int position)
		{
			try
			{
				foreach (VTreeView.Node n in nodes)
				{
					if (n == node)
					{
						return true;
					}
					position = position + 1;
					if (n.expanded && GetNodePosition(n.nodes, node, ref position))
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return false;
		}

		/// <summary>
		/// Returns -1 for a node hidden under a collapsed ancestor or not in this tree.
		/// </summary>
		public int GetNodePosition(VTreeView.Node node)
		{
			try
			{
				if (rootNode != null)
				{
					int pos = 0;
					if (GetNodePosition(rootNode.nodes, node, ref pos))
					{
						return pos;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return -1;
		}

		/// <summary>
		/// Client-space rectangle of the row: position 4 at scrollPosition -38 gives y = 4 * 19 -
		/// 38 = 38.
		/// </summary>
		public Rectangle GetNodeBounds(VTreeView.Node node)
		{
			try
			{
				if (node != null)
					return new Rectangle(DisplayRectangle.X, GetNodePosition(node) * itemHeight + scrollPosition,
						DisplayRectangle.Width, itemHeight);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return Rectangle.Empty;
		}

		public VTreeView.Node HitTest(Point pt)
		{
			try
			{
				// Undoes the scroll offset, then divides by the row height: y 50 at scrollPosition
				// -38 gives (50 + 38) / 19 = 4.
				int pos = (pt.Y - scrollPosition) / itemHeight;
				if (pos > -1)
				{
					return GetNodeAt(pos);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return null;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			try
			{
				e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.windowBrush, DisplayRectangle);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Returns the y just below the last row handled so a parent's later siblings continue from
		/// there; rows above the view are skipped but still advance y, and the loop stops once past
		/// the bottom.
		/// </summary>
		protected int DrawNodes(Graphics g, List<VTreeView.Node> nodes, Rectangle rc)
		{
			try
			{
				foreach (VTreeView.Node node in nodes)
				{
					if (rc.Y > DisplayRectangle.Bottom)
					{
						break;
					}
					// Fills the indent strip left of the row with the divider brush unless the row
					// is hovered or selected, whose highlight covers that area.
					if (node != hotNode && !node.selected)
						g.FillRectangle(VToolStripRenderer.toolStripRenderer.itemDividerBrush, 1, rc.Y, Math.Min(rc.X, rc.Right) - 1, rc.Height);
					if (rc.Bottom > DisplayRectangle.Top)
					{
						node.Draw(g, rc);
					}
					rc.Y += itemHeight;
					if (node.expanded)
					{
						// Children are drawn one row-height further right and narrower by the same
						// amount.
						rc.Y = DrawNodes(g, node.nodes, new Rectangle(rc.X + itemHeight, rc.Y,
							rc.Width - itemHeight, rc.Height));
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return rc.Y;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			try
			{
				if (rootNode != null)
				{
					DrawNodes(e.Graphics, rootNode.nodes, new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + scrollPosition,
						DisplayRectangle.Width, itemHeight));
				}
				Rectangle rc = DisplayRectangle;
				// The border is drawn after the rows so it stays on top of them.
				e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.groupBoxBorderPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Recomputes the scroll range and repaints everything, since adding, removing or expanding
		/// a node moves all later rows.
		/// </summary>
		public void Update(VTreeView.Node node)
		{
			if (!m_update)
			{
				return;
			}
			UpdateScrollSize();
			Invalidate();
		}

		/// <summary>
		/// Repaints only the node's own row, for changes that do not move other rows.
		/// </summary>
		public void Invalidate(VTreeView.Node node)
		{
			if (!m_update)
			{
				return;
			}
			try
			{
				if (node != null)
				{
					Invalidate(GetNodeBounds(node));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		/// <summary>
		/// oldScrollY is the positive offset, kept unless the row falls outside the view. With
		/// Height 100 and height 19, row 8 at offset 0 gives max(min(0, 152), 171 - 100) = 71 so
		/// its bottom meets the bottom edge, while row 2 at offset 71 gives 38 so its top meets the
		/// top edge.
		/// </summary>
		public void ScrollTo(int node, int oldScrollY)
		{
			scrollPosition = -Math.Max(Math.Min(oldScrollY, node * itemHeight), (node + 1) * itemHeight - this.Height);
		}

		public void ScrollTo(VTreeView.Node node)
		{
			try
			{
				if (node != null)
				{
					int pos = GetNodePosition(node);
					if (pos > - 1)
					{
						ScrollTo(pos, -scrollPosition);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		/// <summary>
		/// Among the given nodes, scrolls to the one that needs the smallest change from the
		/// current offset; shortName holds that smallest distance, and -1 means no node was
		/// visible, so nothing scrolls.
		/// </summary>
		public void ScrollTo(List<VTreeView.Node> nodes)
		{
			try
			{
				int shortName = -1;
				int pos = -scrollPosition;
				int scroll = pos;
				if (nodes != null)
				{
					foreach (VTreeView.Node node in nodes)
					{
						int npos = GetNodePosition(node);
						if (npos > -1)
						{
							int nscroll = Math.Max(Math.Min(scroll, npos * itemHeight), (npos + 1) * itemHeight - this.Height);
							if (shortName < 0 || Math.Abs(nscroll - scroll) < shortName)
							{
								pos = nscroll;
								shortName = Math.Abs(nscroll - scroll);
							}
						}
					}
				}
				if (shortName > -1)
				{
					scrollPosition = -pos;
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		/// <summary>
		/// Only expands the ancestors; it does not scroll, and the root ignores the expand request.
		/// </summary>
		public void EnsureVisible(VTreeView.Node node)
		{
			try
			{
				if (node != null)
				{
					while ((node = node.parentNode) != null)
					{
						node.expanded = true;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void EnsureVisible(List<VTreeView.Node> nodes)
		{
			try
			{
				if (nodes != null)
				{
					foreach (VTreeView.Node node in nodes)
					{
						EnsureVisible(node);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void Deselect()
		{
			try
			{
				// Takes a snapshot first, so clearing flags during the loop does not disturb the
				// walk.
				List<VTreeView.Node> sel = selection;
				if (sel != null)
				{
					foreach (VTreeView.Node node in sel)
					{
						node.selected = false;
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		/// <summary>
		/// Returns true only when the flag actually changed, which SetParams and drag selection use
		/// to tell whether anything happened.
		/// </summary>
		public bool Select(VTreeView.Node node, bool bSelect)
		{
			try
			{
				if (node != null && node.selected != bSelect)
				{
					node.selected = bSelect;
					return true;
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			return false;
		}

		public void ExpandAll(VTreeView.Node node)
		{
			try
			{
				if (node != null)
				{
					node.expanded = true;
					if (node.hasNodes)
					{
						foreach (VTreeView.Node n in node.nodes)
						{
							ExpandAll(n);
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		public void CollapseAll(VTreeView.Node node)
		{
			try
			{
				if (node != null)
				{
					node.expanded = false;
					if (node.hasNodes)
					{
						foreach (VTreeView.Node n in node.nodes)
						{
							CollapseAll(n);
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// During playback only replayed events are handled, so real user clicks cannot
			// interfere.
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}
			// A press the base panel handled is not treated as a click on a row.
			if (m_useScrollBar)
			{
				return;
			}
			try
			{
				Point pt = e is Teacher.MouseEventArgs ? ((Teacher.MouseEventArgs)(object)e).Location : this.PointToClient(Cursor.Position);
				// The recorded point is in content coordinates, subtracting the non-positive
				// scroll offset.
				teacherGlobal.OnClick(this, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y - scrollPosition, 0));
				VTreeView.Node node = HitTest(pt);
				// Toggles only inside the expander square: a level-1 node toggles for 19 < x < 38.
				if (node != null && pt.X > node.level * itemHeight && pt.X < (node.level + 1) * itemHeight)
				{
					node.expanded = !node.expanded;
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
			try
			{
				Point pt = e is Teacher.MouseEventArgs ? ((Teacher.MouseEventArgs)(object)e).Location : this.PointToClient(Cursor.Position);
				teacherGlobal.OnDblClick(this, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y - scrollPosition, 0));
				VTreeView.Node node = HitTest(pt);
				if (node != null)
				{
					// Anywhere from the expander to the start of the property columns toggles
					// expansion; the double-click event is raised even when the point is in the
					// indent or a column.
					if (pt.X > node.level * itemHeight)
					{
						if (pt.X < DisplayRectangle.Right - node.propsWidth)
						{
							node.expanded = !node.expanded;
						}
					}
					OnNodeDoubleClick(node);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}
			teacherGlobal.OnMouseDown(this, WrapMouseMsg(e));
			if (!this.Focused)
			{
				this.Focus();
			}
			capture = true;
			try
			{
				// Closes a pre-change left open by an earlier press without a mouse-up, so Pre and
				// Post events stay paired.
				if (m_selectionPreChange)
				{
					OnSelectionPostChange();
				}
				m_selectionPreChange = false;
				VTreeView.Node node = HitTest(e.Location);
				// The base panel takes the press when it is on the scroll bar, below the last row
				// or left of the node's start (the expander for parents, the label for leaves); in
				// single-select mode without drag and drop it also takes presses on the label,
				// which then replace the selection at once.
				if ((m_useScrollBar =
					!(scrollBarRectangle.Left > e.X &&
					node != null &&
					e.X >= (node.level + (node.hasNodes ? 0 : 1)) * itemHeight) ||
					(!useDragDrop && singleSelection && e.X >= (node.level + 1) * itemHeight &&
					e.X <= DisplayRectangle.Right - node.propsWidth)))
				{
					base.OnMouseDown(e);
					if (!useDragDrop && singleSelection)
					{
						if (scrollBarRectangle.Left > e.X)
						{
							m_selectionPreChange = true;
							OnSelectionPreChange();
							Deselect();
							Select(node, true);
						}
					}
				}
				else if ((m_hitProps = node != null && node.propsWidth > 0 && e.X > DisplayRectangle.Right - node.propsWidth))
				{
					// Column index counted from the right edge: with Right 200 and height 19, x
					// 190 gives 0, x 170 gives 1 and x 150 gives 2.
					int p = (DisplayRectangle.Right - e.X) / itemHeight;
					if (p == 0)
					{
						if (node.type == NodeType.ctrl)
						{
							// A selected node passes the whole selection and no single node; an
							// unselected one passes only itself. The requested value is the
							// inverse of the current state.
							OnPropShowChange(node.selected ? selection : null, node.selected ? null : node, !node.current);
						}
						else
						{
							OnPropFrozenChange(node.selected ? selection : null, node.selected ? null : node, !(node.frozen == 1));
						}
					}
					if (p == 1)
					{
						OnPropHiddenChange(node.selected ? selection : null, node.selected ? null : node, !(node.hidden == 1));
					}
					if (p == 2)
					{
						if (node.type == NodeType.group)
						{
							OnPropOpenChange(node.selected ? selection : null, node.selected ? null : node, !node.open);
						}
						if (node.type == NodeType.layer)
						{
							OnPropCurrentChange(node);
						}
					}
				}
				else
				{
					m_selectionPreChange = true;
					OnSelectionPreChange();
					if (useDragDrop)
					{
						Deselect();
					}
					else
					{
						if (singleSelection)
						{
							Deselect();
							Select(node, true);
						}
						else
						{
							// None when pressing a parent's expander; Clear for a plain left
							// press; otherwise Remove when the node is already selected and Add
							// when it is not, so Ctrl or a right press can toggle rows.
							m_selectionMode = node != null && node.hasNodes && e.X < (node.level + 1) * itemHeight ? SelectionMode.None :
								(ModifierKeys & Keys.Control) == 0 && (e.Button & MouseButtons.Right) == 0 ? SelectionMode.Clear : node != null && node.selected ? SelectionMode.Remove : SelectionMode.Add;
						}
						if (!(e is Teacher.MouseEventArgs))
						{
							// Applies the first range step immediately for real presses; replayed
							// moves arrive as their own actions.
							OnMouseMove(e);
						}
					}
				}
				m_toolTip.SetToolTip(this, null);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}
			// Mouse-up always closes an open pre-change, and the flags are reset after the try so
			// they clear even if a handler throws.
			teacherGlobal.OnMouseUp(this, WrapMouseMsg(e));
			try
			{
				if (m_useScrollBar)
				{
					base.OnMouseUp(e);
				}
				else if (!m_hitProps && !(e is Teacher.MouseEventArgs))
				{
					OnMouseMove(e);
				}
				if (m_selectionPreChange)
				{
					OnSelectionPostChange();
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			m_selectionPreChange = false;
			m_useScrollBar = false;
			m_hitProps = false;
			capture = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}
			teacherGlobal.OnMouseMove(this, WrapMouseMsg(e));
			try
			{
				VTreeView.Node node = HitTest(e.Location);
				// Without capture this is hover: it updates hotNode, shows a hand cursor over an
				// expander, and sets the tooltip for the label or column.
				if (!capture)
				{
					if (!m_keyPress)
					{
						hotNode = node;
					}
					m_keyPress = false;
					if (scrollBarRectangle.Left > e.X &&
						node != null &&
						e.X >= (node.level + (node.hasNodes ? 0 : 1)) * itemHeight)
					{
						int np = node != null ? node.level : -1;
						Cursor = node.hasNodes && e.X > np * itemHeight && e.X < (np + 1) * itemHeight ? Cursors.Hand : Cursors.Default;
						if (e.X > (np + 1) * itemHeight)
						{
							string text = node.GetToolTip(e.X);
							m_toolTip.InitialDelay = 0;
							if (m_toolTip.GetToolTip(this) != text)
							{
								m_toolTip.BackColor = VToolStripRenderer.toolStripRenderer.infoBackColor;
								m_toolTip.ForeColor = VToolStripRenderer.toolStripRenderer.infoForeColor;
								m_toolTip.SetToolTip(this, text);
							}
						}
						else
						{
							m_toolTip.SetToolTip(this, null);
						}
					}
					else
					{
						base.OnMouseMove(e);
						m_toolTip.SetToolTip(this, null);
					}
				}
				else
				{
					if (m_useScrollBar)
					{
						base.OnMouseMove(e);
					}
					else if (!m_hitProps && !singleSelection && m_selectionMode != SelectionMode.None)
					{
						// Selects the rows between the anchor hotNode and the row under the mouse;
						// Clear also deselects everything outside that range and keeps the anchor
						// fixed.
						bool changed = false;
						if (node != null && hotNode != null)
						{
							int min = Math.Min(GetNodePosition(node), GetNodePosition(hotNode));
							int max = Math.Max(GetNodePosition(node), GetNodePosition(hotNode));
							if (m_selectionMode == SelectionMode.Clear)
							{
								List<VTreeView.Node> sel = selection;
								if (sel != null)
								{
									for (int i = 0; i < sel.Count; i++)
									{
										if (GetNodePosition(sel[i]) < min || GetNodePosition(sel[i]) > max)
										{
											changed |= Select(sel[i], false);
										}
									}
								}
							}
							else
							{
								// Add and Remove move the anchor to the current row; min and max
								// were taken before this, so this step still covers the rows from
								// the previous anchor.
								hotNode = node;
							}
							for (int i = min; i <= max; i++)
							{
								changed |= Select(GetNodeAt(i), m_selectionMode != SelectionMode.Remove);
							}
						}
						// Scrolls so the row under the mouse stays in view while dragging past an
						// edge.
						ScrollTo(node);
					}
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}
			teacherGlobal.OnMouseWheel(this, WrapMouseMsg(e));
			base.OnMouseWheel(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (teacherGlobal.playerActive)
				return;
			try
			{
				teacherGlobal.OnMouseLeave(this, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			base.OnMouseLeave(e);
			// Clearing hotNode removes the hover look once the pointer leaves.
			hotNode = null;
		}

		/// <summary>
		/// Claims every key, so arrows, Home, End and page keys reach OnKeyDown instead of dialog
		/// navigation.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
				return;
			teacherGlobal.OnKeyDown(this, e.KeyCode);
			try
			{
				if (!rootNode.hasNodes)
				{
					return;
				}
				// Starts from the selected node or else the hovered one; -1 when neither is shown,
				// so Down then moves to row 0.
				int position = GetNodePosition(selectedNode != null ? selectedNode : hotNode);
				int oldScrollY = -scrollPosition;
				if (e.KeyCode == Keys.Down)
				{
					position = Math.Min(Math.Max(position + 1, 0), rootNode.visibleNodesCount - 1);
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.Up)
				{
					position = Math.Min(Math.Max(position - 1, 0), rootNode.visibleNodesCount - 1);
					m_keyPress = true;
				}
				// Right expands the current row, then moves down, which lands on its first child
				// if it has one.
				if (e.KeyCode == Keys.Right)
				{
					VTreeView.Node node = GetNodeAt(position);
					if (node != null)
					{
						node.expanded = true;
					}
					position = Math.Min(Math.Max(position + 1, 0), rootNode.visibleNodesCount - 1);
					m_keyPress = true;
				}
				// Left first moves up one row and then collapses the node it lands on.
				if (e.KeyCode == Keys.Left)
				{
					position = Math.Min(Math.Max(position - 1, 0), rootNode.visibleNodesCount - 1);
					m_keyPress = true;
					VTreeView.Node node = GetNodeAt(position);
					if (node != null)
					{
						node.expanded = false;
					}
				}
				if (e.KeyCode == Keys.Home)
				{
					position = 0;
					m_keyPress = true;
				}
				if (e.KeyCode == Keys.End)
				{
					position = rootNode.visibleNodesCount - 1;
					m_keyPress = true;
				}
				if (itemHeight > 0)
				{
					if (e.KeyCode == Keys.Next)
					{
						// Page keys move by whole rows that fit the height: 100 / 19 moves 5 rows,
						// clamped to the first and last row.
						position = Math.Min(Math.Max(position + this.Height / itemHeight, 0), rootNode.visibleNodesCount - 1);
						m_keyPress = true;
					}
					if (e.KeyCode == Keys.Prior)
					{
						position = Math.Min(Math.Max(position - this.Height / itemHeight, 0), rootNode.visibleNodesCount - 1);
						m_keyPress = true;
					}
				}
				// Any navigation key replaces the selection inside one Pre/Post bracket, moves the
				// hover anchor, and scrolls the row into view from the old offset.
				if (m_keyPress)
				{
					VTreeView.Node node = GetNodeAt(position);
					OnSelectionPreChange();
					Deselect();
					Select(node, true);
					OnSelectionPostChange();
					hotNode = node;
					ScrollTo(position, oldScrollY);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
		}

		/// <summary>
		/// Moves y into content coordinates so recordings do not depend on scroll: y 10 at
		/// scrollPosition -38 becomes 48.
		/// </summary>
		protected MouseEventArgs WrapMouseMsg(MouseEventArgs e)
		{
			try
			{
				return new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y - scrollPosition, e.Delta);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			return e;
		}
		/// <summary>
		/// Reverses the wrap for the current scroll: content y 48 at scrollPosition -19 replays at
		/// client y 29.
		/// </summary>
		protected Teacher.MouseEventArgs UnWrapMouseMsg(Teacher.MouseEventArgs e)
		{
			try
			{
				if (e != null)
					return new Teacher.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + scrollPosition, e.Delta, e.ctrl, e.alt, e.shift, e.param);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			return e;
		}

		/// <summary>
		/// Replays recorded actions. Reset clears hover, capture and keyboard state, and when
		/// resetByTeacher is set it also collapses the tree and selects the first top-level node,
		/// with EndUpdate in a finally so updates resume.
		/// </summary>
		public void Perform(ActionType actionType, EventArgs e)
		{
			if (actionType == ActionType.Reset)
			{
				m_keyPress = false;
				capture = false;
				hotNode = null;
				Cursor = Cursors.Default;
				if (resetByTeacher)
				{
					try
					{
						BeginUpdate();
						Deselect();
						CollapseAll(rootNode);
						if (rootNode.hasNodes)
						{
							Select(rootNode.nodes[0], true);
						}
					}
					finally
					{
						EndUpdate();
					}
				}
			}
			else
			{
				if (e is FormEventArgs)
				{
					FormEventArgs fe = e as FormEventArgs;
					switch(actionType)
					{
						case ActionType.FormScroll:
							// The second ';'-separated field is parsed as the position and clamped
							// like the setter, whose playback guard would otherwise reject it.
							int pos = Math.Min(Math.Max(int.Parse(fe.param.Split(';')[1]), this.Height - scrollSize), 0);
							if (m_scrollPosition != pos)
							{
								m_scrollPosition = pos;
								Refresh();
							}
							break;
					}
				}

				if (e is Teacher.MouseEventArgs)
				{
					Teacher.MouseEventArgs me = UnWrapMouseMsg(e as Teacher.MouseEventArgs);
					switch (actionType)
					{
						case ActionType.MouseLeave:
							hotNode = null;
							return;
					}
					if (me != null)
					{
						// Moves the real pointer to the replayed point so code that reads
						// Cursor.Position sees the recorded location.
						Cursor.Position = this.PointToScreen(new Point(me.X, me.Y));
					}
					switch (actionType)
					{
						case ActionType.MouseDown:
							OnMouseDown(me);
							break;
						case ActionType.MouseUp:
							OnMouseUp(me);
							break;
						case ActionType.MouseMove:
							OnMouseMove(me);
							break;
						case ActionType.MouseWheel:
							OnMouseWheel(me);
							break;
						case ActionType.Click:
							OnClick(me);
							break;
						case ActionType.DblClick:
							OnDoubleClick(me);
							break;
					}
				}

				if (e is KeyEventArgs)
				{
					switch (actionType)
					{
						case ActionType.KeyDown:
							OnKeyDown(e as KeyEventArgs);
							break;
					}
				}
			}
		}
	}
}
