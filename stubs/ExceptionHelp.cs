// Stand-in for the pendant framework's exception helpers (namespace ABB.Robotics).
using System;

namespace ABB.Robotics
{
	/// <summary>
	/// An error raised by the framework or by a view.
	/// </summary>
	public class GeneralException : Exception
	{
		public GeneralException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// Reports, rethrows or wraps the exceptions that a view catches.
	/// </summary>
	public static class ExceptionHelp
	{
		public static void HandleException(object sender, string method, GeneralException gex)
		{
			Console.Error.WriteLine("{0}.{1}: {2}", sender.GetType().Name, method, gex);
		}

		public static void ReThrowException(object sender, string method, GeneralException gex)
		{
			throw gex;
		}

		public static void GenerateException(object sender, string method, Exception ex)
		{
			throw new GeneralException(sender.GetType().Name + "." + method + ": " + ex.Message, ex);
		}
	}
}
