/*
 * Tests TpsViewHotEdit against a controller file that each test writes at its own temporary path,
 * named to the controller through VIRTUAL_CONTROLLER. Write sets mastership and the Task elements,
 * and the view reads them when it is built or when the controller's 200 ms timer fires. Messages
 * pumps the UI so the timer sees the file, then closes the message boxes and returns their texts.
 * Site records what the view asks of its framework. Exceptions thrown by UI handlers are caught
 * through Application.ThreadException and fail the test in Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.Taf.Base;
using ABB.Robotics.Tps.HotEdit;
using ABB.Robotics.Tps.Taf;
using Xunit;
using TaskList = ABB.Robotics.Tps.Windows.Forms.ListView;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests of TpsViewHotEdit, each against its own virtual controller file.
/// </summary>
public class ViewTests : IDisposable
{
	/// <summary>
	/// Only tasks with motion='true' are listed, so Plc never shows; Rob2's empty program is shown
	/// as "&lt;No program&gt;".
	/// </summary>
	private const string Rob1 = "<Task name='T_ROB1' type='Normal' motion='true' program='Weld'/>";
	private const string Rob2 = "<Task name='T_ROB2' type='Static' motion='true' program=''/>";
	private const string Plc = "<Task name='T_PLC' type='SemiStatic' motion='false' program='Plc'/>";
	/// <summary>
	/// These must equal the texts.txt entries once T_ROB1 is put into them.
	/// </summary>
	private const string Remote = "The program of task T_ROB1 was changed by another client.";
	private const string Inactive = "The program of task T_ROB1 changed while HotEdit was not the active view.";

	private readonly string _file = Path.GetTempFileName();
	private Exception _uiError = null;

	private class Site : ITafSite, ITafTPViewSite
	{
		public TacContainerContext Context = new TacContainerContext();
		public TacContainerContext Closed;
		public string ButtonText;

		public void GetContainerContext(object control, out TacContainerContext context) { context = Context; }
		public void CloseTPAppControl(ref TacContainerContext context) { Closed = context; }
		public void SetTaskBarButtonText(ref TacContainerContext context, string text) { ButtonText = text; }
	}

	public ViewTests()
	{
		// The variable is process-wide, which is why the assembly turns off parallel tests.
		Environment.SetEnvironmentVariable("VIRTUAL_CONTROLLER", _file);
		Application.ThreadException += new ThreadExceptionEventHandler(UiError);
	}

	private void UiError(object sender, ThreadExceptionEventArgs e)
	{
		_uiError = e.Exception;
	}

	/// <summary>
	/// A test fails, too, when a handler that the UI ran threw.
	/// </summary>
	public void Dispose()
	{
		// Pumping first lets a pending handler exception reach UiError before the assert, and
		// closes any box a test left open.
		Messages();
		Application.ThreadException -= new ThreadExceptionEventHandler(UiError);
		File.Delete(_file);
		Assert.Null(_uiError);
	}

	private void Write(bool master, params string[] tasks)
	{
		// Write(true, Rob1) gives <Controller master='true'><Task name='T_ROB1'
		// .../></Controller>.
		File.WriteAllText(_file, "<Controller master='" + (master ? "true" : "false") + "'>" + string.Concat(tasks) + "</Controller>");
	}

	/// <summary>
	/// Lets the controller's timer see the file, then closes the message windows and returns their texts.
	/// </summary>
	private static string[] Messages()
	{
		// 600 ms covers three timer ticks, so a tick that skips a half-written file is followed by
		// another read.
		for (DateTime end = DateTime.Now.AddMilliseconds(600); DateTime.Now < end; Thread.Sleep(10))
		{
			Application.DoEvents();
		}
		// The message boxes are the only TopMost forms, and their label is Controls[0] because it
		// was added first.
		Form[] boxes = Application.OpenForms.Cast<Form>().Where(f => f.TopMost).ToArray();
		string[] texts = boxes.Select(b => b.Controls[0].Text).ToArray();
		foreach (Form box in boxes)
		{
			box.Close();
		}
		return texts;
	}

	private static string Title(Control view)
	{
		return view.Controls.OfType<Label>().First().Text;
	}

	[Fact]
	public void ListsTheMotionTasks()
	{
		Write(false, Rob1, Rob2, Plc);
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			var rows = view.Controls.OfType<TaskList>().Single().Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
			Assert.Equal(new[] { "T_ROB1|Weld|Normal", "T_ROB2|<No program>|Static" }, rows);
		}
	}

	[Fact]
	public void OneMotionTaskOpensItsEditorAtOnce()
	{
		Write(false, Rob1, Plc);
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			Assert.Single(view.Controls.OfType<TpsCtrlHotEdit>());
			Assert.Equal("HotEdit - T_ROB1", Title(view));
		}
	}

	[Fact]
	public void NoMotionTaskClosesTheViewOnOk()
	{
		Write(false, Plc);
		Site site = new Site();
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			((ITacSetup)view).Install(site, null);
			// Closing the box runs the view's handler, which must hand back the very context the
			// site gave out.
			Assert.Equal(new[] { "The controller has no motion task." }, Messages());
			Assert.Same(site.Context, site.Closed);
		}
	}

	[Fact]
	public void ChoosingATaskOpensItsEditor()
	{
		Write(false, Rob1, Rob2);
		Site site = new Site();
		using (Form pendant = new Form())
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			((ITacSetup)view).Install(site, null);
			pendant.Controls.Add(view);
			// The list needs a window handle, because OnItemActivate posts the real event with
			// BeginInvoke and it runs only inside Messages.
			pendant.Show();
			TaskList list = view.Controls.OfType<TaskList>().Single();
			list.SelectedIndex = 1;
			typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
			Messages();
			Assert.Single(view.Controls.OfType<TpsCtrlHotEdit>());
			Assert.Equal("HotEdit - T_ROB2", Title(view));
			Assert.Equal("T_ROB2 : \nHotEdit", site.ButtonText);
			Assert.Empty(view.Controls.OfType<TaskList>());
		}
	}

	[Fact]
	public void ProgramChangeWhileActiveIsToldWhenRemote()
	{
		Write(false, Rob1);
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			((ITacActivation)view).Activate();
			Write(false, Rob1.Replace("Weld", "Weld2"));
			Assert.Equal(new[] { Remote }, Messages());
			// The program is unchanged, so only mastership changes and the editor now sees
			// Granted.
			Write(true, Rob1.Replace("Weld", "Weld2"));
			Assert.Empty(Messages());
			// A change made while this client holds mastership is its own and is not told.
			Write(true, Rob1.Replace("Weld", "Weld3"));
			Assert.Empty(Messages());
			// changed under mastership, then mastership let go: the editor last saw Granted
			Write(false, Rob1.Replace("Weld", "Weld4"));
			Assert.Empty(Messages());
		}
	}

	[Fact]
	public void ProgramChangeWhileInactiveIsToldOnceOnActivate()
	{
		Write(false, Rob1);
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		{
			ITacActivation activation = view;
			// The view is not active, so nothing is shown until Activate, and then once only.
			Write(false, Rob1.Replace("Weld", "Weld2"));
			Assert.Empty(Messages());
			activation.Activate();
			Assert.Equal(new[] { Inactive }, Messages());
			activation.Deactivate();
			activation.Activate();
			Assert.Empty(Messages());
			activation.Deactivate();
			Write(false, Rob1.Replace("Weld", "Weld3"));
			Messages();
			activation.Deactivate();
			activation.Activate();
			Assert.Empty(Messages());
		}
	}

	[Fact]
	public void DisposeDetachesFromTheController()
	{
		Write(false, Rob1);
		TpsViewHotEdit view = new TpsViewHotEdit();
		((ITacActivation)view).Activate();
		// After Dispose no live task or controller is left to raise events, so the later change
		// shows nothing.
		view.Dispose();
		Write(false, Rob1.Replace("Weld", "Weld2"));
		Assert.Empty(Messages());
	}

	[Fact]
	public void PaintsTheHeaderLineAndIcon()
	{
		Write(false, Rob1, Rob2);
		using (TpsViewHotEdit view = new TpsViewHotEdit())
		using (Bitmap bitmap = new Bitmap(view.Width, view.Height))
		{
			view.DrawToBitmap(bitmap, new Rectangle(Point.Empty, view.Size));
			// The black pixel is on the header line and the white one in the icon area.
			Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(300, 23).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// The test passes only if OnPaint returns without throwing and the Graphics can
				// still be cleared afterwards.
				typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new PaintEventArgs(graphics, view.ClientRectangle) });
				graphics.Clear(Color.Red);
			}
		}
	}
}
