using System;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Host;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;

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
				File.Copy(file, copy);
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

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
		}
	}
}
