/*
 * Presents a teach pendant panel that lists the controller's motion tasks and, once one is picked,
 * replaces that list with a TpsCtrlHotEdit control for the chosen task. The constructor reads the
 * tasks through Rapid and fills the list. With exactly one motion task it opens that task at once;
 * with none it shows a message whose OK button closes the panel. Choosing a task goes through
 * SetTask, which keeps a single Task object subscribed to ProgramChange. The change handler and
 * the Activate/Deactivate callbacks share _programChanged and _hotEditActiveApp, so a change seen
 * while the panel is inactive is reported on the next activation.
 */
using System;
using System.Drawing;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel; //for the Component classes
using System.Runtime.InteropServices;
using ABB.Robotics;
using ABB.Robotics.Controllers;

using ABB.Robotics.Tps;
using ABB.Robotics.Tps.Controls;
using ABB.Robotics.Tps.Taf;
using ABB.Robotics.Tps.Resources;
using ABB.Robotics.Tps.Windows.Forms;

using ABB.Robotics.Dcl.Rapid;
using ABB.Robotics.Dcl;
using ABB.Robotics.WinCore.TPAppFwk.Base;
using ABB.Robotics.Taf.Base;

namespace ABB.Robotics.Tps.HotEdit
{
	/// <summary>
	/// Definition of the TPInfo class.
	/// </summary>
	[TacAttribute(TacContainerType.Panel, "VIEWHE_TXT_TITLE", "HotEdit32.png")]
	[TacStartPanelInfo("VIEWHE_TXT_TITLE", "TpsViewHotEdit.dll", "ABB.Robotics.Tps.HotEdit.TpsViewHotEdit", ImagePath = "HotEdit32.png", 
		 ItemTag = TacStartPanelItemTag.None)]

	public class TpsViewHotEdit : TpsControl, ITpsViewSetup, ITacSetup, ITacActivation
	{
		#region fields

		//TAF interface	
		private ITafSite		 		_tafSite			= null;
		/// <summary>
		/// Set only when the site also implements ITafTPViewSite; it is needed only to set the
		/// taskbar button text.
		/// </summary>
		private ITafTPViewSite			_tafViewSite		= null;
		private TacContainerContext		_viewContext		= null;

		private TpsResourceManager		_tpsRM 				= null;

		private Controller				_controller 		= null;
		private ABB.Robotics.Dcl.Rapid.Task _theTask 		= null;		//the task selected by the user
		private TpsCtrlHotEdit			_ctrlHotEdit		= null;
		private ABB.Robotics.Tps.Windows.Forms.ListView _taskList	= null;
		private CommandBar				_cmdBar				= null;
		private System.Windows.Forms.PictureBox _icon		= null;

		private System.Windows.Forms.Label _titleLabel		= null;
		private System.Windows.Forms.Label _taskQuestionLabel	= null;

		/// <summary>
		/// Set by the ProgramChange handler while the panel is inactive, and cleared once Activate
		/// has reported it.
		/// </summary>
		private bool					_programChanged		= false;
		/// <summary>
		/// True between Activate and Deactivate; it decides whether a program change is shown now
		/// or deferred.
		/// </summary>
		private bool					_hotEditActiveApp	= false;

		/// <summary>
		/// Icon bounds captured when the icon is created; OnPaint draws the image into this
		/// rectangle.
		/// </summary>
		private Rectangle				_rectIcon;
		/// <summary>
		/// The magenta colour key makes magenta pixels transparent when OnPaint draws the icon.
		/// </summary>
		private System.Drawing.Imaging.ImageAttributes _imageAttr;

		#endregion

		#region TAF callbacks

		/// <summary>
		/// Installation of this View. This is the TAF callback, the first function
		/// called when the panel is loaded. In this function the panel may store information 
		/// about it's environment, store the site pointer or perform other initializations.
		/// </summary>
		/// <param name="tafSite">TAF site may be TafSite or TafTPViewSite .</param>
		/// <param name="initData">Initialization data (configuration data), may be null</param>
		/// <returns>True = the panel has been installed</returns>
		bool ITacSetup.Install(object tafSite, object initData)
		{
			bool retVal = false;
			try
			{
				// The as-casts yield null instead of throwing when the site lacks an interface, so
				// either field may stay null.
				_tafSite		= tafSite as		ITafSite;
				_tafViewSite 	= tafSite as		ITafTPViewSite;

				if (_tafSite != null)
				{
					// The context is fetched only through ITafSite; _closeHotEdit and the taskbar
					// text both rely on it.
					_tafSite.GetContainerContext(this, out _viewContext);
				}
				retVal = true; 
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "ITacSetup.Install", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ITacSetup.Install", ex);
			}
			return retVal;
		}

		void ITacSetup.Uninstall()
		{
			_tafSite		= null;
			_tafViewSite	= null;
		}
		void ITacActivation.Activate()
		{
			try
			{
				_hotEditActiveApp = true;
				// A change deferred while inactive is shown once, and then the flag is cleared.
				if (_ctrlHotEdit!=null && _programChanged)
				{
					_ctrlHotEdit.ShowProgramChangeMessage();
					_programChanged = false;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "ITacActivation.Activate", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "ITacActivation.Activate", ex);
			}
		}

		void ITacActivation.Deactivate()
		{
			// Clearing the flag here means only changes that arrive after deactivation are
			// reported on the next Activate.
			_hotEditActiveApp = false;
			_programChanged = false;
		}

		#endregion

		#region controls

		/// <summary>
		/// specialized constructor 
		/// </summary>
		public TpsViewHotEdit()
		{
			_imageAttr = new System.Drawing.Imaging.ImageAttributes();
			_imageAttr.SetColorKey(System.Drawing.Color.Magenta,System.Drawing.Color.Magenta);

			// create local objects
			InitializeComponent();
		}

		/// <summary>
		/// Builds the title, question label, icon, task list and command bar. Only tasks whose
		/// Motion is true are listed, and a task without a program shows a placeholder text. Each
		/// temporary Task is disposed after it is read. Example: with one motion task, taskCnt is
		/// 1, so row 0 is selected and the activate handler runs directly. With zero, a message box
		/// is shown whose OK button calls _closeHotEdit.
		/// </summary>
		private void InitializeComponent()
		{
			try
			{
				int taskCnt	= 0;	
				_theTask		= null;
				_ctrlHotEdit	= 	null;

				_controller		=	new Controller();
				_tpsRM			=	new TpsResourceManager();

				TaskInfo[] tasks = new TaskInfo[0];
				using ( ABB.Robotics.Dcl.Rapid.Rapid rapid = new ABB.Robotics.Dcl.Rapid.Rapid() )
				{
					tasks = rapid.Tasks;
				}

				this.Text = "TpsViewHotEdit";								// TPAppFwk
				this.ClientSize = new Size(639, 441);						// TPAppFwk

				Left = 1;
			
				_titleLabel					=	new System.Windows.Forms.Label();
				_titleLabel.Location		= 	new Point(27,3);
				_titleLabel.ClientSize		= 	new Size(600,16);
				_titleLabel.Font			=	TpsFont.Font10b;
				_titleLabel.Text 			=   _tpsRM.GetString("VIEWHE_TXT_TITLE");
			
				Controls.Add(_titleLabel);
			
				_taskQuestionLabel			=	new System.Windows.Forms.Label();
				_taskQuestionLabel.Location	= 	new Point(10,35);
				_taskQuestionLabel.ClientSize	= 	new Size(600,16);
				_taskQuestionLabel.Font		=	TpsFont.Font10b;
				_taskQuestionLabel.Text 	=   _tpsRM.GetString("VIEWHE_TXT_TASKQ");

				Controls.Add(_taskQuestionLabel);

				_icon						=	new System.Windows.Forms.PictureBox();
				_icon.Location				=	new Point(4,3);
				_icon.Size					=	new Size(16,16);
				_icon.SizeMode				=	PictureBoxSizeMode.StretchImage;
				_icon.Image					= _tpsRM.GetImage("HotEdit32.png");
			
				_rectIcon					= new Rectangle(_icon.Location.X,_icon.Location.Y,_icon.Width,_icon.Height);						

				_taskList					=	new ABB.Robotics.Tps.Windows.Forms.ListView();	
				_taskList.Location			= 	new Point(0,55);
				_taskList.ClientSize		= 	new Size(639,292);
				_taskList.View				= System.Windows.Forms.View.Details;
				_taskList.ItemActivate		+= 	new EventHandler(_taskList_ItemActivate);
			
				_taskList.Columns.Add(_tpsRM.GetString("VIEWHE_TXT_COLTASK"),	235, 				HorizontalAlignment.Left);
				_taskList.Columns.Add(_tpsRM.GetString("VIEWHE_TXT_COLPRG"),	235, 				HorizontalAlignment.Left);
				_taskList.Columns.Add(_tpsRM.GetString("VIEWHE_TXT_COLTYPE"),   168, 				HorizontalAlignment.Left);				

				ABB.Robotics.Dcl.Rapid.Task tempTask;
				ABB.Robotics.Tps.Windows.Forms.ListViewItem item;

				foreach (TaskInfo taskInfo in tasks)
				{
					tempTask = new ABB.Robotics.Dcl.Rapid.Task(taskInfo);
					if (tempTask.Motion)
					{
						item	   = new ABB.Robotics.Tps.Windows.Forms.ListViewItem();
						item.Text  =   taskInfo.Name;
						if (tempTask.ProgramName.Length != 0)
							item.SubItems.Add(tempTask.ProgramName);
						else
							item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_NOPRG"));

						item.SubItems.Add(tempTask.Type.ToString());
						_taskList.Items.Add(item);
						taskCnt++;

					}
					tempTask.Dispose();
				}

				Controls.Add(_taskList);
				_cmdBar	=	new CommandBar();
				_cmdBar.Size  =	new System.Drawing.Size(Width,44);
				_cmdBar.Location = new System.Drawing.Point(0,Height - 95);
				_cmdBar.BringToFront();
				Controls.Add(_cmdBar);

				if (taskCnt==1)
				{
					_taskList.SelectedIndex = 0;
					_taskList_ItemActivate(this, System.EventArgs.Empty);
				}
				else if (taskCnt==0)
				{
					GTPUMessageBox.Show(this, new MessageBoxEventHandler(_closeHotEdit), _tpsRM.GetString("VIEWRCO_TXT_NOTASKMSG"), _tpsRM.GetString("COMMON_TXT_NOTASKCAP"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
					
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "InitializeComponent", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
			}
		}

		/// <summary>
		/// While active, the remote message is shown only when RemoteChange holds. While inactive,
		/// the change is only flagged for Activate.
		/// </summary>
		private void _theTask_ProgramChange(object sender, ABB.Robotics.Dcl.Rapid.Task.ProgramArgs args)
		{
			try
			{
				if (_hotEditActiveApp)
				{
					if (RemoteChange && _ctrlHotEdit!=null)
					{
						_ctrlHotEdit.ShowRemoteProgramChangeMessage();
					}
					_programChanged = false;
				}
				else
				{
					_programChanged = true;
				}
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_theTask_ProgramChange", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_theTask_ProgramChange", ex);
			}
		}

		private void _closeHotEdit(object sender, MessageBoxEventArgs me)
		{
			try
			{
				// Closes the panel through the site, using the context stored by Install.
				_tafSite.CloseTPAppControl(ref _viewContext);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_closeHotEdit", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_closeHotEdit", ex);
			}
		}


		/// <summary>
		/// True only when this client lacks controller-domain mastership and the edit control's
		/// last mastership is not Granted. Example: with no edit control, lastMaster stays Unknown,
		/// so any lack of mastership counts as remote.
		/// </summary>
		private  bool RemoteChange
		{
			get
			{
				bool isRemote = false;
				if (!_controller.IsMaster(MastershipResource.ControllerDomain))
				{
					MastershipStatus lastMaster = MastershipStatus.Unknown;
					if (_ctrlHotEdit != null)
					{
						lastMaster = _ctrlHotEdit.LastMaster;
					}
					isRemote = lastMaster != MastershipStatus.Granted;
				}
				return isRemote;
			}
		}

		/// <summary>
		/// Tracks whether the handler is attached, so that a repeated enable does not add it twice.
		/// </summary>
		private bool _bSubActive = false;
		private void Subscribe(ABB.Robotics.Dcl.Rapid.Task t, bool enable)
		{
			if (_bSubActive != enable)
			{
				if (enable)
				{
					t.ProgramChange += new ABB.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(_theTask_ProgramChange);
				}
				else
				{
					t.ProgramChange -= new ABB.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(_theTask_ProgramChange);
				}
			}
			_bSubActive = enable;
		}

		/// <summary>
		/// Keeps the current Task if the name matches. Otherwise it unsubscribes and disposes the
		/// old Task before creating and subscribing a new one.
		/// </summary>
		private void SetTask(string name)
		{
			if (_theTask != null && _theTask.Name != name)
			{
				Subscribe(_theTask, false);
				_theTask.Dispose();
				_theTask = null;
			}

			if (_theTask == null)
			{
				_theTask = new ABB.Robotics.Dcl.Rapid.Task(new TaskInfo(name));
				Subscribe(_theTask, true);
			}
		}

		private void _taskList_ItemActivate(object sender, System.EventArgs e)
		{
			try
			{
				SetTask(_taskList.SelectedItem.Text);
				if (_ctrlHotEdit != null)
				{
					// Any previous edit control is disposed before it is replaced.
					_ctrlHotEdit.Dispose();
					_ctrlHotEdit = null;
				}
				_ctrlHotEdit = new TpsCtrlHotEdit(_controller, _taskList.SelectedItem.Text, false);
				_ctrlHotEdit.Location = new System.Drawing.Point(0,40);

				Controls.Add(_ctrlHotEdit);
				_ctrlHotEdit.BringToFront();

				_titleLabel.Text = string.Format(_tpsRM.GetString("VIEWHE_TXT_TASKTITLE"), _taskList.SelectedItem.Text);

				// The taskbar text is set only when the site supports ITafTPViewSite.
				if (_tafViewSite!= null)
				{
					TacContainerContext context = _viewContext;
					_tafViewSite.SetTaskBarButtonText(ref context, _taskList.SelectedItem.Text + " : \nHotEdit");
				}

				// After a selection, the list, the question label and the command bar are
				// destroyed; only the title and the icon remain beside the edit control.
				_taskList.Dispose();
				_taskList = null;
				_taskQuestionLabel.Dispose();
				_taskQuestionLabel = null;
				_cmdBar.Dispose();
				_cmdBar = null;
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.HandleException(this, "_taskList_ItemActivate", gex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_taskList_ItemActivate", ex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed check keeps a second Dispose call from releasing the members
				// again.
				if( !IsDisposed )
				{
					if(disposing)
					{

						// The handler is unsubscribed before the Task is disposed, and the
						// controller is released last because the edit control was created with
						// it.
						if (_theTask != null)
						{
							Subscribe(_theTask, false);
							_theTask.Dispose();
							_theTask = null;
						}
						if (_ctrlHotEdit != null)
						{
							_ctrlHotEdit.Dispose();
							_ctrlHotEdit = null;
						}
					
						if (_controller != null)
						{
							_controller.Dispose();	//remove resources
							_controller = null;
						}					
					}
					base.Dispose( disposing);
				}
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				base.OnPaint (e);

				Pen pen = new Pen(Color.Black);
				// Draws a separator under the title row at y=23, then the icon with its magenta
				// key; the pen is disposed after use.
				e.Graphics.DrawLine(pen,0,23,Width,23);

				e.Graphics.DrawImage(_icon.Image, _rectIcon,0,0,_icon.Image.Width, _icon.Image.Height,System.Drawing.GraphicsUnit.Pixel,_imageAttr);

				//resources
				pen.Dispose();			
			}
			catch(System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnPaint", ex);
			}
		}

		#endregion controls

		void ITpsViewSetup.Uninstall()
		{
		}
		/// <summary>
		/// Reports not installed; the panel's setup is done in ITacSetup.Install.
		/// </summary>
		bool ITpsViewSetup.Install(object sender, object data)
		{
			return false;
		}
	}
}
