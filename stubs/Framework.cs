// Stand-in for the teach pendant's application framework: the types a view is built from, its
// controls, texts and images, and the interfaces between the framework and a view.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ABB.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// The base of the pendant's views and controls.
	/// </summary>
	public class TpsControl : UserControl
	{
	}

	public class ListViewItem : System.Windows.Forms.ListViewItem
	{
	}

	/// <summary>
	/// A list whose selection goes by the items' own Selected flags, so that it holds before the
	/// list has a window.
	/// </summary>
	public class ListView : System.Windows.Forms.ListView
	{
		public int SelectedIndex
		{
			get
			{
				System.Windows.Forms.ListViewItem item = SelectedItem;
				return item == null ? -1 : item.Index;
			}
			set
			{
				foreach (System.Windows.Forms.ListViewItem item in Items)
				{
					item.Selected = item.Index == value;
				}
			}
		}

		public System.Windows.Forms.ListViewItem SelectedItem
		{
			get { return Items.Cast<System.Windows.Forms.ListViewItem>().FirstOrDefault(i => i.Selected); }
		}

		/// <summary>
		/// Raised once the click that caused it has been handled: a handler may dispose the list.
		/// </summary>
		protected override void OnItemActivate(EventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate { base.OnItemActivate(e); }));
		}
	}

	public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

	public class MessageBoxEventArgs : EventArgs
	{
		public MessageBoxEventArgs(DialogResult result)
		{
			DialogResult = result;
		}

		public DialogResult DialogResult { get; private set; }
	}

	/// <summary>
	/// The pendant's message box: it does not block, and calls the handler when it is closed.
	/// </summary>
	public static class GTPUMessageBox
	{
		public static void Show(Control owner, MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
		{
			Form box = new Form();
			box.Text = caption;
			box.TopMost = true;
			box.ClientSize = new Size(400, 120);
			Label label = new Label();
			label.Text = text;
			label.SetBounds(10, 10, 380, 60);
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(160, 80, 80, 30);
			ok.Click += new EventHandler(delegate { box.Close(); });
			box.Controls.Add(label);
			box.Controls.Add(ok);
			box.FormClosed += new FormClosedEventHandler(delegate { handler?.Invoke(owner, new MessageBoxEventArgs(DialogResult.OK)); });
			box.Show();
		}
	}
}

namespace ABB.Robotics.Tps.Controls
{
	public class CommandBar : Panel
	{
	}
}

namespace ABB.Robotics.Tps.Resources
{
	/// <summary>
	/// Texts from texts.txt (KEY=text lines) and images by file name, both in the program's folder.
	/// </summary>
	public class TpsResourceManager
	{
		private static readonly string _folder = AppDomain.CurrentDomain.BaseDirectory;
		private static Dictionary<string, string> _texts = null;

		public string GetString(string key)
		{
			if (_texts == null)
			{
				_texts = File.ReadAllLines(Path.Combine(_folder, "texts.txt")).Select(l => l.Split(new char[] { '=' }, 2))
					.Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
			}
			return _texts[key];
		}

		public Image GetImage(string name)
		{
			return Image.FromFile(Path.Combine(_folder, name));
		}
	}

	public static class TpsFont
	{
		/// <summary>
		/// 10 pixels high, so that it fits the pendant's 16-pixel labels.
		/// </summary>
		public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold, GraphicsUnit.Pixel);
	}
}

namespace ABB.Robotics.Tps.Taf
{
	/// <summary>
	/// The handle by which the framework knows a view.
	/// </summary>
	public class TacContainerContext
	{
	}

	public interface ITafSite
	{
		void GetContainerContext(object control, out TacContainerContext context);
		void CloseTPAppControl(ref TacContainerContext context);
	}

	public interface ITafTPViewSite
	{
		void SetTaskBarButtonText(ref TacContainerContext context, string text);
	}
}

namespace ABB.Robotics.Taf.Base
{
	public enum TacContainerType { Panel }

	public enum TacStartPanelItemTag { None }

	public interface ITacSetup
	{
		bool Install(object tafSite, object initData);
		void Uninstall();
	}

	public interface ITacActivation
	{
		void Activate();
		void Deactivate();
	}

	/// <summary>
	/// How the framework hosts a view: its container, title key and image.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacAttribute : Attribute
	{
		public TacAttribute(TacContainerType type, string titleKey, string image)
		{
		}
	}

	/// <summary>
	/// The view's entry on the start panel: title key, assembly and class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TacStartPanelInfo : Attribute
	{
		public TacStartPanelInfo(string titleKey, string assembly, string type)
		{
		}

		public string ImagePath { get; set; }
		public TacStartPanelItemTag ItemTag { get; set; }
	}
}

namespace ABB.Robotics.WinCore.TPAppFwk.Base
{
	public interface ITpsViewSetup
	{
		bool Install(object sender, object data);
		void Uninstall();
	}
}
