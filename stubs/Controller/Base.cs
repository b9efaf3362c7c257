// Stand-in for the controller library's base pieces: its exception, error helpers, trace and console output.
using System;

namespace DRAVEVIO.Robotics
{
	/// <summary>An error reported by the controller; HResult carries its return code.</summary>
	public class GeneralException : Exception
	{
		public GeneralException(int hResult, string method, string source, string message) : this(hResult, method, source, message, null) { }

		public GeneralException(int hResult, string method, string source, string message, Exception inner) : base(message, inner)
		{
			HResult = hResult;
			Source = source;
			Method = method;
		}

		public string Method { get; private set; }

		public new int HResult { get { return base.HResult; } set { base.HResult = value; } }
	}

	/// <summary>A view that keeps the objects whose controller events are still to be handled.</summary>
	public interface IPendingEventHandlerObjects
	{
		void AddPendingObject(object obj);
		void RemovePendingObject(object obj);
	}

	/// <summary>Raised when the controller refuses mastership.</summary>
	public class MasterRejectException : GeneralException
	{
		public MasterRejectException(Exception inner, string method, string source, string message)
			: base(inner != null ? inner.HResult : -1, method, source, message ?? (inner != null ? inner.Message : "Mastership rejected"), inner) { }
	}

}

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>Turns errors into GeneralExceptions and writes handled ones to the console.</summary>
	public static class ExceptionHelp
	{
		/// <summary>Throws e as a GeneralException (a GeneralException as it is).</summary>
		public static void GenerateException(object sender, string method, Exception e, params string[] text)
		{
			GeneralException ge = e as GeneralException;
			if (ge != null)
				throw ge;
			throw new GeneralException(e.HResult, method, Name(sender), e.Message + string.Concat(text), e);
		}

		public static void ReThrowException(object sender, string method, Exception e, params string[] text)
		{
			Trace("Rethrown", sender, method, e, text);
			GenerateException(sender, method, e, text);
		}

		public static void HandleException(object sender, string method, Exception e, params string[] text)
		{
			Trace("Handled", sender, method, e, text);
		}

		public static void TraceHandledSystemExceptions(object sender, string method, Exception e, params string[] text)
		{
			Trace("Handled", sender, method, e, text);
		}

		public static void TraceUnhandledSystemExceptions(object sender, string method, Exception e, params string[] text)
		{
			Trace("Unhandled", sender, method, e, text);
		}

		static void Trace(string kind, object sender, string method, Exception e, string[] text)
		{
			Console.WriteLine("[{0}.{1}] {2} {3}: {4}{5}", Name(sender), method, kind, e.GetType().Name, e.Message, string.Concat(text));
		}

		static string Name(object sender)
		{
			return sender as string ?? (sender == null ? "" : sender.GetType().Name);
		}
	}

	/// <summary>Older name of the same error helper.</summary>
	public static class ExceptionHandler
	{
		public static void HandleException(object sender, string method, Exception e)
		{
			ExceptionHelp.HandleException(sender, method, e);
		}
	}

	public static class NetTrace
	{
		public static void Write(string format, params object[] args)
		{
			Console.Write(args.Length == 0 ? format : string.Format(format, args));
		}
	}

	public static class DclConsole
	{
		public static void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
		}
	}

	public static class DclBase
	{
		/// <summary>The start of every controller object's URL.</summary>
		public const string ControllerUrl = "/ctrl";
	}
}
