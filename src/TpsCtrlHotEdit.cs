using System;
using System.Windows.Forms;
using ABB.Robotics;
using ABB.Robotics.Controllers;
using ABB.Robotics.Tps.Resources;
using ABB.Robotics.Tps.Windows.Forms;

namespace ABB.Robotics.Tps.HotEdit
{
	/// <summary>
	/// The live editor of one task, hosted by TpsViewHotEdit. It follows the controller's
	/// mastership and tells the user of program changes of its task.
	/// </summary>
	public class TpsCtrlHotEdit : TpsControl
	{
		#region fields

		private Controller				_controller			= null;
		private string					_taskName			= null;
		private TpsResourceManager		_tpsRM				= null;
		private MastershipStatus		_lastMaster			= MastershipStatus.Unknown;

		#endregion

		/// <summary>
		/// The third argument selects nothing yet; it is kept for the caller.
		/// </summary>
		public TpsCtrlHotEdit(Controller controller, string taskName, bool reserved)
		{
			_controller		= controller;
			_taskName		= taskName;
			_tpsRM			= new TpsResourceManager();
			_controller.MastershipChanged += new EventHandler(_controller_MastershipChanged);
		}

		/// <summary>
		/// The mastership seen at the controller's last MastershipChanged; Unknown before the first.
		/// </summary>
		public MastershipStatus LastMaster
		{
			get { return _lastMaster; }
		}

		private void _controller_MastershipChanged(object sender, EventArgs e)
		{
			try
			{
				_lastMaster = _controller.IsMaster(MastershipResource.ControllerDomain) ? MastershipStatus.Granted : MastershipStatus.Released;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_controller_MastershipChanged", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_controller_MastershipChanged", ex);
			}
		}

		/// <summary>
		/// The program of this task changed while HotEdit was not the active view.
		/// </summary>
		public void ShowProgramChangeMessage()
		{
			ShowMessage("CTRLHE_TXT_PRGCHANGED");
		}

		/// <summary>
		/// The program of this task was changed by another client.
		/// </summary>
		public void ShowRemoteProgramChangeMessage()
		{
			ShowMessage("CTRLHE_TXT_PRGCHANGEDREMOTE");
		}

		private void ShowMessage(string key)
		{
			try
			{
				GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString(key), _taskName), _tpsRM.GetString("CTRLHE_TXT_PRGCAP"), MessageBoxIcon.Information, MessageBoxButtons.OK);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "ShowMessage", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ShowMessage", ex);
			}
		}

		/// <summary>
		/// Detaches from the controller, which the view disposes after the editor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _controller != null)
			{
				_controller.MastershipChanged -= new EventHandler(_controller_MastershipChanged);
				_controller = null;
			}
			base.Dispose(disposing);
		}
	}
}
