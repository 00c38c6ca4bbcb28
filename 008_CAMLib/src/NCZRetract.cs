/*
 * Plain holder pairing a retract height with its line number and text.
 */
namespace CAMLib
{
	public class NCZRetract
	{
		public int							LineNum { set; get; }
		public double						Height { set; get; }
		public string						Value { set; get; }
	}
}
