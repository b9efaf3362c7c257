// Stand-in for the controller's RAPID value types: pos, orient, pose, confdata, robtarget, tooldata, wobjdata as aggregate text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	/// <summary>A text that is not the aggregate the value type expects.</summary>
	public class RapidDataFormatException : Exception
	{
		public RapidDataFormatException(string text) : base("Not a valid value: " + text) { }
	}

	/// <summary>Reads and writes RAPID aggregates: [a,[b,c],"s",TRUE].</summary>
	internal static class Aggregate
	{
		/// <summary>The top-level items of an aggregate text, each as its own text.</summary>
		public static string[] Items(string text, int count)
		{
			string t = (text ?? string.Empty).Trim();
			var items = new List<string>();
			if (t.Length < 2 || t[0] != '[' || t[t.Length - 1] != ']')
				throw new RapidDataFormatException(text);
			int depth = 0, start = 1;
			for (int i = 1; i < t.Length - 1; i++)
			{
				char c = t[i];
				if (c == '[') depth++;
				else if (c == ']') depth--;
				else if (c == ',' && depth == 0) { items.Add(t.Substring(start, i - start).Trim()); start = i + 1; }
			}
			items.Add(t.Substring(start, t.Length - 1 - start).Trim());
			if (items.Count != count)
				throw new RapidDataFormatException(text);
			return items.ToArray();
		}

		public static double[] Numbers(string text, int count)
		{
			try { return Items(text, count).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(); }
			catch (FormatException) { throw new RapidDataFormatException(text); }
		}

		public static string Num(double d)
		{
			return Math.Abs(d) >= 1e8 ? d.ToString("0.####E+00", CultureInfo.InvariantCulture) : Math.Round(d, 5).ToString("0.#####", CultureInfo.InvariantCulture);
		}

		public static string Of(params object[] items)
		{
			return "[" + string.Join(",", items.Select(i => i is double ? Num((double)i) : i is bool ? ((bool)i ? "TRUE" : "FALSE") : i.ToString())) + "]";
		}
	}

	public struct Pos
	{
		public double X, Y, Z;

		public Pos(double x, double y, double z) { X = x; Y = y; Z = z; }

		public override string ToString() { return Aggregate.Of(X, Y, Z); }
	}

	/// <summary>A quaternion Q1 + Q2 i + Q3 j + Q4 k; all zero (a default value) stands for no rotation.</summary>
	public struct Orient
	{
		public double Q1, Q2, Q3, Q4;

		public Orient(double q1, double q2, double q3, double q4) { Q1 = q1; Q2 = q2; Q3 = q3; Q4 = q4; }

		internal Orient Unit
		{
			get
			{
				double n = Math.Sqrt(Q1 * Q1 + Q2 * Q2 + Q3 * Q3 + Q4 * Q4);
				return n == 0 ? new Orient(1, 0, 0, 0) : new Orient(Q1 / n, Q2 / n, Q3 / n, Q4 / n);
			}
		}

		internal static Orient Mul(Orient a, Orient b)
		{
			return new Orient(a.Q1 * b.Q1 - a.Q2 * b.Q2 - a.Q3 * b.Q3 - a.Q4 * b.Q4,
				a.Q1 * b.Q2 + a.Q2 * b.Q1 + a.Q3 * b.Q4 - a.Q4 * b.Q3,
				a.Q1 * b.Q3 - a.Q2 * b.Q4 + a.Q3 * b.Q1 + a.Q4 * b.Q2,
				a.Q1 * b.Q4 + a.Q2 * b.Q3 - a.Q3 * b.Q2 + a.Q4 * b.Q1);
		}

		internal Orient Inverse { get { Orient u = Unit; return new Orient(u.Q1, -u.Q2, -u.Q3, -u.Q4); } }

		internal Pos Rotate(Pos p)
		{
			Orient r = Mul(Mul(Unit, new Orient(0, p.X, p.Y, p.Z)), Inverse);
			return new Pos(r.Q2, r.Q3, r.Q4);
		}

		public override string ToString() { return Aggregate.Of(Q1, Q2, Q3, Q4); }
	}

	public struct Pose
	{
		public Pos Trans;
		public Orient Rot;

		internal static Pose Identity { get { return new Pose { Rot = new Orient(1, 0, 0, 0) }; } }

		public void FillFromString(string text)
		{
			string[] i = Aggregate.Items(text, 2);
			double[] p = Aggregate.Numbers(i[0], 3), q = Aggregate.Numbers(i[1], 4);
			Trans = new Pos(p[0], p[1], p[2]);
			Rot = new Orient(q[0], q[1], q[2], q[3]);
		}

		internal static Pose Mul(Pose a, Pose b)
		{
			Pos r = a.Rot.Rotate(b.Trans);
			return new Pose { Trans = new Pos(a.Trans.X + r.X, a.Trans.Y + r.Y, a.Trans.Z + r.Z), Rot = Orient.Mul(a.Rot.Unit, b.Rot.Unit) };
		}

		internal Pose Inverse
		{
			get
			{
				Orient inv = Rot.Inverse;
				Pos t = inv.Rotate(Trans);
				return new Pose { Trans = new Pos(-t.X, -t.Y, -t.Z), Rot = inv };
			}
		}

		public override string ToString() { return Aggregate.Of(Trans, Rot); }
	}

	public struct ConfData
	{
		public int Cf1, Cf4, Cf6, Cfx;

		public override string ToString() { return Aggregate.Of(Cf1, Cf4, Cf6, Cfx); }
	}

	public struct RobTarget : IRapidData
	{
		/// <summary>The tool axis that is turned around so a mirrored target keeps a right-handed frame.</summary>
		public enum MirrorAxis { AxisY, AxisX }

		public Pos Trans;
		public Orient Rot;
		public ConfData Robconf;
		public string Extax;

		public void FillFromString(string text)
		{
			string[] i = Aggregate.Items(text, 4);
			var pose = new Pose();
			pose.FillFromString("[" + i[0] + "," + i[1] + "]");
			double[] c = Aggregate.Numbers(i[2], 4);
			Aggregate.Numbers(i[3], 6);
			Trans = pose.Trans;
			Rot = pose.Rot;
			Robconf = new ConfData { Cf1 = (int)c[0], Cf4 = (int)c[1], Cf6 = (int)c[2], Cfx = (int)c[3] };
			Extax = i[3];
		}

		/// <summary>The target mirrored in the xz-plane of the mirror frame (of the base frame when the mirror frame is unset), expressed in wobj.</summary>
		public RobTarget Mirror(WobjData wobj, WobjData mirrorFrame, Pose baseFrame, MirrorAxis axis)
		{
			Pose m = mirrorFrame.IsSet ? Pose.Mul(mirrorFrame.Uframe, mirrorFrame.Oframe) : baseFrame;
			Pose w = Pose.Mul(wobj.Uframe, wobj.Oframe);
			Pose inM = Pose.Mul(Pose.Mul(m.Inverse, w), new Pose { Trans = Trans, Rot = Rot });
			// reflect in y; then turn the chosen tool axis around, which keeps the frame a rotation
			Orient q = inM.Rot.Unit;
			inM.Trans.Y = -inM.Trans.Y;
			inM.Rot = new Orient(q.Q1, -q.Q2, q.Q3, -q.Q4);
			if (axis == MirrorAxis.AxisX)
				inM.Rot = Orient.Mul(inM.Rot, new Orient(0, 0, 0, 1));
			Pose back = Pose.Mul(Pose.Mul(w.Inverse, m), inM);
			RobTarget r = this;
			r.Trans = back.Trans;
			r.Rot = back.Rot;
			return r;
		}

		public override string ToString() { return Aggregate.Of(Trans, Rot, Robconf, Extax ?? "[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]"); }
	}

	public struct ToolData : IRapidData
	{
		public bool Robhold;
		public Pose Tframe;
		public string Tload;

		public void FillFromString(string text)
		{
			string[] i = Aggregate.Items(text, 3);
			Robhold = Bool(i[0], text);
			Tframe.FillFromString(i[1]);
			Tload = i[2];
		}

		internal static bool Bool(string s, string text)
		{
			if (s != "TRUE" && s != "FALSE")
				throw new RapidDataFormatException(text);
			return s == "TRUE";
		}

		public override string ToString() { return Aggregate.Of(Robhold, Tframe, Tload); }
	}

	public struct WobjData : IRapidData
	{
		public bool Robhold, Ufprog;
		public string Ufmec;
		public Pose Uframe, Oframe;

		internal bool IsSet { get { return Ufmec != null; } }

		public void FillFromString(string text)
		{
			string[] i = Aggregate.Items(text, 5);
			Robhold = ToolData.Bool(i[0], text);
			Ufprog = ToolData.Bool(i[1], text);
			Ufmec = i[2];
			Uframe.FillFromString(i[3]);
			Oframe.FillFromString(i[4]);
		}

		public override string ToString() { return Aggregate.Of(Robhold, Ufprog, Ufmec ?? "\"\"", Uframe, Oframe); }
	}
}
