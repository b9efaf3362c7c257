// Stand-in for the controller's instruction catalogue: picklist categories, instruction templates, move-type changes, copy and paste.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public class PickListCategory
	{
		public string Name;
		public int PickListCategoryID;
	}

	/// <summary>One instruction of the picklist.</summary>
	public class PickListInstruction
	{
		public PickListInstruction(string name, string instructionName, int parameterNumber, int alternativeNumber, bool keyword)
		{
			Name = name;
			InstructionName = instructionName;
			ParameterNumber = parameterNumber;
			AlternativeNumber = alternativeNumber;
			KeyWord = keyword;
		}

		public string Name, InstructionName;
		public int ParameterNumber, AlternativeNumber;
		public bool KeyWord;

		/// <summary>A parameter of a built-in instruction.</summary>
		public class Param
		{
			public string Name, Type, Default;
			public bool Optional;
			public int Number;
		}
	}

	/// <summary>The instructions of one category; the catalogue of built-in instructions.</summary>
	public class PickList : List<PickListInstruction>
	{
		// category|name|signature: a keyword's template, or an instruction's parameters "[\]Name:type[=default]" separated by ','
		static readonly string[] Catalogue =
		{
			"Common|:=|<VAR> := <EXP>;", "Common|Compact IF|IF <EXP> <SMT>;", "Common|FOR|FOR <ID> FROM <EXP> TO <EXP> DO\n\t<SMT>\nENDFOR",
			"Common|IF|IF <EXP> THEN\n\t<SMT>\nENDIF", "Common|MoveAbsJ|ToJointPos:jointtarget,Speed:speeddata=v1000,Zone:zonedata=z50,Tool:tooldata=tool0,\\WObj:wobjdata",
			"Common|MoveC|CirPoint:robtarget,ToPoint:robtarget,Speed:speeddata=v1000,Zone:zonedata=z10,Tool:tooldata=tool0,\\WObj:wobjdata",
			"Common|MoveJ|ToPoint:robtarget,Speed:speeddata=v1000,Zone:zonedata=z50,Tool:tooldata=tool0,\\WObj:wobjdata",
			"Common|MoveL|ToPoint:robtarget,Speed:speeddata=v1000,Zone:zonedata=z10,Tool:tooldata=tool0,\\WObj:wobjdata",
			"Common|ProcCall|", "Common|Reset|Signal:signaldo", "Common|RETURN|RETURN;", "Common|Set|Signal:signaldo",
			"Prog.Flow|WHILE|WHILE <EXP> DO\n\t<SMT>\nENDWHILE", "Prog.Flow|TEST|TEST <EXP>\nCASE <EXP>:\n\t<SMT>\nENDTEST",
			"Prog.Flow|WaitTime|Time:num", "Prog.Flow|Stop|", "Prog.Flow|EXIT|EXIT;",
			"Motion&Proc|MoveAbsJ|", "Motion&Proc|MoveC|", "Motion&Proc|MoveJ|", "Motion&Proc|MoveL|",
			"I/O|Set|", "I/O|Reset|", "I/O|SetDO|Signal:signaldo,Value:dionum", "I/O|WaitDI|Signal:signaldi,Value:dionum",
			"Communicate|TPWrite|String:string", "Communicate|TPErase|", "Various|WaitTime|", "Various|Incr|Name:num", "Various|Decr|Name:num",
			"Various|Add|Name:num,AddValue:num", "Various|Clear|Name:num", "Various|AccSet|Acc:num,Ramp:num", "Various|VelSet|Override:num,Max:num", "Various|ConfL|\\On:switch,\\Off:switch", "Various|ConfJ|\\On:switch,\\Off:switch"
		};

		static IEnumerable<string[]> Entries { get { return Catalogue.Select(s => s.Split('|')); } }

		internal static bool IsKeyword(string name)
		{
			return !name.Any(char.IsLower) || name.Contains(' ');
		}

		internal static PickListCategory[] Categories
		{
			get { return Entries.Select(e => e[0]).Distinct().Select((n, i) => new PickListCategory { Name = n, PickListCategoryID = i }).ToArray(); }
		}

		internal static PickList Of(PickListCategory category)
		{
			var list = new PickList();
			list.AddRange(Entries.Where(e => e[0] == category.Name).Select(e => new PickListInstruction(e[1], e[1], Params(e[1]).Count, 0, IsKeyword(e[1]) && e[1] != "ProcCall")));
			return list;
		}

		internal static bool IsBuiltIn(string name)
		{
			return Entries.Any(e => string.Equals(e[1], name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The parameters of a built-in instruction (empty for keywords and unknown names).</summary>
		internal static List<PickListInstruction.Param> Params(string name)
		{
			string sig = Entries.Where(e => string.Equals(e[1], name, StringComparison.OrdinalIgnoreCase) && e[2].Length > 0).Select(e => e[2]).FirstOrDefault() ?? "";
			if (IsKeyword(name) || sig.Length == 0)
				return new List<PickListInstruction.Param>();
			return sig.Split(',').Select((p, i) =>
			{
				string[] nt = p.TrimStart('\\').Split(':', '=');
				return new PickListInstruction.Param { Name = nt[0], Type = nt[1], Default = nt.Length > 2 ? nt[2] : null, Optional = p.StartsWith("\\"), Number = i };
			}).ToList();
		}

		internal static string ParameterType(string instruction, string argName, int position)
		{
			List<PickListInstruction.Param> ps = Params(instruction);
			PickListInstruction.Param p = argName != "" ? ps.FirstOrDefault(x => x.Name == argName) : ps.Where(x => !x.Optional).ElementAtOrDefault(position);
			return p == null ? "" : p.Type;
		}

		/// <summary>The texts to insert for an instruction: new target declarations, then the instruction.</summary>
		internal static TextCollection Template(Module module, PickListInstruction instruction, ref int argumentIndex)
		{
			var texts = new TextCollection();
			string name = instruction.InstructionName;
			string sig = Entries.Where(e => string.Equals(e[1], name, StringComparison.OrdinalIgnoreCase)).Select(e => e[2]).FirstOrDefault(s => s.Length > 0) ?? "";
			if (IsKeyword(name))
			{
				texts.Add(new TextInfo(sig, TextPos.Empty));
				return texts;
			}
			var args = new List<string>();
			foreach (PickListInstruction.Param p in Params(name).Where(x => !x.Optional))
			{
				string value = p.Default;
				if (value == null && (p.Type == "robtarget" || p.Type == "jointtarget"))
				{
					value = NewName(module, p.Type == "robtarget" ? "p" : "jpos");
					string pos = p.Type == "robtarget" ? module.M.Task.RobTargetText() : module.M.Task.JointTargetText();
					texts.Add(new TextInfo(string.Format("CONST {0} {1}:={2};", p.Type, value, pos), TextPos.Empty));
				}
				if (value == null)
				{
					if (argumentIndex < 0)
						argumentIndex = args.Count + 1;
					value = "<EXP>";
				}
				args.Add(value);
			}
			texts.Add(new TextInfo(name + (args.Count > 0 ? " " + string.Join(", ", args) : "") + ";", TextPos.Empty));
			return texts;
		}

		/// <summary>A data name not yet declared in the module's task: prefix followed by the next free multiple of 10.</summary>
		static string NewName(Module module, string prefix)
		{
			var used = new HashSet<string>(module.M.Task.Modules.SelectMany(m => RapidParser.Parse(m).Root.Body).Select(n => n.Name.ToLowerInvariant()));
			int i = 10;
			while (used.Contains(prefix + i)) i += 10;
			return prefix + i;
		}
	}

	public struct InstructionInfo
	{
		public string Name;
		public InstructionParameter[] Parameters;
	}

	public class InstructionParameter
	{
		public InstructionParameter(string name, bool required, string dataType, string value, int index, string url)
		{
			Name = name;
			Required = required;
			DataType = dataType;
			Value = value;
			Index = index;
			Url = url;
		}

		public string Name, DataType, Value, Url;
		public bool Required, Visible;
		public int Index, Dimension, AlternativeParNo;
	}

	/// <summary>An instruction statement of a module, with its move-type alternative.</summary>
	public class Instruction
	{
		readonly Module _module;
		readonly RNode _node;
		AltMoveTypeData _alt;

		public Instruction(string moduleUrl, TextPos position, Module module)
		{
			_module = module;
			_node = module.StatementAt(position.StartRow, Math.Max(position.StartColumn, 1));
			if (_node == null)
				throw Module.NotFound("Instruction");
			var info = new InstructionInfo { Name = _node.Name };
			RNode routine = module.Routine(_node.Name);
			info.Parameters = routine != null
				? routine.Args.Select((a, i) => new InstructionParameter(a.Name, !module.GetText(module.Pos(a)).TrimStart().StartsWith("\\"), a.DataType, "", i, "RAPID/" + a.DataType)).ToArray()
				: PickList.Params(_node.Name).Select(p => new InstructionParameter(p.Name, !p.Optional, p.Type, p.Default ?? "", p.Number, "RAPID/" + p.Type)).ToArray();
			Info = info;
		}

		public InstructionInfo Info { get; private set; }
		public bool HasMoveTypeAlternative { get { return _alt != null; } }

		public bool MoveTypeChangePossible
		{
			get { return _alt != null && (_alt.AltParamRestriction <= 0 || _node.Args.Count <= _alt.AltParamRestriction); }
		}

		public void InitMoveTypeAlternatives(AltMoveTypeData[] alternatives)
		{
			_alt = (alternatives ?? new AltMoveTypeData[0]).LastOrDefault(a => string.Equals(a.OriginalInstructionName, _node.Name, StringComparison.OrdinalIgnoreCase));
		}

		public string MoveTypeAltInstructionName()
		{
			return _alt.AltInstructionName;
		}

		public TextPos GetInstructionNamePosition()
		{
			return _module.Pos(_node.SR, _node.SC, _node.SR, _node.SC + _node.Name.Length - 1);
		}

		/// <summary>A move instruction and the one it can be changed to (MoveL to MoveJ ...).</summary>
		public class AltMoveTypeData
		{
			public string OriginalInstructionName = "", AltInstructionName = "", AltTypeLabel = "";
			public int AltParamRestriction;
		}
	}

	/// <summary>The copy buffer of text ranges.</summary>
	public static class CopyPasteManager
	{
		static string _text;
		static object _id;
		static int _count;

		public static object Copy(Module module, TextPos range, object id)
		{
			_text = module.GetText(range);
			_id = id.ToString() + ++_count;
			return _id;
		}

		public static bool IsMyCopyInTheBuffer(object id)
		{
			return id != null && id.Equals(_id);
		}

		public static void Paste(Module module, TextPos position, ReplaceMode mode, QueryMode query, object id)
		{
			if (!IsMyCopyInTheBuffer(id))
				throw new GeneralException(Module.BadPosition, "Paste", "CopyPasteManager", "Nothing to paste");
			module.SetText(position, _text, mode, query);
		}
	}
}
