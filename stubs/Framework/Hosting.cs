// Stand-in for the pendant's application framework: the hosting interfaces a view implements or calls, and the message bus.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Taf.Base
{
	/// <summary>Set up and taken down by the shell.</summary>
	public interface ITacSetup
	{
		bool Install(object sender, object data);
		void Uninstall();
	}

	/// <summary>Told by the shell when it comes to front and when it leaves.</summary>
	public interface ITacActivation
	{
		void Activate();
		void Deactivate();
	}

	public enum TacContainerType { TaskBar }

	public enum TacStartPanelItemTag { Rapid }

	/// <summary>Where the shell shows a view, with its taskbar text and icon.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TacAttribute : Attribute
	{
		public TacAttribute(TacContainerType container, string text, string image)
		{
			Container = container;
			Text = text;
			Image = image;
		}

		public TacContainerType Container { get; private set; }
		public string Text { get; private set; }
		public string Image { get; private set; }
	}

	/// <summary>The start panel's entry for a view: text, assembly and class to create.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TacStartPanelInfoAttribute : Attribute
	{
		public TacStartPanelInfoAttribute(string text, string assembly, string type)
		{
			Text = text;
			Assembly = assembly;
			Type = type;
		}

		public string Text { get; private set; }
		public string Assembly { get; private set; }
		public string Type { get; private set; }
		public string ImagePath { get; set; }
		public TacStartPanelItemTag ItemTag { get; set; }
	}
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
	/// <summary>The shell's handle for one shown view.</summary>
	public class TacContainerContext
	{
	}

	/// <summary>The shell as seen by a view.</summary>
	public interface ITafSite
	{
		void GetContainerContext(object view, out TacContainerContext context);
		void CloseTPAppControl(ref TacContainerContext context);
	}

	/// <summary>The shell's taskbar, as seen by a view.</summary>
	public interface ITafTPViewSite
	{
		void SetTaskBarButtonText(ref TacContainerContext context, string text);
	}
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
	public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage e);

	/// <summary>A message on the bus: its category and text, data and sender.</summary>
	public class TafReflectionMessage : EventArgs
	{
		public TafReflectionMessage(string category, string message) : this(category, message, null, null) { }

		public TafReflectionMessage(string category, string message, object data, object sender)
		{
			Category = category;
			Message = message;
			Data = data;
			Sender = sender;
		}

		public string Category { get; private set; }
		public string Message { get; private set; }
		public object Data { get; private set; }
		public object Sender { get; private set; }
	}

	/// <summary>The message bus: a message goes to every handler subscribed to its category.</summary>
	public static class TafReflector
	{
		static readonly List<KeyValuePair<string, TafReflectorEventHandler>> Subscriptions = new List<KeyValuePair<string, TafReflectorEventHandler>>();

		public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
		{
			lock (Subscriptions)
				foreach (string c in categories)
					Subscriptions.Add(new KeyValuePair<string, TafReflectorEventHandler>(c, handler));
		}

		public static void UnsubscribeCategory(object subscriber, TafReflectorEventHandler handler, string[] categories)
		{
			lock (Subscriptions)
				foreach (string c in categories)
					Subscriptions.RemoveAll(s => s.Key == c && s.Value == handler);
		}

		public static void SendTafReflectorMessage(TafReflectionMessage message)
		{
			List<TafReflectorEventHandler> handlers;
			lock (Subscriptions)
				handlers = Subscriptions.FindAll(s => s.Key == message.Category).ConvertAll(s => s.Value);
			foreach (TafReflectorEventHandler h in handlers)
				h(message.Sender, message);
		}
	}
}

namespace DRAVEVIO.Robotics.Tps.Taf
{
	/// <summary>Where the editor opens when the shell starts it: a task, module and row.</summary>
	public class RapidEditorInitData
	{
		public string TaskName { get; set; }
		public string ModuleName { get; set; }
		public int Row { get; set; }
	}
}
