using System;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Host;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The view started as the pendant's shell starts it (stubs/Host), on a copy of the controller's disk so that
	/// what the tests save stays out of the tree.
	/// </summary>
	internal sealed class Pendant : IDisposable
	{
		public static readonly string Disk = Path.Combine(Path.GetTempPath(), "tps-disk-" + Guid.NewGuid().ToString("N"));

		static Pendant()
		{
			string source = Path.Combine(Path.GetDirectoryName(typeof(Pendant).Assembly.Location), "ControllerDisk");
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(Disk, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				System.IO.File.Copy(file, copy);
			}
			Environment.SetEnvironmentVariable("CONTROLLER_DISK", Disk);
		}

		public readonly Form Form = new Form();
		public TpsViewRapid View;

		public Pendant()
		{
			ControllerStore.Reload();
			Form.Load += delegate { View = ViewSite.Start(Form); };
			Form.Show();
			Application.DoEvents();
		}

		/// <summary>Taps a task in the task-open dialog (T_ROB1 first); the editor's text box.</summary>
		public RapidTextBox OpenTask(int row = 0)
		{
			Ui.Tap(Ui.Find<ListView>(Form), row);
			return Ui.Find<RapidTextBox>(Form);
		}

		/// <summary>Opens T_ROB1, then a list of the navigation bar (task and program, module or routine); the list.</summary>
		public ListView OpenList(string navigationButton)
		{
			OpenTask();
			Ui.Press(Form, navigationButton);
			return Ui.Find<ListView>(Form);
		}

		/// <summary>Presses a command of the shown list's File menu.</summary>
		public void File(string command)
		{
			Ui.Press(Form, "FILE");
			Ui.Press(Form, command);
		}

		/// <summary>A module of a task, as the controller holds it.</summary>
		public static Module Module(string name = "MainModule", string task = "T_ROB1")
		{
			return new Module(ModuleInfo.CreateFromUrl("/ctrl/RAPID/" + task + "/" + name));
		}

		public static Task Task(string name = "T_ROB1")
		{
			return new Task(TaskInfo.CreateFromUrl("/ctrl/RAPID/" + name));
		}

		/// <summary>The first source row (1-based) of a module of T_ROB1 holding what.</summary>
		public static int Row(string what, string module = "MainModule")
		{
			return Array.FindIndex(Module(module).Text.Split('\n'), r => r.Contains(what)) + 1;
		}

		/// <summary>A source row of T_ROB1's MainModule, trimmed.</summary>
		public static string Line(int row)
		{
			return Module().GetText(row, row).Trim();
		}

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
		}
	}
}
