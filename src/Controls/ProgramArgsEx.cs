using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Rapid.Task;
using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Provides information about changes made on the program for RapidEditor. Extended
	/// to be able to retrieve wether we have changed something ourselvs or not, i.e. if
	/// somebody else has modified the code.
	/// </summary>
	/// <remarks>None</remarks>
	internal class ProgramArgsEx : ProgramArgs
	{
		#region private members
		/// <summary>
		/// This tells whether the editor itself made the change or another source did.
		/// </summary>
		private ProgramChangeInt _reason;
		#endregion
		#region public properties

		/// <summary>
		/// Returns the internal reason behind the change. If we have changed
		/// it ourselvs or if some has done it.
		/// </summary>
		public ProgramChangeInt InternalReason
		{
			get
			{
				return _reason;
			}
		}
		#endregion public properties
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ProgramArgsEx class.
		/// </summary>
		/// <param name="args">Reference to arguments of a program change.</param>
		/// <remarks>None</remarks>
		public ProgramArgsEx(ProgramArgs args) : this(args.ChangeInfo, args.Type, args.Time, ProgramChangeInt.NotInternal)
		{
		}

		/// <summary>
		/// Generating an extended ProgramArgument for internal use
		/// </summary>
		/// <param name="changeInfo"></param>
		/// <param name="type"></param>
		/// <param name="time"></param>
		/// <param name="reason"></param> Specify the reason behind the change, if it is something
		/// we are doing internaly or if it is an modification from another source.
		public ProgramArgsEx(RapidModuleChangeInfo changeInfo, ProgramChangeType type, DateTime time,ProgramChangeInt reason) :base(changeInfo, type, time)
		{
			// The change info, type and time are kept by the ProgramArgs base class.
			_reason = reason;
		}
		#endregion Constructors
	}
}
