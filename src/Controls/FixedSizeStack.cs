using System;
using System.Collections;
using System.Reflection;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// The FixedSizeStack is a combination of a stack and a queue.
	/// The FixedSizeStack is restricted by a stack size.
	/// The FixedSizeStack "pops" the last element first however when its size
	/// is reaching its limit e.g. maximum size has been reached the "oldest"
	/// element is being removed which will work like a FIFO queue
	/// </summary>
	internal class FixedSizeStack : System.Collections.Stack
	{
		/// <summary>
		/// Zero or a negative size means the stack is unbounded, since Push only trims when _size
		/// is greater than zero.
		/// </summary>
		private int		_size;
		private string	_name = string.Empty;
		/// <summary>
		/// Constructs a FixedSizeStack with the given name(for debug purpose) and size
		/// </summary>
		/// <param name="size">Maximum size of the stack</param>
		/// <param name="name">Name of the stack(for debug purpose)</param>
		public FixedSizeStack(int size, string name)
		{
			_size = size;
			_name = name;
		}

		/// <summary>
		/// Overrides the Stack.Push method
		/// </summary>
		/// <param name="obj">Object to be pushed</param>
		public override void Push(object obj)
		{
			// When the stack is full, the oldest entry is dropped before the new one is pushed, so
			// Count never goes above _size.
			try
			{
				// Check if the stack has reached its limit
				if(_size > 0 && base.Count == _size)
				{
					// Convert the stack into an array so re-ordering stack is possible
					object[] tmpArr = base.ToArray();
					// Clear the stack before pushing the obejcts
					Clear();
					// Note that the last element in the stack will be discarded
					for(int count = tmpArr.Length - 2; count >= 0; count--)
					{
						// ToArray lists the top first, so walking from index Length-2 down to 0
						// pushes back all but the bottom (oldest) item in their old order. For
						// example, with size 3 and contents top C, B, A, pushing D gives D, C, B.
						base.Push(tmpArr[count]);
					}
				}
				// Base.Push  the recently added element
				base.Push(obj);
			}
			catch(Exception e)
			{
				// Any failure, including one in the middle of rebuilding, is passed on through
				// GenerateException, so the stack may be left partly cleared.
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(
					this, MethodInfo.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// Clears the FixedSizeStack
		/// </summary>
		/// <Description>
		/// Note do not allow the user to set the size
		/// because when necessary we need to remove items from the stack
		/// </Description>
		public override void Clear()
		{
			// This only forwards to the base class, but Push calls it while rebuilding, so any
			// change here also runs on every push that trims.
			base.Clear ();
		}
	}
}
