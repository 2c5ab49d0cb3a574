// Stand-in for the robot controller (ABB.Robotics.Controllers, ABB.Robotics.Dcl.Rapid): a virtual
// controller whose whole state is one XML file, named by VIRTUAL_CONTROLLER, else controller.xml
// beside the program. One Windows Forms timer re-reads it and tells the live objects what changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.Dcl.Rapid;

namespace ABB.Robotics.Controllers
{
	public enum MastershipResource { ControllerDomain }

	public enum MastershipStatus { Unknown, Granted, Released }

	/// <summary>
	/// The controller; this client holds mastership when the file's root says master="true".
	/// </summary>
	public class Controller : IDisposable
	{
		private bool _master;

		public event EventHandler MastershipChanged;

		public Controller()
		{
			_master = IsMaster(MastershipResource.ControllerDomain);
			VirtualController.Add(this);
		}

		public bool IsMaster(MastershipResource resource)
		{
			return IsMaster(VirtualController.Load());
		}

		private static bool IsMaster(XElement root)
		{
			return (bool?)root.Attribute("master") == true;
		}

		internal void Update(XElement root)
		{
			if (_master != IsMaster(root))
			{
				_master = !_master;
				MastershipChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			VirtualController.Remove(this);
		}
	}

	/// <summary>
	/// Reads the controller file and, on each tick of its timer, updates every live Task and then
	/// every live Controller: a change made under mastership is told before mastership is let go.
	/// </summary>
	internal static class VirtualController
	{
		private static readonly List<object> _live = new List<object>();
		private static System.Windows.Forms.Timer _timer = null;

		internal static XElement Load()
		{
			string path = Environment.GetEnvironmentVariable("VIRTUAL_CONTROLLER")
				?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller.xml");
			return XElement.Parse(File.ReadAllText(path));
		}

		internal static void Add(object o)
		{
			if (_timer == null)
			{
				_timer = new System.Windows.Forms.Timer();
				_timer.Interval = 200;
				_timer.Tick += new EventHandler(Tick);
				_timer.Start();
			}
			_live.Add(o);
		}

		internal static void Remove(object o)
		{
			if (_live.Remove(o) && _live.Count == 0)
			{
				_timer.Dispose();
				_timer = null;
			}
		}

		private static void Tick(object sender, EventArgs e)
		{
			XElement root;
			try
			{
				root = Load();
			}
			catch (Exception)
			{
				return;		// the file is being written: read it again on the next tick
			}
			foreach (Task task in _live.OfType<Task>().ToList())
			{
				task.Update(root);
			}
			foreach (Controller controller in _live.OfType<Controller>().ToList())
			{
				controller.Update(root);
			}
		}
	}
}

namespace ABB.Robotics.Dcl.Rapid
{
	using ABB.Robotics.Controllers;

	public enum TaskType { Normal, Static, SemiStatic }

	public class TaskInfo
	{
		public TaskInfo(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// The RAPID domain: the tasks are the file's Task elements.
	/// </summary>
	public class Rapid : IDisposable
	{
		public TaskInfo[] Tasks
		{
			get { return VirtualController.Load().Elements("Task").Select(t => new TaskInfo((string)t.Attribute("name"))).ToArray(); }
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// One task, read from the Task element of its name; ProgramChange is raised when that element changes.
	/// </summary>
	public class Task : IDisposable
	{
		public delegate void ProgramChangeHandler(object sender, ProgramArgs args);

		public class ProgramArgs : EventArgs
		{
		}

		private XElement _element;

		public event ProgramChangeHandler ProgramChange;

		public Task(TaskInfo info)
		{
			Name = info.Name;
			_element = Find(VirtualController.Load());
			VirtualController.Add(this);
		}

		public string Name { get; private set; }

		public bool Motion
		{
			get { return (bool)_element.Attribute("motion"); }
		}

		public string ProgramName
		{
			get { return (string)_element.Attribute("program"); }
		}

		public TaskType Type
		{
			get { return (TaskType)Enum.Parse(typeof(TaskType), (string)_element.Attribute("type")); }
		}

		private XElement Find(XElement root)
		{
			return root.Elements("Task").FirstOrDefault(t => (string)t.Attribute("name") == Name);
		}

		internal void Update(XElement root)
		{
			XElement element = Find(root);
			if (!XNode.DeepEquals(element, _element))
			{
				_element = element;
				ProgramChange?.Invoke(this, new ProgramArgs());
			}
		}

		public void Dispose()
		{
			VirtualController.Remove(this);
		}
	}
}
