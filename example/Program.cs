using System;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.Taf.Base;
using ABB.Robotics.Tps.HotEdit;
using ABB.Robotics.Tps.Taf;

namespace Example
{
	/// <summary>
	/// The pendant's part, and no more: its screen with a task bar button, and the site that
	/// loads TpsViewHotEdit as the pendant's framework does.
	/// </summary>
	public class Program : Form, ITafSite, ITafTPViewSite
	{
		private TpsViewHotEdit		_view			= null;
		private Button				_taskBarButton	= null;
		private TacContainerContext	_context		= new TacContainerContext();

		[STAThread]
		public static void Main()
		{
			Application.Run(new Program());
		}

		public Program()
		{
			Text = "Pendant";
			ClientSize = new Size(640, 480);
			_taskBarButton = new Button();
			_taskBarButton.Text = "HotEdit";
			_taskBarButton.SetBounds(0, 441, 160, 39);
			_taskBarButton.Click += new EventHandler(_taskBarButton_Click);
			Controls.Add(_taskBarButton);

			_view = new TpsViewHotEdit();
			((ITacSetup)_view).Install(this, null);
			Controls.Add(_view);
			((ITacActivation)_view).Activate();
		}

		/// <summary>
		/// Switches the view out, as when the user goes to another application, and back in.
		/// </summary>
		private void _taskBarButton_Click(object sender, EventArgs e)
		{
			_view.Visible = !_view.Visible;
			if (_view.Visible)
			{
				((ITacActivation)_view).Activate();
			}
			else
			{
				((ITacActivation)_view).Deactivate();
			}
		}

		public void GetContainerContext(object control, out TacContainerContext context)
		{
			context = _context;
		}

		public void SetTaskBarButtonText(ref TacContainerContext context, string text)
		{
			_taskBarButton.Text = text;
		}

		public void CloseTPAppControl(ref TacContainerContext context)
		{
			((ITacSetup)_view).Uninstall();
			_view.Dispose();
			Close();
		}
	}
}
