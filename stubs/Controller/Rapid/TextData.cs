// Stand-in for the controller's RAPID data access: reads and writes the values of data declared in the module texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>A value that has a RAPID text form.</summary>
	public interface IRapidData
	{
		string ToString();
	}

	/// <summary>Where a data is declared: URL ".../RAPID/task/module[/routine]/name".</summary>
	public class RapidDataInfo
	{
		public RapidDataInfo() { }

		public RapidDataInfo(RobSymbolDynamic symbol) : this(new SymbolInfo(symbol.Name, symbol.Url, SymbolType.ConstantVariable)) { }

		public RapidDataInfo(SymbolInfo symbol) : this()
		{
			Url = symbol.Url;
			Name = symbol.Name;
			SymbolType = symbol.Type;
			RNode d = Declaration();
			IsArray = d != null && d.Dims > 0;
			IsLocal = d != null && d.Local;
		}

		public static RapidDataInfo CreateFromUrl(string url)
		{
			return new RapidDataInfo(new SymbolInfo(url.Substring(url.LastIndexOf('/') + 1), url, SymbolType.ConstantVariable));
		}

		public string Name, Url;
		public SymbolType SymbolType;
		public bool IsArray, IsLocal;
		public string CompleteUrl { get { return Url; } }
		public string RoutineUrl { get { return RapidUrl.Parts(Url).Length > 3 ? Url.Substring(0, Url.LastIndexOf('/')) : string.Empty; } }

		/// <summary>The module that declares the data: the one in the URL, else (a URL of the task or its shared "#SHR" data) the module of the task that declares it globally, else the system's own data.</summary>
		internal ModuleText Module
		{
			get
			{
				ModuleText m = Dcl.Rapid.Module.Find(Url);
				TaskState t = m != null ? null : ControllerStore.FindTask(RapidUrl.Parts(Url)[0]);
				return m ?? (t == null ? null : t.Modules.FirstOrDefault(x => RapidParser.Parse(x).Root.Body.Any(n => n.IsDecl && !n.Local && string.Equals(n.Name, Name, StringComparison.OrdinalIgnoreCase))) ?? SystemData);
			}
		}

		/// <summary>The data every task has without declaring them: the base tool, work object and load, the shared system data, the speeds and zones.</summary>
		internal static readonly ModuleText SystemData = new ModuleText { Name = "BASE", IsSystem = true, Rows = { "MODULE BASE(SYSMODULE, NOVIEW)",
			"\tPERS tooldata tool0 := [TRUE,[[0,0,0],[1,0,0,0]],[0.001,[0,0,0.001],[1,0,0,0],0,0,0]];",
			"\tPERS wobjdata wobj0 := [FALSE,TRUE,\"\",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]];",
			"\tPERS loaddata load0 := [0.001,[0,0,0.001],[1,0,0,0],0,0,0];",
			"\tVAR motsetdata C_MOTSET := [[100,5000],[100,100],[FALSE,FALSE,FALSE],[TRUE,TRUE,30,45],100,FALSE,100,100];",
			"\tVAR progdisp C_PROGDISP := [[[0,0,0],[1,0,0,0]],[0,0,0,0,0,0]];",
			"\tVAR errnum ERRNO := -1;",
			"\tVAR intnum INTNO := -1;",
			"\tCONST zonedata fine := [TRUE,0,0,0,0,0,0];" } };

		static RapidDataInfo()
		{
			foreach (string v in "5 10 20 30 40 50 60 80 100 150 200 300 400 500 600 800 1000 1500 2000 2500 3000 4000 5000 6000 7000 max".Split(' '))
				SystemData.Rows.Add(string.Format("\tCONST speeddata v{0} := [{1},500,5000,1000];", v, v == "max" ? "7000" : v));
			foreach (int z in new[] { 0, 1, 5, 10, 15, 20, 30, 40, 50, 60, 80, 100, 150, 200 })
				SystemData.Rows.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\tCONST zonedata z{0} := [FALSE,{0},{1},{1},{2},{1},{2}];", z, 1.5 * z, 0.15 * z));
			SystemData.Rows.Add("ENDMODULE");
		}

		/// <summary>The declaration node, or null.</summary>
		internal RNode Declaration()
		{
			ModuleText m = Module;
			if (m == null)
				return null;
			string[] p = RapidUrl.Parts(Url);
			RModule pm = RapidParser.Parse(m);
			IEnumerable<RNode> scope = p.Length > 3 ? pm.Routines.Where(r => string.Equals(r.Name, p[2], StringComparison.OrdinalIgnoreCase)).SelectMany(r => r.Body) : pm.Root.Body;
			return scope.FirstOrDefault(n => n.IsDecl && string.Equals(n.Name, p.Last(), StringComparison.OrdinalIgnoreCase));
		}
	}

	public class RapidDataInfoCollection : List<RapidDataInfo> { }

	/// <summary>A declared data: reads its initial value and rewrites it in the declaration.</summary>
	public class RapidData : IDisposable
	{
		public enum ValueType { Actual, Initial = Actual }

		readonly string _dataType;

		public RapidData(RapidDataInfo info)
		{
			RapidDataInfo = info;
			Name = info.Name;
			RNode d = info.Declaration();
			if (d != null)
			{
				Local = d.Local;
				SymbolType = d.Storage == "CONST" ? SymbolType.Const : d.Storage == "PERS" ? SymbolType.Persistent : SymbolType.Variable;
			}
		}

		/// <summary>A new data of the type, declared by its first Write at ParentUrl.</summary>
		public RapidData(string dataType)
		{
			_dataType = dataType;
		}

		public RapidDataInfo RapidDataInfo { get; private set; }
		string _value;
		public string Name, ParentUrl;
		public bool Local, Shared;
		public SymbolType SymbolType;

		public string Read(ValueType type)
		{
			RNode d = Decl();
			return d.Value == null ? string.Empty : Text(RapidDataInfo.Module, d.Value);
		}

		public void Write(string value)
		{
			Write(value, ValueType.Actual);
		}

		/// <summary>Writes again the value last given; forced or not, the stand-in writes the same way.</summary>
		public void Write(bool force)
		{
			Write(_value, ValueType.Actual);
		}

		public void Write(string value, ValueType type)
		{
			_value = value;
			if (RapidDataInfo == null)
			{
				Declare(value);
				return;
			}
			RNode d = Decl();
			ModuleText m = RapidDataInfo.Module;
			var module = new Module(ModuleInfo.CreateFromUrl(RapidDataInfo.Url));
			if (d.Value != null)
				module.SetText(module.Pos(d.Value), value, ReplaceMode.Replace, QueryMode.Force);
			else
				module.SetText(module.Pos(d.ER, d.EC - 1, d.ER, d.EC - 1), ":=" + value, ReplaceMode.AppendAfter, QueryMode.Force);
		}

		void Declare(string value)
		{
			var module = new Module(ModuleInfo.CreateFromUrl(ParentUrl));
			RNode last = module.Parse.Root.Body.LastOrDefault(n => n.IsDecl) ?? module.Parse.Root;
			string storage = SymbolType == SymbolType.Const ? "CONST" : SymbolType == SymbolType.Persistent ? "PERS" : "VAR";
			string text = string.Format("\n\t{0}{1} {2} {3}:={4};", Local ? "LOCAL " : "", storage, _dataType, Name, value);
			int row = last == module.Parse.Root ? last.SR : last.ER;
			module.SetText(module.Pos(row, 1, row, -1), text, ReplaceMode.AppendAfter, QueryMode.Force);
			RapidDataInfo = RapidDataInfo.CreateFromUrl(module.Url + "/" + Name);
		}

		public void Delete(bool force)
		{
			RNode d = Decl();
			var module = new Module(ModuleInfo.CreateFromUrl(RapidDataInfo.Url));
			module.SetText(module.Pos(d.SR, 1, d.ER, -1), string.Empty, ReplaceMode.Revert, QueryMode.Force);
		}

		internal RNode Decl()
		{
			RNode d = RapidDataInfo == null ? null : RapidDataInfo.Declaration();
			if (d == null)
				throw Module.NotFound("RapidData");
			return d;
		}

		internal static string Text(ModuleText m, RNode n)
		{
			var rows = m.Rows.GetRange(n.SR - 1, n.ER - n.SR + 1).ToArray();
			rows[rows.Length - 1] = rows[rows.Length - 1].Substring(0, Math.Min(n.EC, rows[rows.Length - 1].Length));
			rows[0] = rows[0].Substring(Math.Min(n.SC - 1, rows[0].Length));
			return string.Join("\n", rows).Trim();
		}

		public void Dispose() { }
	}

	/// <summary>An array data: each element of its aggregate value, by index.</summary>
	public class RapidArrayData : RapidData
	{
		public RapidArrayData(RapidDataInfo info) : base(info) { }

		/// <summary>The index (1-based, per dimension) of every element.</summary>
		public IEnumerable<int[]> ItemsIndex
		{
			get { return Indexes(Read(ValueType.Actual), new int[0], Decl().Dims); }
		}

		/// <summary>Down to the declared number of dimensions: an element may itself be an aggregate (a robtarget).</summary>
		static IEnumerable<int[]> Indexes(string value, int[] prefix, int dims)
		{
			List<string> items = Items(value);
			for (int i = 0; i < items.Count; i++)
			{
				int[] index = prefix.Concat(new[] { i + 1 }).ToArray();
				if (index.Length < dims)
					foreach (int[] x in Indexes(items[i], index, dims)) yield return x;
				else
					yield return index;
			}
		}

		/// <summary>The top-level elements of an aggregate "[a,b,...]".</summary>
		static List<string> Items(string value)
		{
			var items = new List<string>();
			value = value.Trim();
			if (!value.StartsWith("[") || !value.EndsWith("]"))
				return items;
			int depth = 0, start = 1;
			for (int i = 1; i < value.Length - 1; i++)
			{
				char c = value[i];
				if (c == '[') depth++;
				else if (c == ']') depth--;
				else if (c == ',' && depth == 0)
				{
					items.Add(value.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			items.Add(value.Substring(start, value.Length - 1 - start).Trim());
			return items;
		}

		public string Read(ValueType type, int[] index)
		{
			string v = Read(type);
			foreach (int i in index)
				v = Items(v)[i - 1];
			return v;
		}

		public void Write(string value, ValueType type, int[] index)
		{
			Write(Replace(Read(type), index, 0, value), type);
		}

		static string Replace(string aggregate, int[] index, int level, string value)
		{
			if (level == index.Length)
				return value;
			List<string> items = Items(aggregate);
			items[index[level] - 1] = Replace(items[index[level] - 1], index, level + 1, value);
			return "[" + string.Join(",", items) + "]";
		}
	}

	/// <summary>Finds declared data by type or name pattern and reads their values.</summary>
	public class RapidDataBrowser : IDisposable
	{
		/// <summary>The data visible from a URL (routine, module or task) whose type matches, then the system's own ones of the type; OrderByLocal: only those declared in the routine or module the URL names.</summary>
		public RapidDataInfoCollection GetRapidData(string url, string dataType, bool b1, bool b2, SymbolSearchMethod method)
		{
			RapidDataInfoCollection found = Find(url, n => string.Equals(n.DataType, dataType, StringComparison.OrdinalIgnoreCase), method);
			found.AddRange(RapidParser.Parse(RapidDataInfo.SystemData).Root.Body.Where(n => n.IsDecl && string.Equals(n.DataType, dataType, StringComparison.OrdinalIgnoreCase))
				.Select(n => RapidDataInfo.CreateFromUrl(RapidUrl.Of(RapidUrl.Parts(url)[0], n.Name))));
			return found;
		}

		public RapidDataInfoCollection GetRapidDataByRegularExpresion(string url, string pattern, bool b1, bool b2, SymbolSearchMethod method)
		{
			var re = new Regex("^(" + pattern + ")$", RegexOptions.IgnoreCase);
			return Find(url, n => re.IsMatch(n.Name), method);
		}

		static RapidDataInfoCollection Find(string url, Func<RNode, bool> match, SymbolSearchMethod method)
		{
			var found = new RapidDataInfoCollection();
			string[] p = RapidUrl.Parts(url);
			TaskState t = ControllerStore.FindTask(p[0]);
			if (t == null)
				return found;
			foreach (ModuleText m in t.Modules)
			{
				bool own = p.Length > 1 && string.Equals(m.Name, p[1], StringComparison.OrdinalIgnoreCase);
				if ((method == SymbolSearchMethod.OnlyLocal || method == SymbolSearchMethod.OrderByLocal) && !own && p.Length > 1)
					continue;
				RModule pm = RapidParser.Parse(m);
				string murl = RapidUrl.Of(t.Name, m.Name);
				RNode r = own && p.Length > 2 ? pm.Routines.FirstOrDefault(x => string.Equals(x.Name, p[2], StringComparison.OrdinalIgnoreCase)) : null;
				if (r != null)
					found.AddRange(r.Body.Where(n => n.IsDecl && match(n)).Select(n => RapidDataInfo.CreateFromUrl(murl + "/" + r.Name + "/" + n.Name)));
				if (method != SymbolSearchMethod.OrderByLocal || p.Length < 3)
					found.AddRange(pm.Root.Body.Where(n => n.IsDecl && match(n) && (own || !n.Local)).Select(n => RapidDataInfo.CreateFromUrl(murl + "/" + n.Name)));
			}
			return found;
		}

		/// <summary>A data by name, searched in every task, then in the system's own data (wobj0, tool0...).</summary>
		public RapidDataInfo GetRapidData(string name)
		{
			Func<RNode, bool> named = n => n.IsDecl && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase);
			return ControllerStore.Tasks.SelectMany(t => Find(RapidUrl.Of(t.Name), named, SymbolSearchMethod.All)).FirstOrDefault()
				?? (RapidParser.Parse(RapidDataInfo.SystemData).Root.Body.Any(named) ? RapidDataInfo.CreateFromUrl(RapidUrl.Of(ControllerStore.Tasks.First().Name, name)) : null);
		}

		public string ReadCurrentValue(RapidDataInfo info)
		{
			return new RapidData(info).Read(RapidData.ValueType.Actual);
		}

		public string ReadCurrentValue(string url)
		{
			return ReadCurrentValue(RapidDataInfo.CreateFromUrl(url));
		}

		public void Dispose() { }
	}
}
