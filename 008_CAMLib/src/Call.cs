/*
 * Immutable value recording a program number, a line number and a logic counter, stored in each
 * drawn segment.
 */
namespace CAMLib
{
		public readonly struct Call
		{
				public readonly string ProgramNo;
				public readonly int LineNo;

				public readonly ushort LogicCounter;

				public Call(string programNo, int lineNo, ushort logicCounter)
				{
						ProgramNo = programNo;
						LineNo = lineNo;
						this.LogicCounter = logicCounter;
				}
		}
}
